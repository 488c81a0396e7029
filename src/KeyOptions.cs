namespace editor
{
    /// <summary>
    /// Options of a key element: note mapping and the control sent on the Y axis. The constructor
    /// creates every option.
    /// </summary>
    public class KeyOptions
    {
        public ElementIntOption note;
        public ElementIntOption channel;
        public ElementRangeOption noteVelocity;
        public ElementIntOption yControlEnable;
        public ElementIntOption yControl;
        public ElementIntOption yControlOrigin;

        public KeyOptions()
        {
            note = new ElementIntOption();
            channel = new ElementIntOption();
            noteVelocity = new ElementRangeOption();
            yControlEnable = new ElementIntOption();
            yControl = new ElementIntOption();
            yControlOrigin = new ElementIntOption();
        }
    }
}

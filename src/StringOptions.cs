namespace editor
{
    /// <summary>
    /// Options of a string element: note mapping, number of frets and fretted or fretless mode.
    /// The constructor creates every option.
    /// </summary>
    public class StringOptions
    {
        public ElementIntOption note;
        public ElementIntOption noteChannel;
        public ElementRangeOption noteVelocity;
        public ElementIntOption fretNbr;
        public ElementStringOption mode;

        public StringOptions()
        {
            note = new ElementIntOption();
            noteChannel = new ElementIntOption();
            noteVelocity = new ElementRangeOption();
            fretNbr = new ElementIntOption();
            mode = new ElementStringOption();
        }
    }
}

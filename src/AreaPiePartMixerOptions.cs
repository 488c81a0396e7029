namespace editor
{
    /// <summary>
    /// Options of a pie part mixer element: its function and the three axes, each with a channel,
    /// control and range. The angles and radius are plain numbers written as they are into the
    /// record. The constructor creates every option.
    /// </summary>
    public class AreaPiePartMixerOptions
    {
        public ElementStringOption function;
        public ElementIntOption zeroReturn;
        public ElementIntOption enableAxis1;
        public ElementIntOption channelAxis1;
        public ElementIntOption controlAxis1;
        public ElementRangeOption rangeAxis1;
        public ElementIntOption enableAxis2;
        public ElementIntOption channelAxis2;
        public ElementIntOption controlAxis2;
        public ElementRangeOption rangeAxis2;
        public ElementIntOption enableAxisZ;
        public ElementIntOption channelAxisZ;
        public ElementIntOption controlAxisZ;
        public ElementRangeOption rangeAxisZ;
        public short angleShift;
        public short angleOpening;
        public short maxRho;

        public AreaPiePartMixerOptions()
        {
            function = new ElementStringOption();
            zeroReturn = new ElementIntOption();
            enableAxis1 = new ElementIntOption();
            channelAxis1 = new ElementIntOption();
            controlAxis1 = new ElementIntOption();
            rangeAxis1 = new ElementRangeOption();
            enableAxis2 = new ElementIntOption();
            channelAxis2 = new ElementIntOption();
            controlAxis2 = new ElementIntOption();
            rangeAxis2 = new ElementRangeOption();
            enableAxisZ = new ElementIntOption();
            channelAxisZ = new ElementIntOption();
            controlAxisZ = new ElementIntOption();
            rangeAxisZ = new ElementRangeOption();
        }
    }
}

namespace editor
{
    /// <summary>
    /// Options of a pad element: its function, the note, control change, program change and pitch
    /// bend mappings, and the script functions it may offer. The constructor creates every option,
    /// so callers can fill them with nested initialisers.
    /// </summary>
    public class PadOptions
    {
        public ElementStringOption function;
        public ElementIntOption note;
        public ElementIntOption noteChannel;
        public ElementRangeOption noteVelocity;
        public ElementIntOption cc;
        public ElementIntOption ccChannel;
        public ElementRangeOption ccRange;
        public ElementStringOption ccDirection;
        public ElementIntOption pc;
        public ElementIntOption pcChannel;
        public ElementIntOption pitchbendChannel;
        public ElementRangeOption pitchbendRange;
        public ElementStringOption pitchbendDirection;
        // Script functions: scriptTarget is the element class or layers they act on;
        // scriptFretless and scriptGlissando hold whole scripts; for the other flags only enable
        // counts.
        public ElementStringOption scriptTarget;
        public ElementIntOption scriptChannel;
        public ElementIntOption scriptChannelValue;
        public ElementIntOption scriptVibrato;
        public ElementIntOption scriptBending;
        public ElementIntOption scriptPolyAftertouch;
        public ElementIntOption scriptChannelAftertouch;
        public ElementIntOption scriptSustain;
        public ElementIntOption scriptYControl;
        public ElementStringOption scriptFretless;
        public ElementStringOption scriptGlissando;

        public PadOptions()
        {
            function = new ElementStringOption();
            note = new ElementIntOption();
            noteChannel = new ElementIntOption();
            noteVelocity = new ElementRangeOption();
            cc = new ElementIntOption();
            ccChannel = new ElementIntOption();
            ccRange = new ElementRangeOption();
            ccDirection = new ElementStringOption();
            pc = new ElementIntOption();
            pcChannel = new ElementIntOption();
            pitchbendChannel = new ElementIntOption();
            pitchbendRange = new ElementRangeOption();
            pitchbendDirection = new ElementStringOption();
            scriptTarget = new ElementStringOption();
            scriptChannel = new ElementIntOption();
            scriptChannelValue = new ElementIntOption();
            scriptVibrato = new ElementIntOption();
            scriptBending = new ElementIntOption();
            scriptPolyAftertouch = new ElementIntOption();
            scriptChannelAftertouch = new ElementIntOption();
            scriptSustain = new ElementIntOption();
            scriptYControl = new ElementIntOption();
            scriptFretless = new ElementStringOption();
            scriptGlissando = new ElementStringOption();
        }
    }
}

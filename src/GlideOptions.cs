namespace editor
{
    /// <summary>
    /// Options of a glide element: the pitch range and the elements it glides over. The
    /// constructor creates every option.
    /// </summary>
    public class GlideOptions
    {
        public ElementIntOption pitchRange;
        public ElementIntOption elementNbr;
        public ElementIntOption elementType;
        public ElementArrayOption elementList;

        public GlideOptions()
        {
            pitchRange = new ElementIntOption();
            elementNbr = new ElementIntOption();
            elementType = new ElementIntOption();
            elementList = new ElementArrayOption();
        }
    }
}

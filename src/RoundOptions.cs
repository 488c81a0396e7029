/*
 * Holds the settings of a round element as twelve public option objects covering function, control
 * change and pitch bend. Each field is given a fresh instance by the constructor, so callers can
 * set values such as cc.value directly without creating the option first. Nothing here links the
 * options to each other or checks their values.
 */
namespace editor
{
    /// <summary>
    /// Options of a round element: the same control change and pitch bend mapping as a strip,
    /// without orientation. The constructor creates every option.
    /// </summary>
    public class RoundOptions
    {
        public ElementStringOption function;
        public ElementIntOption cc;
        public ElementIntOption ccChannel;
        public ElementRangeOption ccRange;
        public ElementStringOption ccMode;
        public ElementIntOption ccDemultiplier;
        public ElementStringOption ccDirection;
        public ElementIntOption cc14BitsEnable;
        public ElementIntOption ccFine;
        public ElementIntOption pitchbendChannel;
        public ElementRangeOption pitchbendRange;
        public ElementStringOption pitchbendDirection;

        /// <summary>
        /// Leaves no option null; a field added above needs its own line here, or it stays null.
        /// </summary>
        public RoundOptions()
        {
            function = new ElementStringOption();
            cc = new ElementIntOption();
            ccChannel = new ElementIntOption();
            ccRange = new ElementRangeOption();
            ccMode = new ElementStringOption();
            ccDemultiplier = new ElementIntOption();
            ccDirection = new ElementStringOption();
            cc14BitsEnable = new ElementIntOption();
            ccFine = new ElementIntOption();
            pitchbendChannel = new ElementIntOption();
            pitchbendRange = new ElementRangeOption();
            pitchbendDirection = new ElementStringOption();
        }
    }
}

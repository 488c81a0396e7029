/*
 * Plain struct pairing an Element.ELEMENTS value with an integer element number.
 */
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Sequential layout keeps type before elementNbr in memory, as declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct MODULE_STRUCTURE
    {
        public Element.ELEMENTS type;

        public int elementNbr;
    };
}

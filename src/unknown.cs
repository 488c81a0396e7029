/*
 * Module subclass with a fixed title, a fixed summary and one slot, coloured by the colour id
 * named "Unknown".
 */
using System.Windows;
using System.Windows.Controls;

namespace editor
{
    public class Unknown : Module
    {
        const int UNKNOWN_VERSION = 1;
        public override string title
        {
            get
            {
                return "Unknown";
            }
        }

        public override int slotNbr
        {
            get
            {
                return 1;
            }
        }

        public override string summary
        {
            get
            {
                return "Unknown module";
            }
        }

        public override int defaultColor
        {
            get
            {
                return getColorIdWithName("Unknown");
            }
        }

        public int originalType = 0;
        public string originalDescription;

        public Unknown() : base()
        {
        }

        /// <summary>
        /// Passes 0 to the base as the type, keeps the given type in originalType, then runs
        /// initModule, which the parameterless constructor does not call.
        /// </summary>
        public Unknown(int type, int version, int options) : base(0, version, options)
        {
            originalType = type;
            initModule();
        }

    }
}

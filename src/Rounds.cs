/*
 * Describes a four-control module for the editor: a 2 by 2 grid of round touch controls, each with
 * a coloured background square and a default MIDI Control Change setup. The constructor matches
 * the requested version against ROUNDS_VERSION and stores the matching position in versionIndex.
 * Every per-version array below is read at that index by initModule and getMidiDescription, so
 * versionIndex must be set before either runs. getMidiDescription takes the base description and
 * overwrites its leading InstrumentData header with this module's type, version, revision, colour,
 * options and tag position.
 */
namespace editor
{
    public class Rounds : Module
    {
        /// <summary>
        /// Each per-version array below needs one entry for every entry here, because all of them
        /// are read at the same versionIndex.
        /// </summary>
        byte[] ROUNDS_VERSION = { 1, 3 };
        byte ROUNDS_REVISION = 1;
        byte[] ROUNDS_ROUND_NBR_X = { 2, 2 };
        byte[] ROUNDS_ROUND_NBR_Y = { 2, 2 };
        double[] ROUNDS_ROUND_WIDTH_MM = { 35.3, 35.3 };
        double[] ROUNDS_ROUND_HEIGHT_MM = { 35.3, 35.3 };
        double[] ROUNDS_ROUND_TOUCH_MARGIN_MM = { 5.0, 5.0 };
        double[] ROUNDS_ROUND_BORDER_SIZE_MM = { 3.0, 3.0 };
        double[] ROUNDS_ROUND_MARGIN_SIZE_X_MM = { 5.5, 5.5 };
        double[] ROUNDS_ROUND_MARGIN_SIZE_Y_MM = { 5.5, 5.5 };
        /// <summary>
        /// Distance in millimetres from one round's origin to the next, shared by columns and rows;
        /// column 1 starts at 5.5 + 43.7 = 49.2.
        /// </summary>
        double[] ROUNDS_ROUND_PITCH_MM = { 43.7, 43.7 };

        public override byte[] getMidiDescription()
        {
            // A null base description is passed on unchanged rather than patched.
            byte[] midiDesc = base.getMidiDescription();
            if (midiDesc == null) { return null; }

            // Reads the header structure from offset 0 so its fields can be changed and written
            // back over the same bytes.
            var deviceData = (MidiObject.InstrumentData)MidiObject.structureAt(midiDesc, 0, typeof(MidiObject.InstrumentData));

            deviceData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_ROUNDS;
            // Relies on the constructor having found a valid versionIndex.
            deviceData.instrumentHeader.midiHeader.version = ROUNDS_VERSION[versionIndex];
            deviceData.revision = ROUNDS_REVISION;
            deviceData.instrumentHeader.color = (byte)color;
            deviceData.options = (byte)moduleOptions;
            deviceData.tagPosition = (byte)tagPosition;

            // Marshals the edited structure into temporary unmanaged memory and copies it over
            // only the first SizeOf bytes of midiDesc, so the rest of the base description stays
            // as it was. The temporary block is freed at once.
            System.IntPtr deviceDataStructPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            System.Runtime.InteropServices.Marshal.StructureToPtr(deviceData, deviceDataStructPtr, true);
            System.Runtime.InteropServices.Marshal.Copy(deviceDataStructPtr, midiDesc, 0, System.Runtime.InteropServices.Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(deviceDataStructPtr);

            return midiDesc;
        }

        /// <summary>
        /// Rebuilds the choices of the Color combobox. With full privileges it offers six named
        /// colours, otherwise only Yellow. Each choice's value is the colour id as a string and its
        /// label is the name, both in the same order.
        /// </summary>
        public override void setFullPrivileges(bool value)
        {
            string[] orangeStringTable = { "Yellow" };
            string[] fullPalette = { "Blue", "Red", "Purple", "Yellow", "Pink", "Green" };
            _fullPrivileges = value;
            if (_fullPrivileges)
            {
                System.Collections.Generic.List<string> colors = new System.Collections.Generic.List<string>();
                foreach (string col in fullPalette)
                {
                    // Turns the name into its integer colour id, then into the string stored as
                    // the setting value.
                    string mapCol = Utils.stringFromInteger(getColorIdWithName(col));
                    colors.Add(mapCol);
                }
                settings.setValuesOfSetting("Color", colors.ToArray(), fullPalette);
            }
            else
            {
                System.Collections.Generic.List<string> oranges = new System.Collections.Generic.List<string>();
                foreach (string orange in orangeStringTable)
                {
                    string mapOrange = Utils.stringFromInteger(getColorIdWithName(orange));
                    oranges.Add(mapOrange);
                }
                settings.setValuesOfSetting("Color", oranges.ToArray(), orangeStringTable);
            }
        }

        public override string title { get { return "Pro Rounds"; } }
        public override int slotNbr { get { return 1; } }
        public override string summary { get { return "Slide you fingers across the rounds to control any parameter. There are tactile areas to easily access min, mid and max values. Absolute or infinite modes are available."; } }
        public override int defaultColor { get { return getColorIdWithName("Yellow"); } }
        /// <summary>
        /// The four 8-wide components are in row-major order. initModule names each round by index
        /// row * 2 + column, so row 1, column 0 gives index 2, "ROUND3".
        /// </summary>
        protected override MidiStructureComponent[] getMidiStructure()
        {
            return new MidiStructureComponent[]
            {
                new MidiStructureComponent(8, "ROUND1"),
                new MidiStructureComponent(8, "ROUND2"),
                new MidiStructureComponent(8, "ROUND3"),
                new MidiStructureComponent(8, "ROUND4"),
            };
        }
        protected override bool loadElementFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            // Element entries are accepted only for versions 0 to 2. Any other version returns
            // false without reaching base.
            if (version < 0 || version > 2)
            {
                return false;
            }

            return base.loadElementFromXmlDescription(xmlDescription, version);
        }
        protected override bool loadSettingFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            // In versions 0 and 1, entries named Mode or LoopNbr, matched case-insensitively, have
            // their name blanked before being handed to base. Version 2 passes through as is, and
            // every other version is rejected.
            if (version == 0 || version == 1)
            {
                if (xmlDescription.name.Equals("Mode", System.StringComparison.OrdinalIgnoreCase))
                {
                    xmlDescription.name = "";
                }
                if (xmlDescription.name.Equals("LoopNbr", System.StringComparison.OrdinalIgnoreCase))
                {
                    xmlDescription.name = "";
                }
            }
            else
            {
                if (version != 2)
                {
                    return false;
                }
            }

            return base.loadSettingFromXmlDescription(xmlDescription, version);
        }
        /// <summary>
        /// Adds the Color and ReadOnly settings, then builds one background element and one round
        /// element for each grid cell. Needs a valid versionIndex.
        /// </summary>
        protected override void initModule()
        {
            // Every round uses channel 9. CC numbers start at 1 and rise by one per round in
            // row-major order.
            int ccChannel = 9;
            int currentCc = 1;

            {
                // Starts with a single placeholder choice; setFullPrivileges replaces it right
                // after, which is why the setting has to be added first.
                var setting = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
                settings.addSetting(setting);
                setFullPrivileges(fullPrivileges);
            }

            {
                var setting = new SettingCellCheckbox("ReadOnly", "Locked", 0);
                settings.addSetting(setting);
            }

            for (int iRow = 0; iRow < ROUNDS_ROUND_NBR_Y[versionIndex]; iRow++)
            {
                for (int iCol = 0; iCol < ROUNDS_ROUND_NBR_X[versionIndex]; iCol++)
                {
                    {
                        var element = new Element();

                        var dimension = new System.Windows.Rect();
                        // Outer square of the cell. For column 1 the X is 5.5 + 43.7 = 49.2, and
                        // the width is the full 35.3.
                        dimension.X = ROUNDS_ROUND_MARGIN_SIZE_X_MM[versionIndex] + (iCol * ROUNDS_ROUND_PITCH_MM[versionIndex]);
                        dimension.Y = ROUNDS_ROUND_MARGIN_SIZE_Y_MM[versionIndex] + (iRow * ROUNDS_ROUND_PITCH_MM[versionIndex]);
                        dimension.Width = ROUNDS_ROUND_WIDTH_MM[versionIndex];
                        dimension.Height = ROUNDS_ROUND_HEIGHT_MM[versionIndex];
                        element.dimensionMM = dimension;

                        element.radiusMM = 90.0;
                        element.isColorizable = true;

                        addBackgroundElement(element);
                    }

                    {
                        var roundOptions = new RoundOptions();

                        roundOptions.function.value = "Control Change";
                        // Post-increment, so the rounds get CC 1, 2, 3 and 4 in turn.
                        roundOptions.cc.value = currentCc++;
                        roundOptions.ccChannel.value = ccChannel;
                        roundOptions.ccRange.limitMin = 0;
                        roundOptions.ccRange.limitMax = 127;
                        roundOptions.ccRange.valueMin = 0;
                        roundOptions.ccRange.valueMax = 127;
                        roundOptions.ccMode.value = "Absolute";
                        roundOptions.ccDemultiplier.value = 2;
                        roundOptions.ccDirection.value = "Natural";
                        roundOptions.cc14BitsEnable.value = 0;
                        // Fine CC is the coarse CC plus one, for example 2 for the first round and
                        // 5 for the fourth.
                        roundOptions.ccFine.value = roundOptions.cc.value + 1;
                        roundOptions.pitchbendRange.limitMax = 8192;
                        roundOptions.pitchbendRange.valueMax = 8192;
                        roundOptions.pitchbendChannel.value = ccChannel;
                        roundOptions.pitchbendDirection.value = "Up";

                        var element = new ElementRound(roundOptions);

                        // Same row-major index as getMidiStructure. elementId adds one, so the ids
                        // run 1 to 4.
                        element.name = getMidiStructure()[(iRow * ROUNDS_ROUND_NBR_X[versionIndex]) + iCol].name;
                        element.elementId = (iRow * ROUNDS_ROUND_NBR_X[versionIndex]) + iCol + 1;
                        element.layerNbr = 1;
                        element.z = 0;
                        element.depth = 40;

                        var dimension = new System.Windows.Rect();
                        // Visible round is the outer square inset by the 3.0 border on each side.
                        // Cell (0,0) gives X = 5.5 + 3.0 = 8.5 and width 35.3 - 6.0 = 29.3.
                        dimension.X = ROUNDS_ROUND_MARGIN_SIZE_X_MM[versionIndex] + ROUNDS_ROUND_BORDER_SIZE_MM[versionIndex] + (iCol * ROUNDS_ROUND_PITCH_MM[versionIndex]);
                        dimension.Y = ROUNDS_ROUND_MARGIN_SIZE_Y_MM[versionIndex] + ROUNDS_ROUND_BORDER_SIZE_MM[versionIndex] + (iRow * ROUNDS_ROUND_PITCH_MM[versionIndex]);
                        dimension.Width = ROUNDS_ROUND_WIDTH_MM[versionIndex] - (2.0 * ROUNDS_ROUND_BORDER_SIZE_MM[versionIndex]);
                        dimension.Height = ROUNDS_ROUND_HEIGHT_MM[versionIndex] - (2.0 * ROUNDS_ROUND_BORDER_SIZE_MM[versionIndex]);
                        element.dimensionMM = dimension;

                        var touchArea = new System.Windows.Rect();
                        // Touch area is inset by 5.0 on each side instead. Cell (0,0) gives X =
                        // 10.5 and width 25.3, so it lies inside the visible round.
                        touchArea.X = ROUNDS_ROUND_MARGIN_SIZE_X_MM[versionIndex] + ROUNDS_ROUND_TOUCH_MARGIN_MM[versionIndex] + (iCol * ROUNDS_ROUND_PITCH_MM[versionIndex]);
                        touchArea.Y = ROUNDS_ROUND_MARGIN_SIZE_Y_MM[versionIndex] + ROUNDS_ROUND_TOUCH_MARGIN_MM[versionIndex] + (iRow * ROUNDS_ROUND_PITCH_MM[versionIndex]);
                        touchArea.Width = ROUNDS_ROUND_WIDTH_MM[versionIndex] - (2.0 * ROUNDS_ROUND_TOUCH_MARGIN_MM[versionIndex]);
                        touchArea.Height = ROUNDS_ROUND_HEIGHT_MM[versionIndex] - (2.0 * ROUNDS_ROUND_TOUCH_MARGIN_MM[versionIndex]);
                        element.touchAreaMM = touchArea;

                        element.radiusMM = 90.0;
                        element.isColorizable = false;

                        addElement(element);
                    }
                }
            }
        }

        /// <summary>
        /// Performs no version lookup and no layout of its own.
        /// </summary>
        public Rounds() : base()
        {

        }

        /// <summary>
        /// Sets the revision, finds versionIndex, and then builds the layout only when the version
        /// is known.
        /// </summary>
        public Rounds(int type, int version, int options) : base(type, version, options)
        {
            this.revision = ROUNDS_REVISION;

            versionIndex = -1;
            // Finds the version's position, so version 1 gives index 0 and version 3 gives index
            // 1. Any other value, such as 2, leaves the index at -1.
            for (int iVers = 0; iVers < ROUNDS_VERSION.Length; iVers++)
            {
                if (version == ROUNDS_VERSION[iVers])
                {
                    versionIndex = iVers;
                    break;
                }
            }

            if (versionIndex != -1)
            {
                initModule();
            }
            else
            {
                // Unknown version: the module is marked invalid and only the base initialisation
                // runs, so no Rounds settings or elements are created.
                invalid = true;
                base.initModule();
            }
        }
    }
}

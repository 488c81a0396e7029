/*
 * The Pro Pads module of one slot: the constructor looks up the requested version in PADS_VERSION
 * and keeps its position in versionIndex, which every PADS_ table is then read at, so it must be
 * set before initModule runs. initModule builds the Color, Locked and pressure range settings and
 * nine pad elements. getMidiDescription copies the pressure choice into every pad, lets the base
 * class serialise, then rewrites the header at the start of the bytes. loadMidiData does the
 * reverse and reads the choice back from PAD1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace editor
{
    /// <summary>
    /// The single-slot Pads module: a 3 x 3 grid of pressure pads playing ascending notes, laid
    /// out with the pad size and pitch of PopPads.
    /// </summary>
    public class Pads : Module
    {
        //
        //   CONSTANTS
        //
        private byte[] PADS_VERSION = { 3 };
        /// <summary>
        /// Set on the module in the constructor and written again into the header by
        /// getMidiDescription.
        /// </summary>
        private byte PADS_REVISION = 1;

        /// <summary>
        /// Each per-version table is read at versionIndex, so each needs an entry for every entry
        /// of PADS_VERSION.
        /// </summary>
        private byte[] PADS_PAD_NBR_X = { 3 };
        private byte[] PADS_PAD_NBR_Y = { 3 };
        /// <summary>
        /// Three 25 mm pads at a 28.75 mm pitch span 82.5 mm, leaving 3.75 mm on each side of the
        /// 90 mm slot.
        /// </summary>
        private double[] PADS_PAD_BORDER_SIZE_X_MM = { 3.75 };
        private double[] PADS_PAD_BORDER_SIZE_Y_MM = { 3.75 };
        private double[] PADS_PAD_WIDTH_MM = { 25 };
        private double[] PADS_PAD_HEIGHT_MM = { 25 };
        private double[] PADS_PAD_PITCH_X_MM = { 28.75 };
        private double[] PADS_PAD_PITCH_Y_MM = { 28.75 };
        /// <summary>
        /// Inset on every side of a pad for its touch area: a 25 mm pad gets a 23 mm touch square.
        /// </summary>
        private double[] PADS_PAD_TOUCH_MARGIN_MM = { 1 };

        //
        //   INIT AND LOAD
        //
        public Pads() { }
        public Pads(int type, int version, int options) : base(type, version, options)
        {
            revision = PADS_REVISION;

            // -1 stays when the version is not listed. Version 3 gives index 0; any other version
            // marks the module invalid and runs only the base initModule, because the tables
            // cannot be read at -1.
            versionIndex = -1;
            for (int index = 0; index < PADS_VERSION.Length; index++)
            {
                if (version == PADS_VERSION[index])
                {
                    versionIndex = index;
                    break;
                }
            }
            if (versionIndex != -1)
            {
                initModule();
            }
            else
            {
                invalid = true;
                base.initModule();
            }
        }

        //
        //   MIDI
        //
        public override byte[] getMidiDescription()
        {
            // The pressure choice is pushed into the pads before the base serialiser packs them.
            foreach (Element element in elementList)
            {
                // A name starting with "PAD" matches all nine pads, so they all get the same
                // maximum.
                if (element.name.IndexOf("PAD") == 0)
                {
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_LOW);
                    }
                    else
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_HIGH);
                    }
                }
            }

            // A null from the base serialiser is passed on without touching the header.
            byte[] midiData = base.getMidiDescription();
            if (midiData == null)
            {
                return null;
            }

            // The header structure is read from offset 0, its type, version, revision, color,
            // options and tag fields are replaced, and the other fields keep what the base
            // serialiser wrote.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, 0, typeof(MidiObject.InstrumentData));
            instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_PADS;
            instrumentData.instrumentHeader.midiHeader.version = PADS_VERSION[versionIndex];
            instrumentData.revision = PADS_REVISION;
            instrumentData.instrumentHeader.color = (byte)color;
            instrumentData.options = (byte)moduleOptions;
            instrumentData.tagPosition = (byte)tagPosition;

            // The structure goes through unmanaged memory to become bytes; they are copied over
            // the start of midiData and the memory is freed.
            IntPtr pNewInstrumentData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(instrumentData, pNewInstrumentData, true);
            Marshal.Copy(pNewInstrumentData, midiData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(pNewInstrumentData);

            return midiData;
        }
        public override int loadMidiData(byte[] midiData, int offset)
        {
            // 0 from the base loader means the data was not read, and the settings are left
            // unchanged.
            int newOffset = base.loadMidiData(midiData, offset);

            if (newOffset == 0)
            {
                return 0;
            }

            // Only PAD1 is looked at, as all pads are given the same maximum on save.
            foreach (Element element in elementList)
            {
                // PAD1 stands for all pads: the low maximum reads as Low, anything else as High.
                if (element.name.Equals("PAD1"))
                {
                    if (element.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_PAD_LOW)
                    {
                        settings.setValueOfSetting("Dynamic", "Low");
                    }
                    else
                    {
                        settings.setValueOfSetting("Dynamic", "High");
                    }
                }
            }
            return newOffset;
        }


        //
        //   PRIVILEGES
        //
        public override void setFullPrivileges(bool value)
        {
            // Users get only Pink, which is also defaultColor; full privileges offer six colours.
            string[] colorsForUser = {
                "Pink"
            };
            string[] colorsForExpert = {
                "Blue",
                "Red",
                "Purple",
                "Yellow",
                "Pink",
                "Green"
            };

            // Stored before the list is chosen, so fullPrivileges reads the new value afterwards.
            _fullPrivileges = value;
            string[] colorNames = _fullPrivileges ? colorsForExpert : colorsForUser;
            List<string> colorIds = new List<string>();
            foreach (string colorName in colorNames)
            {
                // The ids, as strings, are the combobox values, and the colour names are its
                // labels.
                colorIds.Add(Utils.stringFromInteger(getColorIdWithName(colorName)));
            }
            settings.setValuesOfSetting("Color", colorIds.ToArray(), colorNames);
        }


        //
        //   OTHER
        //
        public override string title
        {
            get { return "Pro Pads"; }
        }
        public override int slotNbr
        {
            get { return 1; }
        }
        public override string summary
        {
            get { return "9 pressure sensitive pads to play notes, drums or percussions."; }
        }
        public override int defaultColor
        {
            get { return getColorIdWithName("Pink"); }
        }

        /// <summary>
        /// A new array on each call; initModule calls it once per pad, only for the name.
        /// </summary>
        protected override MidiStructureComponent[] getMidiStructure()
        {
            // Element N takes entry N-1 for its name; PAD1 is the bottom left pad.
            return new MidiStructureComponent[]{
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD1"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD2"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD3"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD4"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD5"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD6"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD7"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD8"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "PAD9")
            };
        }
        protected override void initModule()
        {
            // Notes start at 36 and rise by one per pad, with cc and pc counting up from 0
            // alongside, all on channel 1. PAD5, the centre pad (row 1, column 1), gets note 40,
            // cc 4 and pc 4.
            int noteChannel = 1;
            int note = 36;
            int cc = 0;
            int pc = 0;

            string[] dynamicSetting = {
                "Low",
                "High"
            };

            // Color
            Setting colorSetting = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            settings.addSetting(colorSetting);
            // Called after the Color setting is added, since it replaces the placeholder "Unknown"
            // entry with the allowed colours.
            setFullPrivileges(fullPrivileges);

            // Read-only
            Setting readOnly = new SettingCellCheckbox("ReadOnly", "Locked", 0);
            settings.addSetting(readOnly);

            Setting advancedCategorySetting = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(advancedCategorySetting);

            // Values and labels are the same strings, which getMidiDescription and loadMidiData
            // compare against; Low is the default.
            Setting dynamicSetting1 = new SettingCellCombobox("Dynamic", "Pressure range", dynamicSetting, dynamicSetting, "Low");
            advancedCategorySetting.addSetting(dynamicSetting1);

            // Elements: rows from the bottom, notes ascending left to right
            int elementId = 1;
            // Outer loop runs over rows from the bottom, inner over columns from the left, so PAD1
            // is bottom left and PAD9 top right.
            for (int i = 0; i < PADS_PAD_NBR_Y[versionIndex]; i++)
            {
                for (int j = 0; j < PADS_PAD_NBR_X[versionIndex]; j++)
                {
                    PadOptions padOptions = new PadOptions();
                    padOptions.function.value = "Note";
                    padOptions.note.value = note++;
                    padOptions.noteChannel.value = noteChannel;
                    padOptions.noteVelocity.limitMin = 1;
                    // Velocity may range from 1 to the MIDI maximum and starts at 50 to the
                    // maximum.
                    padOptions.noteVelocity.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                    padOptions.noteVelocity.valueMin = 50;
                    padOptions.noteVelocity.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                    padOptions.cc.value = cc++;
                    padOptions.ccChannel.value = noteChannel;
                    padOptions.ccRange.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                    padOptions.ccRange.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                    padOptions.ccRange.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                    padOptions.ccRange.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                    padOptions.ccDirection.value = "Natural";
                    padOptions.pc.value = pc++;
                    padOptions.pcChannel.value = noteChannel;
                    padOptions.pitchbendChannel.value = noteChannel;
                    // Only the upper limit and value of the pitch bend range are set; the lower
                    // ones keep what ElementRangeOption starts with.
                    padOptions.pitchbendRange.limitMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
                    padOptions.pitchbendRange.valueMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
                    padOptions.pitchbendDirection.value = "Up";

                    ElementPad element = new ElementPad(padOptions);
                    // Read before elementId is incremented, so element N gets entry N-1: the first
                    // pad is "PAD1".
                    element.name = getMidiStructure()[elementId - 1].name;
                    element.elementId = elementId++;
                    element.layerNbr = 1;
                    element.z = 0;
                    element.depth = 40;

                    Rect rect = new Rect();
                    // Column j starts at 3.75 + 28.75 j mm: 3.75, 32.5 and 61.25, so the last pad
                    // ends at 86.25 mm and leaves 3.75 mm of the 90 mm slot.
                    rect.X = PADS_PAD_BORDER_SIZE_X_MM[versionIndex] + j * PADS_PAD_PITCH_X_MM[versionIndex];
                    rect.Y = PADS_PAD_BORDER_SIZE_Y_MM[versionIndex] + i * PADS_PAD_PITCH_Y_MM[versionIndex];
                    rect.Width = PADS_PAD_WIDTH_MM[versionIndex];
                    rect.Height = PADS_PAD_HEIGHT_MM[versionIndex];
                    element.dimensionMM = rect;

                    rect = new Rect();
                    // The touch area is the pad moved in by the margin and shrunk by twice it: for
                    // the centre pad, (33.5, 33.5) with sides of 23 mm.
                    rect.X = PADS_PAD_BORDER_SIZE_X_MM[versionIndex] + j * PADS_PAD_PITCH_X_MM[versionIndex] + PADS_PAD_TOUCH_MARGIN_MM[versionIndex];
                    rect.Y = PADS_PAD_BORDER_SIZE_Y_MM[versionIndex] + i * PADS_PAD_PITCH_Y_MM[versionIndex] + PADS_PAD_TOUCH_MARGIN_MM[versionIndex];
                    rect.Width = PADS_PAD_WIDTH_MM[versionIndex] - 2 * PADS_PAD_TOUCH_MARGIN_MM[versionIndex];
                    rect.Height = PADS_PAD_HEIGHT_MM[versionIndex] - 2 * PADS_PAD_TOUCH_MARGIN_MM[versionIndex];
                    element.touchAreaMM = rect;

                    // Given in millimetres; ModuleView scales it by the vertical scale when it
                    // arranges the view.
                    element.radiusMM = 4.5;
                    element.isColorizable = true;
                    // Enabled pads take clicks in ModuleView, and its selectDefault picks the
                    // first enabled element.
                    element.disabled = false;
                    addElement(element);
                }
            }
        }
    }
}

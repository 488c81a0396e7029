/*
 * Builds the one-slot Scaler module and converts it to and from its MIDI description. A listed
 * version lets initModule add the Color, ReadOnly and Dynamic settings and create four XYZ bubbles
 * and four note buttons in a row, all on channel value 3. The bubbles are placed from per-bubble
 * coordinate tables. setFullPrivileges fills the Color choices from one of two name lists and is
 * called during initModule once the Color setting exists. getMidiDescription copies the Dynamic
 * choice into every bubble and button before the base serialises, then rewrites the header's type,
 * version, revision, colour, options and tag position; loadMidiData reads the choice back from
 * BUBBLE1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace editor
{
    /// <summary>
    /// The single-slot Scaler module: the Bubbles layout of four XYZ bubbles above a row of four
    /// note buttons, with the bubble pressure range of the scaler (DYNAMIC_BUBBLE_SCALER).
    /// </summary>
    public class Scaler : Module
    {
        //
        //   CONSTANTS
        //
        private byte[] SCALER_VERSION = { 3 };
        /// <summary>
        /// The version list holds only 3, so versionIndex is 0 for a valid module, and each spec
        /// array below needs one entry per listed version. The revision is stored by the
        /// constructor and written into the header.
        /// </summary>
        private byte SCALER_REVISION = 1;

        private byte[] SCALER_FUNCTION_BUTTON_NBR = { 4 };
        private double[] SCALER_BUTTON_WIDTH_MM = { 14 };
        private double[] SCALER_BUTTON_HEIGHT_MM = { 14 };
        /// <summary>
        /// The four buttons start at X 8, 28, 48 and 68 mm, which is 8 plus i times the 20 mm
        /// pitch, all at Y 68 and each 14 by 14 mm.
        /// </summary>
        private double[] SCALER_FUNCTION_BUTTON_BORDER_SIZE_X_MM = { 8 };
        private double[] SCALER_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = { 68 };
        private double[] SCALER_FUNCTION_BUTTON_PITCH_MM = { 20 };

        private double[] SCALER_BUBBLE_WIDTH_MM = { 20 };
        private double[] SCALER_BUBBLE_HEIGHT_MM = { 20 };
        /// <summary>
        /// Added on each side of a bubble, so bubble 1 drawn at (6, 7, 20, 20) takes touches over
        /// (2, 3, 28, 28).
        /// </summary>
        private double[] SCALER_BUBBLE_TOUCH_MARGIN_MM = { 4 };
        /// <summary>
        /// Bottom left corner of each bubble, in the order of the structure.
        /// </summary>
        private double[][] SCALER_BUBBLE_X_MM = { new double[] { 6, 17, 53, 64 } };
        /// <summary>
        /// Paired with the X table by index: bubbles 1 and 4 sit at Y 7 and bubbles 2 and 3 at Y
        /// 38.65. The bubble loop runs over the X table's length and reads Y at the same index, so
        /// both tables need one entry per BUBBLE entry of the structure.
        /// </summary>
        private double[][] SCALER_BUBBLE_Y_MM = { new double[] { 7, 38.65, 38.65, 7 } };

        //
        //   INIT AND LOAD
        //
        public Scaler() { }
        /// <summary>
        /// Runs initModule only for a listed version; otherwise the module is marked invalid and
        /// only the base initModule runs.
        /// </summary>
        public Scaler(int type, int version, int options) : base(type, version, options)
        {
            revision = SCALER_REVISION;

            // Stays -1 unless the version is found; the loop stops at the first match.
            versionIndex = -1;
            for (int index = 0; index < SCALER_VERSION.Length; index++)
            {
                if (version == SCALER_VERSION[index])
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
            // The pressure choice is pushed into the elements before the base serialiser packs
            // them.
            foreach (Element element in elementList)
            {
                // A name starting with BUBBLE gets a bubble maximum and one starting with BUTTON a
                // pad maximum; any other element keeps its value.
                if (element.name.IndexOf("BUBBLE") == 0)
                {
                    // Only the exact text Low selects the low constants, so High or any other
                    // stored value gives the high ones.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_SCALER_LOW);
                    }
                    else
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_SCALER_HIGH);
                    }
                }
                else if (element.name.IndexOf("BUTTON") == 0)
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

            // The Dynamic maxima must be in place before this call, since the base packs the
            // element settings into these bytes.
            byte[] midiData = base.getMidiDescription();
            // A null from the base is returned as is, with no header rewrite.
            if (midiData == null)
            {
                return null;
            }

            // Reads the existing header from offset 0 so fields not set below keep the values the
            // base wrote.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, 0, typeof(MidiObject.InstrumentData));
            instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_SCALER;
            instrumentData.instrumentHeader.midiHeader.version = SCALER_VERSION[versionIndex];
            instrumentData.revision = SCALER_REVISION;
            // The int values are narrowed to a byte, keeping only their low eight bits.
            instrumentData.instrumentHeader.color = (byte)color;
            instrumentData.options = (byte)moduleOptions;
            instrumentData.tagPosition = (byte)tagPosition;

            // The struct goes through an unmanaged buffer to become bytes again; the copy replaces
            // only the first SizeOf(InstrumentData) bytes, so the element data after the header is
            // kept, and the buffer is freed right after.
            IntPtr pNewInstrumentData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(instrumentData, pNewInstrumentData, true);
            Marshal.Copy(pNewInstrumentData, midiData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(pNewInstrumentData);

            return midiData;
        }
        public override int loadMidiData(byte[] midiData, int offset)
        {
            int newOffset = base.loadMidiData(midiData, offset);

            // A 0 from the base counts as a failed load: 0 is returned and the Dynamic setting is
            // left untouched.
            if (newOffset == 0)
            {
                return 0;
            }

            // Reading one bubble is enough because getMidiDescription writes the same maximum into
            // all of them; with no BUBBLE1 present, Dynamic keeps its previous value.
            foreach (Element element in elementList)
            {
                // BUBBLE1 stands for all elements: the low maximum reads as Low, anything else as
                // High.
                if (element.name.Equals("BUBBLE1"))
                {
                    if (element.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_BUBBLE_SCALER_LOW)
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
            // Without full privileges only one colour is offered.
            string[] colorsForUser = {
                "Purple"
            };
            string[] colorsForExpert = {
                "Blue",
                "Red",
                "Purple",
                "Yellow",
                "Pink",
                "Green"
            };

            // The flag is stored before the list is chosen. The names then serve both as the shown
            // labels and, through the id lookup, as the source of the stored values.
            _fullPrivileges = value;
            string[] colorNames = _fullPrivileges ? colorsForExpert : colorsForUser;
            List<string> colorIds = new List<string>();
            foreach (string colorName in colorNames)
            {
                colorIds.Add(Utils.stringFromInteger(getColorIdWithName(colorName)));
            }
            // Replaces the placeholder Unknown choice that initModule gives the Color setting, so
            // the setting must already be added.
            settings.setValuesOfSetting("Color", colorIds.ToArray(), colorNames);
        }


        //
        //   OTHER
        //
        public override string title
        {
            get { return "Pro Scaler"; }
        }
        public override int slotNbr
        {
            get { return 1; }
        }
        public override string summary
        {
            get { return "4 bubbles to control 3 parameters each with one finger, and 4 buttons to play notes."; }
        }
        public override int defaultColor
        {
            // Purple is in both colour lists, so the default is always among the offered choices.
            get { return getColorIdWithName("Purple"); }
        }

        protected override MidiStructureComponent[] getMidiStructure()
        {
            // Element N takes entry N-1 for its name, so the bubbles come before the buttons.
            return new MidiStructureComponent[]{
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE1"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE2"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE3"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE4"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON1"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON2"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON3"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON4")
            };
        }
        protected override void initModule()
        {
            // Bubble 1 uses CC 1 to 3 and bubble 4 CC 10 to 12.
            int channel = 3;
            // Each bubble takes three consecutive CC numbers starting from 1, all on channel value
            // 3.
            int control_value = 1;
            // The buttons count note, CC and program together from 0, so button i gets note, CC
            // and program i minus 1; button 4, for example, uses 3 for all three.
            int note_value = 0;
            int cc_value = 0;
            int pc_value = 0;

            string[] dynamicSetting = {
                "Low",
                "High"
            };

            // Color
            Setting colorSetting = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            settings.addSetting(colorSetting);
            setFullPrivileges(fullPrivileges);

            // Read-only
            Setting readOnly = new SettingCellCheckbox("ReadOnly", "Locked", 0);
            settings.addSetting(readOnly);

            Setting advancedCategorySetting = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(advancedCategorySetting);

            // Values and labels are the same text, and the default is Low, so a new module sends
            // the low pressure maxima.
            Setting dynamicSetting1 = new SettingCellCombobox("Dynamic", "Pressure range", dynamicSetting, dynamicSetting, "Low");
            advancedCategorySetting.addSetting(dynamicSetting1);

            // Elements
            Rect rect;
            // Shared by both loops, so the bubbles get ids 1 to 4 and the buttons 5 to 8, matching
            // structure entries 0 to 7.
            int elementId = 1;
            // The bubble count comes from the X table's length rather than a count constant.
            for (int i = 0; i < SCALER_BUBBLE_X_MM[versionIndex].Length; i++)
            {
                AreaOptions areaOptions = new AreaOptions();

                areaOptions.type.value = "BUBBLE";

                areaOptions.enableX.value = 1;
                areaOptions.channelX.value = channel;
                areaOptions.controlX.value = control_value++;
                areaOptions.rangeX.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                areaOptions.rangeX.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                areaOptions.rangeX.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                areaOptions.rangeX.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                areaOptions.directionX.value = "Natural";
                areaOptions.startValueX.value = 64;

                areaOptions.enableY.value = 1;
                areaOptions.channelY.value = channel;
                areaOptions.controlY.value = control_value++;
                areaOptions.rangeY.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                areaOptions.rangeY.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                areaOptions.rangeY.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                areaOptions.rangeY.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                areaOptions.directionY.value = "Natural";
                areaOptions.startValueY.value = 64;

                areaOptions.enableZ.value = 1;
                areaOptions.channelZ.value = channel;
                areaOptions.controlZ.value = control_value++;
                areaOptions.rangeZ.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                areaOptions.rangeZ.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                areaOptions.rangeZ.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                areaOptions.rangeZ.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                areaOptions.directionZ.value = "Natural";

                ElementArea bubbleElement = new ElementArea(areaOptions);
                // getMidiStructure builds a new array on each call; the entry at id minus 1 gives
                // this element its structure name.
                bubbleElement.name = getMidiStructure()[elementId - 1].name;
                bubbleElement.elementId = elementId++;
                bubbleElement.layerNbr = 1;
                bubbleElement.z = 0;
                bubbleElement.depth = 127;

                // rect is reused for each Rect. Since Rect is a struct, assigning it to
                // dimensionMM stores a copy, so building the touch area in the same variable
                // leaves the drawn size unchanged.
                rect = new Rect();
                rect.X = SCALER_BUBBLE_X_MM[versionIndex][i];
                rect.Y = SCALER_BUBBLE_Y_MM[versionIndex][i];
                rect.Width = SCALER_BUBBLE_WIDTH_MM[versionIndex];
                rect.Height = SCALER_BUBBLE_HEIGHT_MM[versionIndex];
                bubbleElement.dimensionMM = rect;

                // The touch area is the bubble grown by the margin on every side.
                rect = new Rect();
                // Bubble 2 at (17, 38.65) gives a touch area at (13, 34.65) sized 28 by 28.
                rect.X = SCALER_BUBBLE_X_MM[versionIndex][i] - SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
                rect.Y = SCALER_BUBBLE_Y_MM[versionIndex][i] - SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
                rect.Width = SCALER_BUBBLE_WIDTH_MM[versionIndex] + 2 * SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
                rect.Height = SCALER_BUBBLE_HEIGHT_MM[versionIndex] + 2 * SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex];
                bubbleElement.touchAreaMM = rect;

                bubbleElement.radiusMM = 90;
                bubbleElement.isColorizable = true;

                addElement(bubbleElement);
            }

            for (int i = 0; i < SCALER_FUNCTION_BUTTON_NBR[versionIndex]; i++)
            {
                PadOptions padOptions = new PadOptions();

                padOptions.function.value = "Note";

                padOptions.note.value = note_value++;
                padOptions.noteChannel.value = channel;
                padOptions.noteVelocity.limitMin = 1;
                padOptions.noteVelocity.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.noteVelocity.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.noteVelocity.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                // Velocity is fixed at CC_VALUE_MAX: both ends of its range sit there and the
                // range is disabled, within allowed limits of 1 to CC_VALUE_MAX.
                padOptions.noteVelocity.enable = false;

                padOptions.cc.value = cc_value++;
                padOptions.ccChannel.value = channel;
                padOptions.ccRange.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                padOptions.ccRange.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                // The CC range spans the full limits, from CC_VALUE_LIMIT_MIN to CC_VALUE_MAX.
                padOptions.ccRange.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                padOptions.ccRange.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.ccDirection.value = "Natural";

                padOptions.pc.value = pc_value++;
                padOptions.pcChannel.value = channel;

                padOptions.pitchbendChannel.value = channel;
                padOptions.pitchbendRange.limitMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
                padOptions.pitchbendRange.valueMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
                padOptions.pitchbendDirection.value = "Up";

                ElementPad buttonElement = new ElementPad(padOptions);
                buttonElement.name = getMidiStructure()[elementId - 1].name;
                buttonElement.elementId = elementId++;
                // The buttons use layer 4, z 20 and depth 80, unlike the bubbles' layer 1, z 0 and
                // depth 127.
                buttonElement.layerNbr = 4;
                buttonElement.z = 20;
                buttonElement.depth = 80;

                rect = new Rect();
                rect.X = SCALER_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex] + i * SCALER_FUNCTION_BUTTON_PITCH_MM[versionIndex];
                rect.Y = SCALER_FUNCTION_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
                rect.Width = SCALER_BUTTON_WIDTH_MM[versionIndex];
                rect.Height = SCALER_BUTTON_HEIGHT_MM[versionIndex];
                buttonElement.dimensionMM = rect;
                // Both properties get copies of the same Rect, so the touch area equals the drawn
                // button with no margin.
                buttonElement.touchAreaMM = rect;

                buttonElement.radiusMM = 3;
                buttonElement.isColorizable = true;
                buttonElement.disabled = false;

                addElement(buttonElement);
            }
        }
    }
}

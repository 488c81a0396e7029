/*
 * Builds the three-slot Pop Scaler module and converts it to and from its MIDI description. The
 * constructor accepts a version only if it is in the version list, and initModule then adds the
 * Color, ReadOnly and Dynamic settings and creates four XYZ bubbles and two note buttons, placed
 * from the millimetre spec arrays at versionIndex. getMidiDescription pushes the module-wide
 * Dynamic choice into each element's maximum and lets the base class serialise. It then rewrites
 * the instrument header at the start of the bytes with this module's type, version, revision,
 * colour, options and tag position. loadMidiData reverses the Dynamic step after the base has
 * loaded, reading it back from BUBBLE1, and element names are looked up by id in getMidiStructure,
 * so that list and the creation order in initModule must agree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace editor
{
    /// <summary>
    /// The three-slot Pop form of the Scaler: a row of four XYZ bubbles, with the record and play
    /// buttons of the Pop modules at the top right.
    /// </summary>
    public class PopScaler : Module
    {
        /// <summary>
        /// Versions this class accepts. The constructor turns the matching position into
        /// versionIndex, and every spec array below is read at that index, so each array needs one
        /// entry per listed version. Only 3 is listed, so versionIndex ends up as either 0 or -1.
        /// </summary>
        private byte[] POP_SCALER_VERSION = { 3 };
        /// <summary>
        /// Stored as the module revision by the constructor and written again into the header by
        /// getMidiDescription.
        /// </summary>
        private byte POP_SCALER_REVISION = 1;

        // Bubble specs
        private byte[] POP_SCALER_BUBBLE_NBR = { 4 };
        private double[] POP_SCALER_BUBBLE_WIDTH_MM = { 40 };
        private double[] POP_SCALER_BUBBLE_HEIGHT_MM = { 40 };
        /// <summary>
        /// Left and top offset of the first bubble; bubble i starts at this X plus i times the
        /// pitch. With 21.25 and 62.5 the four 40 mm bubbles start at X 21.25, 83.75, 146.25 and
        /// 208.75, all at Y 15.
        /// </summary>
        private double[] POP_SCALER_BUBBLE_BORDER_SIZE_X_MM = { 21.25 };
        private double[] POP_SCALER_BUBBLE_BORDER_SIZE_Y_MM = { 15 };
        private double[] POP_SCALER_BUBBLE_PITCH_MM = { 62.5 };
        /// <summary>
        /// Added on each side of a bubble to form its touch area, so bubble 1 drawn at (21.25, 15,
        /// 40, 40) takes touches over (18.25, 12, 46, 46).
        /// </summary>
        private double[] POP_SCALER_BUBBLE_TOUCH_MARGIN_MM = { 3 };

        // Button specs, as PopKeys places its record and play buttons
        private double[] POP_SCALER_BUTTON_WIDTH_MM = { 12 };
        private double[] POP_SCALER_BUTTON_HEIGHT_MM = { 12 };
        private byte[] POP_SCALER_FUNCTION_BUTTON_NBR = { 2 };
        /// <summary>
        /// X of the first button. With the 20 mm pitch the two 12 mm buttons sit at X 213.86 and
        /// 233.86, both at Y 74.
        /// </summary>
        private double[] POP_SCALER_FUNCTION_BUTTON_BORDER_SIZE_X_MM = { 213.86 };
        private double[] POP_SCALER_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = { 74 };
        private double[] POP_SCALER_FUNCTION_BUTTON_PITCH_MM = { 20 };

        /// <summary>
        /// Runs no version check and no initModule; the three-argument constructor is the one that
        /// builds the layout.
        /// </summary>
        public PopScaler() { }
        public PopScaler(int type, int version, int options) : base(type, version, options)
        {
            revision = POP_SCALER_REVISION;

            // Stays -1 when the version is not listed, which marks the module invalid and runs
            // only the base initModule, so none of this class's settings or elements are created.
            versionIndex = -1;
            for (int i = 0; i < POP_SCALER_VERSION.Length; i++)
            {
                if (version == POP_SCALER_VERSION[i])
                {
                    versionIndex = i;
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

        public override byte[] getMidiDescription()
        {
            // The pressure choice is pushed into the elements before the base serialiser packs
            // them.
            foreach (Element element in elementList)
            {
                // IndexOf returning 0 means the name starts with the prefix, so BUBBLE1 to BUBBLE4
                // and BUTTON1 and BUTTON2 all match; an element matching neither prefix keeps its
                // maximum.
                if (element.name.IndexOf("BUBBLE") == 0)
                {
                    // Only the exact text Low picks the low range; High or any other value falls
                    // to the high branch.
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
                    // The buttons follow the same choice with the pad constants, so one module
                    // setting drives both element kinds.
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

            byte[] data = base.getMidiDescription();
            // A null from the base is passed on without the header being touched.
            if (data == null)
            {
                return null;
            }

            // Reads the header struct from the first bytes, so the base values of its other fields
            // are kept while only the module-specific ones below are replaced.
            MidiObject.InstrumentData description = (MidiObject.InstrumentData)MidiObject.structureAt(data, 0, typeof(MidiObject.InstrumentData));
            description.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_POP_SCALER;
            // The byte comes from the version list at versionIndex, so the header carries the
            // accepted version that built this module.
            description.instrumentHeader.midiHeader.version = POP_SCALER_VERSION[versionIndex];
            description.revision = POP_SCALER_REVISION;
            // color, moduleOptions and tagPosition are narrowed to a byte, so only their low eight
            // bits reach the header.
            description.instrumentHeader.color = (byte)color;
            description.options = (byte)moduleOptions;
            description.tagPosition = (byte)tagPosition;

            // StructureToPtr writes to a pointer, so the struct passes through an unmanaged
            // buffer. The copy back overwrites only the first SizeOf(InstrumentData) bytes,
            // leaving the element data the base wrote after the header unchanged, and the buffer
            // is freed once copied.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(description, ptr, true);
            Marshal.Copy(ptr, data, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(ptr);

            return data;
        }

        public override int loadMidiData(byte[] midiData, int offset)
        {
            // A count of 0 is treated as failure: this method returns 0 and leaves the Dynamic
            // setting as it was.
            int count = base.loadMidiData(midiData, offset);
            if (count == 0)
            {
                return 0;
            }

            // If no element is named BUBBLE1, the loop changes nothing and Dynamic keeps its
            // earlier value; since getMidiDescription writes the same maximum into every bubble,
            // reading one bubble is enough to round-trip the choice.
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
            return count;
        }

        /// <summary>
        /// The argument is ignored: like the other Pop modules, the choice is always the same two
        /// colours, shown as "Water" and "Fire".
        /// </summary>
        public override void setFullPrivileges(bool value)
        {
            // Each name is turned into its colour id, and that id as a string becomes the stored
            // value while the label at the same position is what is shown, so the two arrays must
            // keep the same length and order.
            string[] colorNames = { "Pantone3005C", "Pantone116C" };
            string[] colorLabels = { "Water", "Fire" };
            List<string> colorList = new List<string>();
            foreach (string name in colorNames)
            {
                colorList.Add(Utils.stringFromInteger(getColorIdWithName(name)));
            }
            settings.setValuesOfSetting("Color", colorList.ToArray(), colorLabels);
        }

        public override string title { get { return "Play Scaler"; } }
        public override int slotNbr { get { return 3; } }
        /// <summary>
        /// Cast to a byte and written into the header's tagPosition by getMidiDescription.
        /// </summary>
        public override int tagPosition { get { return (int)TagPosition.POSITION_RIGHT_BOTTOM; } }
        public override string summary { get { return "4 bubbles to control effects. A play and a record button to launch and capture tracks."; } }
        /// <summary>
        /// The id of the first of the two offered colours, so the default is always one of the
        /// Color choices.
        /// </summary>
        public override int defaultColor { get { return getColorIdWithName("Pantone3005C"); } }

        protected override MidiStructureComponent[] getMidiStructure()
        {
            // Element N takes entry N-1 for its name, so initModule creates them in this order.
            return new MidiStructureComponent[] {
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE1"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE2"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE3"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_AREA, "BUBBLE4"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON1"),
                new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_PAD, "BUTTON2")
            };
        }

        protected override void initModule()
        {
            // Every element uses this channel. control_value moves by three per bubble, and the
            // buttons count CC from 14 and programs from 0, so button 1 gets program 0 and button
            // 2 program 1.
            int channel = 1;
            int control_value = 1;
            int buttonControlChange = 14;
            int programChange = 0;

            // Used as both the values and the labels of Dynamic, so the stored value is the text
            // Low or High that getMidiDescription compares against.
            string[] dynamicVals = { "Low", "High" };

            // setting Color
            Setting settingColor = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            settings.addSetting(settingColor);
            // This replaces the values of the "Color" setting, so it must run after the setting
            // is added.
            setFullPrivileges(fullPrivileges);

            // setting lock
            Setting settingLock = new SettingCellCheckbox("ReadOnly", "Locked", 0);
            settings.addSetting(settingLock);

            Setting settingAdvanced = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(settingAdvanced);

            // Defaults to Low, so a new module sends the low pressure maxima until High is picked.
            Setting settingForce = new SettingCellCombobox("Dynamic", "Pressure range", dynamicVals, dynamicVals, "Low");
            settingAdvanced.addSetting(settingForce);

            // Starts at 1 and is shared by both loops, so the bubbles get ids 1 to 4 and the
            // buttons 5 and 6, matching structure entries 0 to 5.
            int elementIdIndex = 1;
            // bubbles, each on three CCs: bubble 1 uses CC 1 to 3 and bubble 4 CC 10 to 12
            for (int i = 0; i < POP_SCALER_BUBBLE_NBR[versionIndex]; i++)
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
                // X and Y both start at 64; Z is given no start value here.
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

                ElementArea areaElement = new ElementArea(areaOptions);
                // getMidiStructure builds a new array on every call; taking the name at id minus 1
                // keeps each element in step with its structure entry.
                areaElement.name = getMidiStructure()[elementIdIndex - 1].name;
                areaElement.elementId = elementIdIndex++;
                // All six elements share layer 1 and z 0; the bubbles get depth 127 and the
                // buttons 40.
                areaElement.layerNbr = 1;
                areaElement.z = 0;
                areaElement.depth = 127;
                areaElement.dimensionMM = new Rect(
                    POP_SCALER_BUBBLE_BORDER_SIZE_X_MM[versionIndex] + (i * POP_SCALER_BUBBLE_PITCH_MM[versionIndex]),
                    POP_SCALER_BUBBLE_BORDER_SIZE_Y_MM[versionIndex],
                    POP_SCALER_BUBBLE_WIDTH_MM[versionIndex],
                    POP_SCALER_BUBBLE_HEIGHT_MM[versionIndex]
                );
                // The touch area is the bubble grown by the margin on every side.
                areaElement.touchAreaMM = new Rect(
                    POP_SCALER_BUBBLE_BORDER_SIZE_X_MM[versionIndex] + (i * POP_SCALER_BUBBLE_PITCH_MM[versionIndex]) - POP_SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex],
                    POP_SCALER_BUBBLE_BORDER_SIZE_Y_MM[versionIndex] - POP_SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex],
                    POP_SCALER_BUBBLE_WIDTH_MM[versionIndex] + 2 * POP_SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex],
                    POP_SCALER_BUBBLE_HEIGHT_MM[versionIndex] + 2 * POP_SCALER_BUBBLE_TOUCH_MARGIN_MM[versionIndex]
                );
                areaElement.radiusMM = 90;
                areaElement.isColorizable = true;
                addElement(areaElement);
            }

            // record and play buttons: notes 1 and 0 at fixed velocity, CC 14 and 15
            for (int i = 0; i < POP_SCALER_FUNCTION_BUTTON_NBR[versionIndex]; i++)
            {
                PadOptions padOptions = new PadOptions();
                padOptions.function.value = "Note";
                // 1 - i gives note 1 to the first button and note 0 to the second.
                padOptions.note.value = 1 - i;
                padOptions.noteChannel.value = channel;
                // Both ends of the velocity range sit at CC_VALUE_MAX with the range disabled,
                // which gives the fixed velocity, while limitMin and limitMax give the allowed
                // span of 1 to CC_VALUE_MAX.
                padOptions.noteVelocity.limitMin = 1;
                padOptions.noteVelocity.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.noteVelocity.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.noteVelocity.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.noteVelocity.enable = false;
                padOptions.cc.value = buttonControlChange++;
                padOptions.ccChannel.value = channel;
                padOptions.ccRange.limitMin = (int)MidiObject.LimitConstants.CC_VALUE_LIMIT_MIN;
                padOptions.ccRange.limitMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                // The CC range also starts and ends at CC_VALUE_MAX, so each button's CC carries a
                // single value.
                padOptions.ccRange.valueMin = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.ccRange.valueMax = (int)MidiObject.LimitConstants.CC_VALUE_MAX;
                padOptions.ccDirection.value = "Natural";
                padOptions.pc.value = programChange++;
                padOptions.pcChannel.value = channel;
                padOptions.pitchbendChannel.value = channel;
                // Only the pitch bend maximum is set; its minimum and every option not set here
                // keep what PadOptions gives them.
                padOptions.pitchbendRange.limitMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
                padOptions.pitchbendRange.valueMax = (int)MidiObject.LimitConstants.PITCHBEND_VALUE_MAX;
                padOptions.pitchbendDirection.value = "Up";

                ElementPad pad = new ElementPad(padOptions);
                pad.name = getMidiStructure()[elementIdIndex - 1].name;
                pad.elementId = elementIdIndex++;
                pad.layerNbr = 1;
                pad.z = 0;
                pad.depth = 40;
                pad.dimensionMM = new Rect(
                    POP_SCALER_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex] + (i * POP_SCALER_FUNCTION_BUTTON_PITCH_MM[versionIndex]),
                    POP_SCALER_FUNCTION_BUTTON_BORDER_SIZE_Y_MM[versionIndex],
                    POP_SCALER_BUTTON_WIDTH_MM[versionIndex],
                    POP_SCALER_BUTTON_HEIGHT_MM[versionIndex]
                );
                // Rect is a struct, so the touch area is a copy with no margin, the same 12 by 12
                // mm as the drawn button.
                pad.touchAreaMM = pad.dimensionMM;
                pad.radiusMM = 3;
                pad.isColorizable = true;
                pad.disabled = false;
                addElement(pad);
            }
        }
    }
}

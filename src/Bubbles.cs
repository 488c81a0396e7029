/*
 * Defines a module with four XYZ touch zones and a row of four note pads, all on MIDI channel 6.
 * The constructor resolves the hardware version to an index into the per-version layout tables.
 * initModule then builds the settings, the four bubbles (element ids 1 to 4) and the four pads
 * (ids 5 to 8), naming each element from the matching slot of getMidiStructure. The module-level
 * Dynamic choice is copied into every element's maximum before serialising and read back from the
 * first bubble after loading. getMidiDescription ends by rewriting the header at the start of the
 * bytes with this module's type, version, colour and options.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;


namespace editor
{
    public class Bubbles : Module
    {
        //
        //   CONSTANTS
        //
        private byte[] BUBBLES_VERSION = {
            1,
            3
        };
        private byte BUBBLES_REVISION =
            1;

        /// <summary>
        /// Pad count and placement. Pads sit at Y 68 mm and start at X 8 mm, stepping 20 mm, so
        /// their left edges fall at 8, 28, 48 and 68 mm.
        /// </summary>
        private byte[] BUBBLES_FUNCTION_BUTTON_NBR = {
            4,
            4
        };
        private double[] BUBBLES_BUTTON_WIDTH_MM = {
            14,
            14
        };
        private double[] BUBBLES_BUTTON_HEIGHT_MM = {
            14,
            14
        };
        private double[] BUBBLES_FUNCTION_BUTTON_BORDER_SIZE_X_MM = {
            8,
            8
        };
        private double[] BUBBLES_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = {
            68,
            68
        };
        private double[] BUBBLES_FUNCTION_BUTTON_PITCH_MM = {
            20,
            20
        };

        /// <summary>
        /// Number of bubbles built. It must match the BUBBLE entries of getMidiStructure, because
        /// each element's name is looked up by its element id.
        /// </summary>
        private byte[] BUBBLES_BUBBLE_NBR = {
            4,
            4
        };
        private double[] BUBBLES_BUBBLE_WIDTH_MM = {
            20,
            20
        };
        private double[] BUBBLES_BUBBLE_HEIGHT_MM = {
            20,
            20
        };
        /// <summary>
        /// Outset added on each side of a bubble to form its touch rectangle, so a 20 mm bubble
        /// responds over 28 mm.
        /// </summary>
        private double[] BUBBLES_BUBBLE_TOUCH_MARGIN_X_MM = {
            4,
            4
        };
        private double[] BUBBLES_BUBBLE_TOUCH_MARGIN_Y_MM = {
            4,
            4
        };
        /// <summary>
        /// Top-left corners of the four bubbles. The two versions differ in every Y value and in
        /// the X of bubbles 2 and 3. At index 1 the corners are (6, 7), (17, 38.65), (53, 38.65)
        /// and (64, 7).
        /// </summary>
        private double[] BUBBLES_BUBBLE_1_MARGIN_SIZE_X_MM = {
            6,
            6
        };
        private double[] BUBBLES_BUBBLE_1_MARGIN_SIZE_Y_MM = {
            12,
            7
        };
        private double[] BUBBLES_BUBBLE_2_MARGIN_SIZE_X_MM = {
            21,
            17
        };
        private double[] BUBBLES_BUBBLE_2_MARGIN_SIZE_Y_MM = {
            35,
            38.65
        };
        private double[] BUBBLES_BUBBLE_3_MARGIN_SIZE_X_MM = {
            49,
            53
        };
        private double[] BUBBLES_BUBBLE_3_MARGIN_SIZE_Y_MM = {
            35,
            38.65
        };
        private double[] BUBBLES_BUBBLE_4_MARGIN_SIZE_X_MM = {
            64,
            64
        };
        private double[] BUBBLES_BUBBLE_4_MARGIN_SIZE_Y_MM = {
            12,
            7
        };

        //
        //   INIT AND LOAD
        //
        public Bubbles() { }
        /// <summary>
        /// Same version lookup as Area: version 1 maps to index 0 and version 3 to index 1. Any
        /// other version marks the module invalid and runs only the base initialisation, so the
        /// layout tables are not read.
        /// </summary>
        public Bubbles(int type, int version, int options) : base(type, version, options)
        {
            revision = BUBBLES_REVISION;

            versionIndex = -1;
            for (int index = 0; index < BUBBLES_VERSION.Length; index++)
            {
                if (version == BUBBLES_VERSION[index])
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
            // The Dynamic maxima are pushed into the elements before the base serialiser packs
            // them, so the range chosen reaches the bytes of this call.
            foreach (Element element in elementList)
            {
                // Names are matched by prefix, so BUBBLE1 to BUBBLE4 get the bubble maxima in this
                // branch and BUTTON1 to BUTTON4 get the pad maxima in the next one.
                if (element.name.IndexOf("BUBBLE") == 0)
                {
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_LOW);
                    }
                    else
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_HIGH);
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

            // A null result from the base serialiser ends the call with null.
            byte[] midiData = base.getMidiDescription();
            if (midiData == null)
            {
                return null;
            }

            // Header fields are overwritten in the copy read from offset 0. The struct is then
            // marshalled through a temporary unmanaged block and copied back over the same leading
            // bytes, leaving the rest of the buffer unchanged.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, 0, typeof(MidiObject.InstrumentData));
            instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_BUBBLES;
            instrumentData.instrumentHeader.midiHeader.version = BUBBLES_VERSION[versionIndex];
            instrumentData.revision = BUBBLES_REVISION;
            instrumentData.instrumentHeader.color = (byte)color;
            instrumentData.options = (byte)moduleOptions;
            instrumentData.tagPosition = (byte)tagPosition;

            IntPtr pNewInstrumentData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(instrumentData, pNewInstrumentData, true);
            Marshal.Copy(pNewInstrumentData, midiData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(pNewInstrumentData);

            return midiData;
        }
        public override int loadMidiData(byte[] midiData, int offset)
        {
            // A zero from the base loader is passed back as failure without touching the Dynamic
            // setting.
            int newOffset = base.loadMidiData(midiData, offset);

            if (newOffset == 0)
            {
                return 0;
            }

            foreach (Element element in elementList)
            {
                // Only BUBBLE1 decides the result. A maximum equal to DYNAMIC_BUBBLE_LOW gives Low
                // and any other value gives High; the other bubbles and the pads are not checked.
                if (element.name.IndexOf("BUBBLE1") == 0)
                {
                    if (element.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_BUBBLE_LOW)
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
            // User mode offers only Purple and expert mode offers six colours. Each name is
            // converted to its numeric id string, so ids and labels line up by position.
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

            // initModule calls this right after adding the Color setting, replacing that setting's
            // single placeholder entry.
            _fullPrivileges = value;
            if (_fullPrivileges)
            {
                List<string> colorIds = new List<string>();
                foreach (string colorName in colorsForExpert)
                {
                    string colorIdString = Utils.stringFromInteger(getColorIdWithName(colorName));
                    colorIds.Add(colorIdString);
                }
                settings.setValuesOfSetting("Color", colorIds.ToArray(), colorsForExpert);
            }
            else
            {
                List<string> colorIds = new List<string>();
                foreach (string colorName in colorsForUser)
                {
                    string colorIdString = Utils.stringFromInteger(getColorIdWithName(colorName));
                    colorIds.Add(colorIdString);
                }
                settings.setValuesOfSetting("Color", colorIds.ToArray(), colorsForUser);
            }
        }


        //
        //   OTHER
        //
        public override string title
        {
            get { return "Pro Bubbles"; }
        }
        public override int slotNbr
        {
            // Occupies one slot; ModuleCollection uses this as the width multiplier for the
            // thumbnail.
            get { return 1; }
        }
        public override string summary
        {
            get { return "Ever dreamed of controlling 12 parameters with one hand? Bubbles is the answer! On top of that, its crazy look will addict you for sure!"; }
        }
        public override int defaultColor
        {
            get { return getColorIdWithName("Purple"); }
        }

        protected override MidiStructureComponent[] getMidiStructure()
        {
            // Order matters because element ids 1 to 8 index this array. The bubbles must be built
            // before the pads, and the four BUBBLE entries must come first.
            return new MidiStructureComponent[]{
                new MidiStructureComponent(7, "BUBBLE1"),
                new MidiStructureComponent(7, "BUBBLE2"),
                new MidiStructureComponent(7, "BUBBLE3"),
                new MidiStructureComponent(7, "BUBBLE4"),
                new MidiStructureComponent(2, "BUTTON1"),
                new MidiStructureComponent(2, "BUTTON2"),
                new MidiStructureComponent(2, "BUTTON3"),
                new MidiStructureComponent(2, "BUTTON4")
            };
        }
        protected override void initModule()
        {
            // One channel for every message. control_value runs from 1 to 12 across the bubbles,
            // three per bubble, and the note, cc and pc counters give the pads values 0 to 3.
            int bubbles_channel = 6;
            int control_value = 1;
            int note_value = 0;
            int cc_value = 0;
            int pc_value = 0;

            string[] dynamicValues = {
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

            Setting dynamicSetting = new SettingCellCombobox("Dynamic", "Pressure range", dynamicValues, dynamicValues, "Low");
            advancedCategorySetting.addSetting(dynamicSetting);


            // Elements
            Rect rect;
            // Shared by both loops. After the bubbles it is 5, so the first pad takes id 5 and the
            // name BUTTON1 at index 4.
            int elementId = 1;
            for (int i = 0; i < BUBBLES_BUBBLE_NBR[versionIndex]; i++)
            {
                AreaOptions areaOptions = new AreaOptions();

                areaOptions.type.value = "BUBBLE";

                areaOptions.enableX.value = 1;
                areaOptions.channelX.value = bubbles_channel;
                // Bubble i gets controls 3i+1, 3i+2 and 3i+3: the first bubble gets 1, 2 and 3,
                // and the fourth gets 10, 11 and 12.
                areaOptions.controlX.value = control_value++;
                areaOptions.rangeX.limitMin = 0;
                areaOptions.rangeX.limitMax = 127;
                areaOptions.rangeX.valueMin = 0;
                areaOptions.rangeX.valueMax = 127;
                areaOptions.directionX.value = "Natural";
                // X and Y start centred at 64 in their 0 to 127 range; Z has no start value.
                areaOptions.startValueX.value = 64;

                areaOptions.enableY.value = 1;
                areaOptions.channelY.value = bubbles_channel;
                areaOptions.controlY.value = control_value++;
                areaOptions.rangeY.limitMin = 0;
                areaOptions.rangeY.limitMax = 127;
                areaOptions.rangeY.valueMin = 0;
                areaOptions.rangeY.valueMax = 127;
                areaOptions.directionY.value = "Natural";
                areaOptions.startValueY.value = 64;

                areaOptions.enableZ.value = 1;
                areaOptions.channelZ.value = bubbles_channel;
                areaOptions.controlZ.value = control_value++;
                areaOptions.rangeZ.limitMin = 0;
                areaOptions.rangeZ.limitMax = 127;
                areaOptions.rangeZ.valueMin = 0;
                areaOptions.rangeZ.valueMax = 127;
                areaOptions.directionZ.value = "Natural";

                ElementArea bubbleElement = new ElementArea(areaOptions);
                // The name is read before elementId is post-incremented, so index elementId - 1 is
                // this element's slot.
                bubbleElement.name = getMidiStructure()[elementId - 1].name;
                bubbleElement.elementId = elementId++;
                bubbleElement.layerNbr = 1;
                bubbleElement.z = 0;
                bubbleElement.depth = 127;


                rect = new Rect();
                // Each index from 0 to 3 has its own corner constants; width and height are shared
                // by all four bubbles.
                if (i == 0)
                {
                    rect.X = BUBBLES_BUBBLE_1_MARGIN_SIZE_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_1_MARGIN_SIZE_Y_MM[versionIndex];
                }
                if (i == 1)
                {
                    rect.X = BUBBLES_BUBBLE_2_MARGIN_SIZE_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_2_MARGIN_SIZE_Y_MM[versionIndex];
                }
                if (i == 2)
                {
                    rect.X = BUBBLES_BUBBLE_3_MARGIN_SIZE_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_3_MARGIN_SIZE_Y_MM[versionIndex];
                }
                if (i == 3)
                {
                    rect.X = BUBBLES_BUBBLE_4_MARGIN_SIZE_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_4_MARGIN_SIZE_Y_MM[versionIndex];
                }
                rect.Width = BUBBLES_BUBBLE_WIDTH_MM[versionIndex];
                rect.Height = BUBBLES_BUBBLE_HEIGHT_MM[versionIndex];
                bubbleElement.dimensionMM = rect;

                // The touch rectangle grows by the margin on every side. For the first bubble at
                // index 1, corner (6, 7) becomes (2, 3) and the 20 mm size becomes 28 mm.
                rect = new Rect();
                if (i == 0)
                {
                    rect.X = BUBBLES_BUBBLE_1_MARGIN_SIZE_X_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_1_MARGIN_SIZE_Y_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_Y_MM[versionIndex];
                }
                if (i == 1)
                {
                    rect.X = BUBBLES_BUBBLE_2_MARGIN_SIZE_X_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_2_MARGIN_SIZE_Y_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_Y_MM[versionIndex];
                }
                if (i == 2)
                {
                    rect.X = BUBBLES_BUBBLE_3_MARGIN_SIZE_X_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_3_MARGIN_SIZE_Y_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_Y_MM[versionIndex];
                }
                if (i == 3)
                {
                    rect.X = BUBBLES_BUBBLE_4_MARGIN_SIZE_X_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_X_MM[versionIndex];
                    rect.Y = BUBBLES_BUBBLE_4_MARGIN_SIZE_Y_MM[versionIndex] - BUBBLES_BUBBLE_TOUCH_MARGIN_Y_MM[versionIndex];
                }
                rect.Width = BUBBLES_BUBBLE_WIDTH_MM[versionIndex] + 2 * BUBBLES_BUBBLE_TOUCH_MARGIN_X_MM[versionIndex];
                rect.Height = BUBBLES_BUBBLE_HEIGHT_MM[versionIndex] + 2 * BUBBLES_BUBBLE_TOUCH_MARGIN_Y_MM[versionIndex];
                bubbleElement.touchAreaMM = rect;

                bubbleElement.radiusMM = 90;
                bubbleElement.isColorizable = true;

                addElement(bubbleElement);
            }

            for (int i = 0; i < BUBBLES_FUNCTION_BUTTON_NBR[versionIndex]; i++)
            {
                PadOptions padOptions = new PadOptions();

                // Note is the selected function, but the CC, program change and pitch bend fields
                // are filled as well.
                padOptions.function.value = "Note";

                padOptions.note.value = note_value++;
                padOptions.noteChannel.value = bubbles_channel;
                padOptions.noteVelocity.limitMin = 1;
                padOptions.noteVelocity.limitMax = 127;
                padOptions.noteVelocity.valueMin = 127;
                padOptions.noteVelocity.valueMax = 127;
                // Both velocity bounds are 127, and enable is cleared last so the velocity range
                // is off.
                padOptions.noteVelocity.enable = false;

                padOptions.cc.value = cc_value++;
                padOptions.ccChannel.value = bubbles_channel;
                padOptions.ccRange.limitMin = 0;
                padOptions.ccRange.limitMax = 127;
                padOptions.ccRange.valueMin = 0;
                padOptions.ccRange.valueMax = 127;
                padOptions.ccDirection.value = "Natural";

                padOptions.pc.value = pc_value++;
                padOptions.pcChannel.value = bubbles_channel;

                padOptions.pitchbendChannel.value = bubbles_channel;
                // Pitch bend maximum and limit are both 8192, with direction Up.
                padOptions.pitchbendRange.valueMax = 8192;
                padOptions.pitchbendRange.limitMax = 8192;
                padOptions.pitchbendDirection.value = "Up";

                ElementPad buttonElement = new ElementPad(padOptions);
                buttonElement.name = getMidiStructure()[elementId - 1].name;
                buttonElement.elementId = elementId++;
                // Pads sit on layer 4 at z 20, while the bubbles are on layer 1 at z 0.
                buttonElement.layerNbr = 4;
                buttonElement.z = 20;
                buttonElement.depth = 80;

                rect = new Rect();
                // Pads step right by the pitch; for example, i = 2 gives 8 + 2 × 20 = 48 mm.
                rect.X = BUBBLES_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex] + i * BUBBLES_FUNCTION_BUTTON_PITCH_MM[versionIndex];
                rect.Y = BUBBLES_FUNCTION_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
                rect.Width = BUBBLES_BUTTON_WIDTH_MM[versionIndex];
                rect.Height = BUBBLES_BUTTON_HEIGHT_MM[versionIndex];
                buttonElement.dimensionMM = rect;
                // The same Rect value is stored in both properties, so a pad's touch area equals
                // its visible area.
                buttonElement.touchAreaMM = rect;

                buttonElement.radiusMM = 3;
                buttonElement.isColorizable = true;
                buttonElement.disabled = false;

                addElement(buttonElement);
            }
        }
    }
}

/*
 * Defines a module with one touch surface that sends three MIDI control changes (X, Y, Z) on
 * channel 7, plus colour, lock and pressure-range settings. The constructor maps the requested
 * hardware version to an index into the two-entry size tables, then builds the settings and the
 * element in initModule. getMidiDescription copies the module-level pressure choice into the
 * surface element before the base class serialises, then rewrites the header at the start of the
 * bytes. loadMidiData does the reverse, reading the element's maximum back into the module
 * setting, so the Dynamic setting and the element maximum must stay paired in both paths.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace editor
{
    public class Area : Module
    {
        //
        //   CONSTANTS
        //
        private byte[] AREA_VERSION = {
            1,
            3
        };
        /// <summary>
        /// Written to the base revision field by the constructor and to the header revision byte by
        /// getMidiDescription.
        /// </summary>
        private byte AREA_REVISION =
            1;

        /// <summary>
        /// Visible surface rectangle in millimetres, indexed by versionIndex; both versions hold
        /// the same sizes.
        /// </summary>
        private double[] AREA_AREA_WIDTH_MM = new double[] {
            80,
            80
        };
        private double[] AREA_AREA_HEIGHT_MM = new double[] {
            80,
            80
        };
        private double[] AREA_AREA_X_MM = new double[] {
            5,
            5
        };
        private double[] AREA_AREA_Y_MM = new double[] {
            5,
            5
        };
        /// <summary>
        /// Inset taken from each side of the surface to get the touch rectangle in initModule. For
        /// example, 80 mm minus 2 × 2 mm gives 76 mm.
        /// </summary>
        private double[] AREA_AREA_TOUCH_MARGIN_MM = new double[] {
            2,
            2
        };

        /// <summary>
        /// Coloured backing plate. At 2 mm with 86 mm sides it reaches 3 mm beyond the 5 to 85 mm
        /// surface on every side.
        /// </summary>
        private double[] AREA_BACKGROUND_X_MM = new double[] {
            2,
            2
        };
        private double[] AREA_BACKGROUND_Y_MM = new double[] {
            2,
            2
        };
        private double[] AREA_BACKGROUND_WIDTH_MM = new double[] {
            86,
            86
        };
        private double[] AREA_BACKGROUND_HEIGHT_MM = new double[] {
            86,
            86
        };

        //
        //   INIT AND LOAD
        //
        public Area() { }
        /// <summary>
        /// Looks up version in AREA_VERSION: version 3 gives versionIndex 1, while version 2 finds
        /// no match. With no match the module is marked invalid and only the base initModule runs,
        /// so no Area settings or elements are created and the size tables are not read with -1
        /// there.
        /// </summary>
        public Area(int type, int version, int options) : base(type, version, options)
        {
            revision = AREA_REVISION;

            versionIndex = -1;
            for (int index = 0; index < AREA_VERSION.Length; index++)
            {
                if (version == AREA_VERSION[index])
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
            string dynamicValue = (string)settings.getValueOfSetting("Dynamic");
            foreach (Element element in elementList)
            {
                // IndexOf returning 0 means the name starts with AREA. The single surface element
                // takes the name AREA from getMidiStructure, so it is the match.
                if (element.name.IndexOf("AREA") == 0)
                {
                    // Low sets the element's Dynamic maximum to DYNAMIC_AREA_LOW and any other
                    // value sets DYNAMIC_AREA_HIGH; loadMidiData depends on this pairing to
                    // recover the choice.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_AREA_LOW);
                    }
                    else
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_AREA_HIGH);
                    }
                }
            }

            // The base serialiser builds the whole byte image; a null result is passed straight
            // back.
            byte[] midiData = base.getMidiDescription();

            if (midiData == null)
            {
                return null;
            }

            // Reads the header struct from offset 0, then overwrites type, version, revision,
            // colour, options and tag position with this module's own values.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, 0, typeof(MidiObject.InstrumentData));
            instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_AREA;
            instrumentData.instrumentHeader.midiHeader.version = AREA_VERSION[versionIndex];
            instrumentData.revision = AREA_REVISION;
            instrumentData.instrumentHeader.color = (byte)color;
            instrumentData.options = (byte)moduleOptions;
            instrumentData.tagPosition = (byte)tagPosition;

            // The edited struct is marshalled into a temporary unmanaged block of its native size
            // and copied back over the first bytes of midiData, and then the block is freed. The
            // rest of the buffer stays as the base produced it.
            IntPtr pNewInstrumentData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(instrumentData, pNewInstrumentData, true);
            Marshal.Copy(pNewInstrumentData, midiData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(pNewInstrumentData);

            return midiData;
        }
        public override int loadMidiData(byte[] midiData, int offset)
        {
            // A zero offset from the base loader counts as failure and is returned as is, leaving
            // the Dynamic setting untouched.
            int newOffset = base.loadMidiData(midiData, offset);

            if (newOffset == 0)
            {
                return 0;
            }

            foreach (Element element in elementList)
            {
                if (element.name.IndexOf("AREA") == 0)
                {
                    // Only an exact match with DYNAMIC_AREA_LOW gives Low. Any other maximum,
                    // including values that getMidiDescription never writes, is shown as High.
                    if (element.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_AREA_LOW)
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
            // Colour names offered in the Color combobox. Each name is turned into its numeric id
            // string, so the id list and the label list have the same length and order.
            string[] colorsForUser = {
                "Yellow"
            };
            string[] colorsForExpert = {
                "Blue",
                "Red",
                "Purple",
                "Yellow",
                "Pink",
                "Green"
            };

            // initModule calls this with the current fullPrivileges right after it adds the Color
            // setting, so there is a setting whose values this can replace.
            _fullPrivileges = value;
            if (_fullPrivileges)
            {
                List<string> colorIds = new List<string>();
                foreach (string colorName in colorsForExpert)
                {
                    int colorId = getColorIdWithName(colorName);
                    string colorIdString = colorId.ToString();
                    colorIds.Add(colorIdString);
                }
                settings.setValuesOfSetting("Color", colorIds.ToArray(), colorsForExpert);
            }
            else
            {
                List<string> colorIds = new List<string>();
                foreach (string colorName in colorsForUser)
                {
                    int colorId = getColorIdWithName(colorName);
                    string colorIdString = colorId.ToString();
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
            get { return "Pro Area"; }
        }
        public override int slotNbr
        {
            // Width in slots. ModuleCollection multiplies the thumbnail height by this value to
            // size the preview.
            get { return 1; }
        }
        public override string summary
        {
            get { return "Area is played by sliding and taping the surface with fingers. The module sends X, Y, Z values which are 3 MIDI control changes by default. Each message can be customized."; }
        }
        public override int defaultColor
        {
            get { return getColorIdWithName("Yellow"); }
        }

        protected override MidiStructureComponent[] getMidiStructure()
        {
            // A single component named AREA. initModule takes the element name from here, and both
            // MIDI paths find the element by that prefix.
            return new MidiStructureComponent[]{
                new MidiStructureComponent(7, "AREA")
            };
        }
        protected override bool loadElementFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            // Descriptions with a version below 0 or above 2 are rejected before the base loader
            // sees them.
            if (version < 0 || version > 2)
            {
                return false;
            }

            return base.loadElementFromXmlDescription(xmlDescription, version);
        }
        protected override void initModule()
        {
            // All three axes share channel 7. control_value is post-incremented, so X, Y and Z get
            // controls 1, 2 and 3.
            int area_channel = 7;
            int control_value = 1;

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

            // The Dynamic combobox uses the same strings for its values and its labels, so
            // getMidiDescription can compare directly against Low.
            Setting dynamicSetting = new SettingCellCombobox("Dynamic", "Pressure range", dynamicValues, dynamicValues, "Low");
            advancedCategorySetting.addSetting(dynamicSetting);


            // Background
            Element background = new Element();
            // Rect is a value type, so each assignment to dimensionMM or touchAreaMM stores a
            // copy, and this local can be reused for the next rectangle.
            Rect rect = new Rect();

            rect.X = AREA_BACKGROUND_X_MM[versionIndex];
            rect.Y = AREA_BACKGROUND_Y_MM[versionIndex];
            rect.Width = AREA_BACKGROUND_WIDTH_MM[versionIndex];
            rect.Height = AREA_BACKGROUND_HEIGHT_MM[versionIndex];
            background.radiusMM = 4.5;

            background.isColorizable = true;
            background.dimensionMM = rect;

            addBackgroundElement(background);


            // Elements
            AreaOptions areaOptions = new AreaOptions();

            // Each assignment below goes through an option's value setter, which also sets that
            // option's enable flag.
            areaOptions.enableX.value = 1;
            areaOptions.channelX.value = area_channel;
            areaOptions.controlX.value = control_value++;
            areaOptions.rangeX.limitMin = 0;
            areaOptions.rangeX.limitMax = 127;
            areaOptions.rangeX.valueMin = 0;
            areaOptions.rangeX.valueMax = 127;
            areaOptions.directionX.value = "Natural";
            areaOptions.modeX.value = "Absolute";
            areaOptions.demultiplierX.value = 2;
            areaOptions.enableCC14BitsX.value = 0;
            // The fine controller is one above the coarse one: X gives 2 and Y gives 3. 14-bit
            // mode is off for both.
            areaOptions.ccFineX.value = areaOptions.controlX.value + 1;

            areaOptions.enableY.value = 1;
            areaOptions.channelY.value = area_channel;
            areaOptions.controlY.value = control_value++;
            areaOptions.rangeY.limitMin = 0;
            areaOptions.rangeY.limitMax = 127;
            areaOptions.rangeY.valueMin = 0;
            areaOptions.rangeY.valueMax = 127;
            areaOptions.directionY.value = "Natural";
            areaOptions.modeY.value = "Absolute";
            areaOptions.demultiplierY.value = 2;
            areaOptions.enableCC14BitsY.value = 0;
            areaOptions.ccFineY.value = areaOptions.controlY.value + 1;

            // Z gets control 3 with the same 0 to 127 range but has no mode, demultiplier or
            // 14-bit entries.
            areaOptions.enableZ.value = 1;
            areaOptions.channelZ.value = area_channel;
            areaOptions.controlZ.value = control_value++;
            areaOptions.rangeZ.limitMin = 0;
            areaOptions.rangeZ.limitMax = 127;
            areaOptions.rangeZ.valueMin = 0;
            areaOptions.rangeZ.valueMax = 127;
            areaOptions.directionZ.value = "Natural";

            ElementArea area = new ElementArea(areaOptions);
            area.name = getMidiStructure()[0].name;
            // elementId 1 and the name AREA tie this element to the first entry of
            // getMidiStructure.
            area.elementId = 1;
            area.layerNbr = 1;
            area.z = 0;
            area.depth = 40;

            rect.X = AREA_AREA_X_MM[versionIndex];
            rect.Y = AREA_AREA_Y_MM[versionIndex];
            rect.Width = AREA_AREA_WIDTH_MM[versionIndex];
            rect.Height = AREA_AREA_HEIGHT_MM[versionIndex];
            area.dimensionMM = rect;

            // The touch rectangle is the visible one shrunk by the margin on every side. With a 5
            // mm origin and 80 mm sides it becomes a 7 mm origin with 76 mm sides.
            rect.X = AREA_AREA_X_MM[versionIndex] + AREA_AREA_TOUCH_MARGIN_MM[versionIndex];
            rect.Y = AREA_AREA_Y_MM[versionIndex] + AREA_AREA_TOUCH_MARGIN_MM[versionIndex];
            rect.Width = AREA_AREA_WIDTH_MM[versionIndex] - 2 * AREA_AREA_TOUCH_MARGIN_MM[versionIndex];
            rect.Height = AREA_AREA_HEIGHT_MM[versionIndex] - 2 * AREA_AREA_TOUCH_MARGIN_MM[versionIndex];
            area.touchAreaMM = rect;

            area.radiusMM = 1.5;
            area.isColorizable = false;

            addElement(area);
        }
    }
}

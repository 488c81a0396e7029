/*
 * Defines a four-strip controller module that lays out its touch elements in millimetres, exposes
 * colour, lock and orientation settings, and serializes itself into a MIDI description. The
 * constructor maps the requested version number to an index into the per-version size tables. When
 * a match is found, it builds the settings and elements through initModule. Before the base class
 * produces the byte description, getMidiDescription pairs each strip with its min and max buttons
 * by the numeric suffix of their names and writes a script into each button. Afterwards it
 * overwrites the instrument header fields at the start of the bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Collections.Generic;

namespace editor
{
    public class Strips: Module
    {
        /// <summary>
        /// Every per-version table below is indexed by versionIndex, the position of the module's
        /// version in this array: version 1 uses index 0 and version 3 uses index 1.
        /// </summary>
        private byte[] STRIPS_VERSION = { 1, 3 };
        private byte STRIPS_REVISION = 1;
        private byte[] STRIPS_STRIP_NBR = { 4, 4 };
        /// <summary>
        /// Strip width; the pitch below is this width plus a 3 mm gap, so neighbouring strips never
        /// overlap.
        /// </summary>
        private double[] STRIPS_STRIP_WIDTH_MM = { 17.6, 17.6 };
        /// <summary>
        /// Height of the touch area alone; the full strip rectangle adds one button height above
        /// and one below.
        /// </summary>
        private double[] STRIPS_STRIP_HEIGHT_MM = { 60F, 60F };
        private double[] STRIPS_STRIP_BORDER_SIZE_X_MM = { 5F, 5F };
        private double[] STRIPS_STRIP_BORDER_SIZE_Y_MM = { 5F, 5F };
        private double[] STRIPS_STRIP_PITCH_MM = { 20.6, 20.6 };
        /// <summary>
        /// Inset of the background plate from each edge of the 90 mm square.
        /// </summary>
        private double[] STRIPS_BACKGROUND_BORDER_SIZE_X_MM = { 2F, 2F };
        private double[] STRIPS_BACKGROUND_BORDER_SIZE_Y_MM = { 2F, 2F };
        private double[] STRIPS_BUTTON_HEIGHT_MM = { 10F, 10F };

        /// <summary>
        /// The base class handles the setting first; only an "Orientation" change is acted on here.
        /// </summary>
        public override void settingDidChange(Setting setting)
        {
            base.settingDidChange(setting);
            if ( ((string)setting.dictionary["Name"]) .Equals("Orientation") )
            {
                // Any value other than "Horizontal" falls back to no rotation.
                if (settings.getValueOfSetting("Orientation").Equals("Horizontal"))
                {
                    rotation = 90;
                }
                else
                {
                    rotation = 0;
                }

                // The view is refreshed before the delegate is told, so listeners see the new
                // rotation.
                updateModuleView();

                if (moduleDelegate != null)
                {
                    moduleDelegate.modulePropertiesDidChange(this);
                }
            }
        }

        /// <summary>
        /// Before serializing, each min/max button is given a script that sets its strip's value to
        /// the low or high end of the strip's CCRange. Then the base bytes are patched with this
        /// module's header fields.
        /// </summary>
        public override byte[] getMidiDescription()
        {
            foreach (Element element in elementList)
            {
                if (element.name.IndexOf("STRIP") == 0)
                {
                    // The suffix after "STRIP" is the strip number, e.g. "STRIP3" gives 3; a name
                    // whose suffix is not an integer makes Int32.Parse throw.
                    int stripId = Int32.Parse(element.name.Substring(5));

                    foreach (Element button in elementList)
                    {
                        if (button.name.IndexOf("BUTTON") == 0)
                        {

                            // Both "BUTTON_MIN_n" and "BUTTON_MAX_n" have their digit at index 11,
                            // so "BUTTON_MAX_2" gives 2 and matches "STRIP2".
                            int buttonId = Int32.Parse(button.name.Substring(11));
                            if (stripId == buttonId)
                            {
                                // Any matched button whose name does not start with "BUTTON_MIN"
                                // is treated as the max button.
                                if (button.name.IndexOf("BUTTON_MIN") == 0)
                                {
                                    ElementButton btn = (ElementButton)button;
                                    if(element.settings.getValueOfSetting("Function").Equals("Control Change"))
                                    {
                                        // For a strip with elementId 1 and CCRange 0..127, the min
                                        // button gets "x1.<VALUE_X>=0;" and the max button gets
                                        // "x1.<VALUE_X>=127;".
                                        btn.script = "x" + element.elementId + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X + "=" + (int)element.settings.getMinValueOfSetting("CCRange") + ";";
                                    }
                                    else
                                    {
                                        // With any function other than Control Change, the
                                        // button's script is cleared.
                                        btn.script = "";
                                    }
                                }
                                else
                                {
                                    ElementButton btn = (ElementButton)button;
                                    if (element.settings.getValueOfSetting("Function").Equals("Control Change"))
                                    {
                                        btn.script = "x" + element.elementId + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X + "=" + (int)element.settings.getMaxValueOfSetting("CCRange") + ";";
                                    }
                                    else
                                    {
                                        btn.script = "";
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // The scripts must be set before this call so that the base serialization includes
            // them.
            byte[] bytes = base.getMidiDescription();
            if (bytes == null)
                return null;

            // The header is read as a structure from offset 0, edited, and then copied back over
            // the same leading bytes; everything after it is left as the base produced it.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData)MidiObject.structureAt(bytes, 0, typeof(MidiObject.InstrumentData));

            instrumentData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_STRIPS;
            instrumentData.instrumentHeader.midiHeader.version = STRIPS_VERSION [versionIndex];
            instrumentData.revision = STRIPS_REVISION;

            instrumentData.instrumentHeader.color = (byte)color;
            instrumentData.options = (byte)moduleOptions;
            instrumentData.tagPosition = (byte)tagPosition;

            // The edited structure is marshalled into unmanaged memory, copied over the first
            // bytes of the array, and the buffer is freed.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(instrumentData, ptr, true);
            Marshal.Copy(ptr, bytes, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(ptr);

            return bytes;
        }

        public override int loadMidiData(byte[] midiData, int offset)
        {
            return base.loadMidiData(midiData, offset);
        }

        /// <summary>
        /// Fills the Color combobox with colour ids as values and colour names as labels: six
        /// colours with full privileges, only Blue otherwise. It expects the "Color" setting to
        /// exist already.
        /// </summary>
        public override void setFullPrivileges(bool value)
        {
            string[] partialColors = { "Blue" };
            string[] fullColors = { "Blue", "Red", "Purple", "Yellow", "Pink", "Green" };
            
            _fullPrivileges = value;

            if (_fullPrivileges)
            {
                List<string> cs = new List<string>();
                foreach (string s in fullColors)
                {
                    string c = Utils.stringFromInteger(getColorIdWithName(s));
                    cs.Add(c);
                }

                settings.setValuesOfSetting("Color", cs.ToArray(), fullColors);
            }
            else
            {
                List<string> cs = new List<string>();
                foreach (string s in partialColors)
                {
                    string c = Utils.stringFromInteger(getColorIdWithName(s));
                    cs.Add(c);
                }

                settings.setValuesOfSetting("Color", cs.ToArray(), partialColors);
            }
        }

        public override string title { get { return "Pro Strips"; } }
        public override int slotNbr { get { return 1; } }
        public override string summary { get { return "Slide your fingers across the 4 strips to control any parameter. There are delimited tactile areas to easily access min, mid and max values. It can be used horizontally or vertically"; } }
        public override int defaultColor { get { return getColorIdWithName("Blue"); } }

        public Strips()
        {
        }

        /// <summary>
        /// An unknown version leaves versionIndex at -1 and marks the module invalid. Only the base
        /// initialisation runs then, because initModule would index the size tables with -1.
        /// </summary>
        public Strips(int type, int version, int options): base(type, version, options)
        {
            revision = STRIPS_REVISION;

            versionIndex = -1;
            for (int i = 0; i < STRIPS_VERSION.Length; i++)
            {
                if (version == STRIPS_VERSION[i])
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

        /// <summary>
        /// The order is strip, min button, max button for each strip. initModule relies on this,
        /// since element id n takes its name from entry n-1.
        /// </summary>
        protected override MidiStructureComponent[] getMidiStructure()
        {
            MidiStructureComponent[] structure = {
            new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_STRIP, "STRIP1"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MIN_1"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MAX_1"),
            new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_STRIP, "STRIP2"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MIN_2"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MAX_2"),
            new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_STRIP, "STRIP3"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MIN_3"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MAX_3"),
            new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_STRIP, "STRIP4"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MIN_4"), new MidiStructureComponent((int)Element.ELEMENTS.ELEMENT_BUTTON, "BUTTON_MAX_4"),
            };

            return structure;
        }

        /// <summary>
        /// Only XML element descriptions of versions 0, 1 and 2 are accepted; others report failure
        /// without calling the base.
        /// </summary>
        protected override bool loadElementFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            if (version != 0 && version != 1 && version != 2)
                return false;
            return base.loadElementFromXmlDescription(xmlDescription, version);
        }

        /// <summary>
        /// Builds the settings and then the elements. Element ids run from 1 in the same order as
        /// getMidiStructure, so strip i gets id 3i+1 and its buttons get 3i+2 and 3i+3.
        /// </summary>
        protected override void initModule()
        {
            int DEFAULT_MIDI_CHANNEL = 8;
            int nextCc = 1;

            string[] orientationDescription = { "Vertical", "Horizontal" };

            // The placeholder "Unknown"/"0" entry is replaced by setFullPrivileges on the next
            // line, which needs this setting to be added first.
            Setting colorSetting = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            settings.addSetting(colorSetting);
            setFullPrivileges(fullPrivileges);

            Setting lockedSetting = new SettingCellCheckbox("ReadOnly", "Locked", (int)ModuleOptionEnum.READ_ONLY);
            settings.addSetting(lockedSetting);

            // The initial orientation comes from the OPTION_ROTATE_90 option bit, so a loaded
            // module keeps its saved orientation.
            string orientationForCombo = ((moduleOptions & (int)MidiObject.INSTRUMENT_OPTIONS.OPTION_ROTATE_90) != 0) ? "Horizontal" : "Vertical";
            Setting orientationSetting = new SettingCellCombobox("Orientation", "Orientation", orientationDescription, orientationDescription, orientationForCombo);
            settings.addSetting(orientationSetting);

            Rect r;

            int eltId = 1;

            //Background
            Element background = new Element();
            // With a 2 mm border, the background is at (2, 2) and is 86 by 86 mm.
            r = new Rect();
            r.X = STRIPS_BACKGROUND_BORDER_SIZE_X_MM[versionIndex];
            r.Y = STRIPS_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex];
            r.Width = 90 - 2 * STRIPS_BACKGROUND_BORDER_SIZE_X_MM[versionIndex];
            r.Height = 90 - 2 * STRIPS_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex];
            background.dimensionMM = r;
            background.radiusMM = 3;
            background.isColorizable = true;
            addBackgroundElement(background);
            
            for (int i = 0; i < STRIPS_STRIP_NBR[versionIndex]; i++)
            {
                StripOptions stripOption = new StripOptions();
                stripOption.function.value = "Control Change";
                // Each strip gets the next CC number, so strips 1 to 4 use CC 1 to 4 by default.
                stripOption.cc.value = nextCc++;
                stripOption.ccChannel.value = DEFAULT_MIDI_CHANNEL;
                stripOption.ccRange.limitMin = 0;
                stripOption.ccRange.limitMax = 127;
                stripOption.ccRange.valueMin = 0;
                stripOption.ccRange.valueMax = 127;
                stripOption.ccMode.value = "Absolute";
                stripOption.ccDemultiplier.value = 2;
                stripOption.ccDirection.value = "Natural";
                stripOption.cc14BitsEnable.value = 0;
                // The fine CC is set one above the coarse CC, e.g. CC 2 gives fine CC 3.
                stripOption.ccFine.value = stripOption.cc.value + 1;
                stripOption.pitchbendRange.limitMax = 8192;
                stripOption.pitchbendRange.valueMax = 8192;
                stripOption.pitchbendChannel.value = DEFAULT_MIDI_CHANNEL;
                stripOption.pitchbendDirection.value = "Up";

                ElementStrip strip = new ElementStrip(stripOption);
                strip.name = getMidiStructure()[eltId - 1].name;
                strip.elementId = eltId++;
                strip.layerNbr = 1;
                strip.z = 0;
                strip.depth = 40;
                r = new Rect();
                // Strips step right by the pitch: with version index 0, strip 0 starts at x = 5
                // and strip 3 at 5 + 3 × 20.6 = 66.8, ending at 84.4, inside the background's
                // right edge at 88.
                r.X = STRIPS_STRIP_BORDER_SIZE_X_MM[versionIndex] + i * STRIPS_STRIP_PITCH_MM[versionIndex];
                r.Y = STRIPS_STRIP_BORDER_SIZE_Y_MM[versionIndex];
                r.Width = STRIPS_STRIP_WIDTH_MM[versionIndex];
                // The element spans both buttons and the touch area: 60 + 2 × 10 = 80 mm tall,
                // from y = 5 to 85.
                r.Height = STRIPS_STRIP_HEIGHT_MM[versionIndex] + 2 * STRIPS_BUTTON_HEIGHT_MM[versionIndex];
                strip.dimensionMM = r;
                r.X = STRIPS_STRIP_BORDER_SIZE_X_MM[versionIndex] + i * STRIPS_STRIP_PITCH_MM[versionIndex];
                // The touch area sits between the buttons: y = 15 for 60 mm, ending at 75.
                r.Y = STRIPS_STRIP_BORDER_SIZE_Y_MM[versionIndex] + STRIPS_BUTTON_HEIGHT_MM[versionIndex];
                r.Width = STRIPS_STRIP_WIDTH_MM[versionIndex];
                r.Height = STRIPS_STRIP_HEIGHT_MM[versionIndex];
                strip.touchAreaMM = r;
                strip.radiusMM = 1.5F;
                strip.isColorizable = false;
                
                addElement(strip);

                // j = 0 creates the min button and j = 1 the max button, matching the name order
                // in getMidiStructure.
                for (int j = 0; j < 2; j++)
                {
                    ElementButton button = new ElementButton(null);
                    button.name = getMidiStructure()[eltId - 1].name;
                    button.elementId = eltId++;
                    button.layerNbr = 1;
                    button.z = 0;
                    button.depth = 40;
                    r = new Rect();
                    r.X = STRIPS_STRIP_BORDER_SIZE_X_MM[versionIndex] + i * STRIPS_STRIP_PITCH_MM[versionIndex];
                    // The min button is at y = 5 (top of the strip). The max button is at 5 + 1 ×
                    // (10 + 60) = 75, directly below the touch area.
                    r.Y = STRIPS_STRIP_BORDER_SIZE_Y_MM[versionIndex] + j * (STRIPS_BUTTON_HEIGHT_MM[versionIndex] + STRIPS_STRIP_HEIGHT_MM[versionIndex]);
                    r.Width = STRIPS_STRIP_WIDTH_MM[versionIndex];
                    r.Height = STRIPS_BUTTON_HEIGHT_MM[versionIndex];
                    button.dimensionMM = r;
                    button.touchAreaMM = r;
                    button.isColorizable = false;
                    // The buttons are created disabled and are flagged noBackup.
                    button.disabled = true;
                    button.noBackup = true;
                    
                    addElement(button);
                }
            }
        }
    }
}

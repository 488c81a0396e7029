/*
 * Turns a six-string fretboard module into its editable layout, its settings and the binary MIDI
 * description sent to and read back from the device. The constructor matches the requested version
 * to a column of the per-version size tables and builds frets, strings, a hidden ALL_STRINGS
 * handle, octave buttons, function pads and an INIT_SCRIPT element. Settings edits flow through
 * settingDidChange, which copies values from the handle down to the strings, and through
 * updateModuleView, which enables or disables controls. getMidiDescription writes settings into
 * element scripts and header bits. loadMidiData reverses that, parsing the script text and
 * inferring the tuning from the string notes.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
 
namespace editor
{
    /// <summary>
    /// A Module subclass whose elements are found by name prefix (STRING, OCTAVE, BUTTON,
    /// INIT_SCRIPT, ALL_STRINGS) rather than by stored references, so each handler below first
    /// searches elementList for what it needs.
    /// </summary>
    public class Fretboard : Module
    {
        /// <summary>
        /// Semitone steps between neighbouring strings, lowest first; starting from 40 they give
        /// string notes 40, 45, 50, 55, 59 and 64.
        /// </summary>
        private static byte[] standardTuning  = {5, 5, 5, 4, 5};

        /// <summary>
        /// One tuning entry: a list of steps between adjacent strings, and its length, used as a
        /// modulus so a table shorter than the string count wraps around.
        /// </summary>
        private struct TUNING
        {
            public int size;
            public byte[] table;
        }

        /// <summary>
        /// Tunings indexed by the integer value of the Tunning combobox; its only value is "0",
        /// which selects this single entry. loadMidiData walks this table in order to recognise a
        /// tuning, and yields -1 when none fits.
        /// </summary>
        private static TUNING[] tuningTable = {
            new TUNING()
            {
                size = standardTuning.Length,
                table = standardTuning
            }
        };

        /// <summary>
        /// Accepted module versions. The position of the matching version, not the version itself,
        /// is stored in versionIndex and used to index every two-entry FRETBOARD_* array below, so
        /// version 1 reads column 0 and version 3 reads column 1.
        /// </summary>
        private byte[] FRETBOARD_VERSION = {1, 3};
        private byte FRETBOARD_REVISION = 1;
        /// <summary>
        /// Per-version geometry and counts; adding a version means adding one more entry to each of
        /// these arrays and to FRETBOARD_VERSION in the same position.
        /// </summary>
        private byte[] FRETBOARD_STRING_NBR = {6, 6}; // [s]
        private double[] FRETBOARD_STRING_WIDTH_MM = {157f, 157f}; // [mm]
        private double[] FRETBOARD_STRING_HEIGHT_MM = {3f, 3f}; // [mm]
        private double[] FRETBOARD_STRING_PITCH_MM = {12f, 12f}; // [mm]
        private double[] FRETBOARD_STRING_BORDER_SIZE_X_MM = {3f, 3f}; // [mm]
        private double[] FRETBOARD_STRING_BORDER_SIZE_Y_MM = {13.5f, 13.5f}; // [mm]
        private double[] FRETBOARD_STRING_TOUCH_MARGIN_Y_MM = {3f, 3f}; // [mm]
        private byte[] FRETBOARD_FRET_NBR = {8, 8}; // [f]
        private double[] FRETBOARD_FRET_WIDTH_MM = {2f, 2f}; // [mm]
        private double[] FRETBOARD_FRET_HEIGHT_MM = {69f, 69f}; // [mm]
        private double[] FRETBOARD_FRET_PITCH_MM = {19.5f, 19.5f}; // [mm]
        private double[] FRETBOARD_FRET_BORDER_SIZE_X_MM = {3, 3}; // [mm]
        private double[] FRETBOARD_FRET_BORDER_SIZE_Y_MM = {10.5f, 10.5f}; // [mm]
        private double[] FRETBOARD_BUTTON_WIDTH_MM = {14f, 14f}; // [mm]
        private double[] FRETBOARD_BUTTON_HEIGHT_MM = {14f, 14f}; // [mm]
        private byte[] FRETBOARD_OCTAVE_BUTTON_NBR = {2, 2}; // [o]
        private double[] FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_X_MM = {163.5f, 163.5f}; // [mm]
        private double[] FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_Y_MM = {48f, 48f}; // [mm]
        private double[] FRETBOARD_OCTAVE_BUTTON_PITCH_MM = {20f, 20f}; // [mm]
        private byte[] FRETBOARD_FUNCTION_BUTTON_NBR = {2, 2}; // [f]
        private double[] FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_X_MM = {163.5f, 163.5f}; // [mm]
        private double[] FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = {8f, 8f}; // [mm]
        private double[] FRETBOARD_FUNCTION_BUTTON_PITCH_MM = {20f, 20f}; // [mm]

        public Fretboard()
        {
        }

        /// <summary>
        /// Looks the version up in FRETBOARD_VERSION; on a match it builds the full fretboard,
        /// otherwise it marks the module invalid and only runs the base initialisation, so no
        /// per-version array is ever read with index -1.
        /// </summary>
        public Fretboard(int type, int version, int options) : base(type, version, options)
        {
            revision = FRETBOARD_REVISION;
            versionIndex = -1;

            // Linear search, stopping at the first match; for version 3 the loop leaves
            // versionIndex at 1.
            for (int i = 0; i < FRETBOARD_VERSION.Length; i++)
            {
                if (version == FRETBOARD_VERSION[i])
                {
                    versionIndex = i;
                    break;
                }
            }

            // initModule here is the override further down, which indexes the per-version arrays
            // with versionIndex and so needs a valid index.
            if (versionIndex != -1)
            {
                initModule();
                return;
            }

            // updateModuleView returns immediately when this flag is set, so an unknown version
            // gets the base layout with no Fretboard-specific view logic.
            invalid = true;
            base.initModule();
        }

        public override string title
        {
            get
            {
                return "Pro Fretboard";
            }
        }

        public override int slotNbr
        {
            get
            {
                return 2;
            }
        }

        public override string summary
        {
            get
            {
                return "With Fretboard, you can play guitar or any strings instrument like never. The module has 6 strings and 9 frets plus octave +/- buttons and 2 configurables buttons. The strings can be tuned all together or individually. Vibrato and bending are switchable depending on the musician's intention.";
            }
        }

        /// <summary>
        /// Yellow is also the only entry in the color list offered when full privileges are off, so
        /// the default stays selectable in both modes.
        /// </summary>
        public override int defaultColor
        {
            get
            {
                return getColorIdWithName("Yellow");
            }
        }

        // The Fretboard is internally managed as a Grid
        //  +--------+----+----+----+----+----+----+----+----+
        //  | STR_1  |    |    |    |    |    |    |    |    |
        //  +--------+----+----+----+----+----+----+----+----+
        //  | STR_2  |    |    |    |    |    |    |    |    |
        //  +--------+----+----+----+----+----+----+----+----+
        //  | STR_3  |    |    |    |    |    |    |    |    |
        //  +--------+----+----+----+----+----+----+----+----+
        //  | STR_4  |    |    |    |    |    |    |    |    |
        //  +--------+----+----+----+----+----+----+----+----+
        //  | STR_5  |    |    |    |    |    |    |    |    |
        //  +--------+----+----+----+----+----+----+----+----+
        //  | STR_6  |    |    |    |    |    |    |    |    |
        //  +--------+----+----+----+----+----+----+----+----+
        //
        //  +--------+----+
        //  |  OCT-  |    |
        //  +--------+----+
        //  |  OCT+  |    |
        //  +--------+----+
        // 
        //  +--------+----+
        //  | BUT_1  |    |
        //  +--------+----+
        //  | BUT_2  |    |
        //  +--------+----+
        protected override MidiStructureComponent[] getMidiStructure()
        {
            // Eleven named entries whose order defines element identity: initModule assigns names
            // by taking entry structureIndex - 1 and element ids 1 through 11 in the same order,
            // so reordering here renames and renumbers elements.
            return new MidiStructureComponent[]
            {
                new MidiStructureComponent(6, "STRING1"),
                new MidiStructureComponent(6, "STRING2"),
                new MidiStructureComponent(6, "STRING3"),
                new MidiStructureComponent(6, "STRING4"),
                new MidiStructureComponent(6, "STRING5"),
                new MidiStructureComponent(6, "STRING6"),
                new MidiStructureComponent(4, "OCTAVE-"),
                new MidiStructureComponent(4, "OCTAVE+"),
                new MidiStructureComponent(2, "BUTTON1"),
                new MidiStructureComponent(2, "BUTTON2"),
                new MidiStructureComponent(9, "INIT_SCRIPT")
        };
        }

        // Update the string notes to their new tunning
        private void updateNotesWithTuning(int tuning, int startNote)
        {
            // Check if the values are valid
            if (tuning == -1 || startNote == -1)
            {
                // Tuning -1 or note -1 is what loadMidiData stores on the handle when strings
                // share no known tuning or base note; this branch keeps those sentinels from
                // indexing tuningTable or being added to string notes.
                MessageBox.Show("Please adjust both First note and Tunning parameters", "Warning", MessageBoxButton.OK);
                return;
            }

            // A copy of the struct, but its table array is shared with tuningTable, so it must not
            // be modified here.
            TUNING tunningValues = tuningTable[tuning];

            foreach (Element elt in elementList)
            {
                if (elt.name.IndexOf("STRING") == 0)
                {
                    // Each string gets the base note plus the sum of the first (n - 1) steps; for
                    // STRING5 with start 40 the loop adds 5 + 5 + 5 + 4 and sets 59. STRING1 gets
                    // the start note unchanged because the loop runs zero times.
                    int note = startNote;

                    // Substring(6) drops the six-character prefix STRING, so STRING3 yields i = 2;
                    // the modulo lets a tuning with fewer steps than strings repeat its pattern.
                    for (int i = Int32.Parse(elt.name.Substring(6)) - 1, j = 0; j < i; j++)
                    {
                        note += tunningValues.table[j % tunningValues.size];
                    }

                    elt.settings.setIntValueOfSetting("Note", note);
                }
            }
        }

        protected override bool loadElementFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            // Version 2 descriptions are passed to the base loader unchanged.
            if (version == 2)
            {
                return base.loadElementFromXmlDescription(xmlDescription, version);
            }
            else if (version == 0 || version == 1)
            {
                // Versions 0 and 1 called the configurable buttons FUNCTION; renaming them lets
                // them match the BUTTON1 and BUTTON2 elements. Replace changes every occurrence in
                // the name, not only the prefix.
                if (xmlDescription.name.IndexOf("FUNCTION") == 0)
                {
                    xmlDescription.name = xmlDescription.name.Replace("FUNCTION", "BUTTON");
                }

                return base.loadElementFromXmlDescription(xmlDescription, version);
            }

            // Any other description version is rejected without calling the base loader.
            return false;
        }

        public override void updateModuleView()
        {
            if (invalid)
            {
                return;
            }

            // Base view update
            base.updateModuleView();

            // MPE Channels
            Setting setting = settings.getSettingWithName("MpeChannels");
                    
            // MPE Channels is only meaningful while MPE is on, so it is greyed out when MPE is 0;
            // update() is called after either branch so the displayed control reflects the flag.
            if (settings.getIntValueOfSetting("MPE") == 0)
            {
                setting.disabled = true;
            }
            else
            {
                setting.disabled = false;
            }

            setting.update();

            // Custom mapping
            int expert = settings.getIntValueOfSetting("Expert");

            // Expert (Custom mapping) chooses who owns string settings: off hides per-string
            // editing and enables the ALL_STRINGS handle, on does the reverse. The STRING test is
            // a prefix test, so ALL_STRINGS never falls into the first branch; other elements such
            // as buttons are left untouched.
            foreach (Element elt in elementList)
            {
                if (expert == 0)
                {
                    if (elt.name.IndexOf("STRING") == 0)
                    {
                        elt.disabled = true;
                    }
                    else if (elt.name.IndexOf("ALL_STRINGS") == 0)
                    {
                        elt.disabled = false;
                    }
                }
                else
                {
                    if (elt.name.IndexOf("STRING") == 0)
                    {
                        elt.disabled = false;
                    }
                    else if (elt.name.IndexOf("ALL_STRINGS") == 0)
                    {
                        elt.disabled = true;
                    }
                }
            }

            // Find ALL_STRINGS element
            Element allElt = null;

            // The handle only guards the steps below: if it is missing, vibrato and channel states
            // are left as they were.
            foreach (Element elt in elementList)
            {
                if (elt.name.Equals("ALL_STRINGS"))
                {
                    allElt = elt;
                    break;
                }
            }

            if (allElt == null)
            {
                return;
            }

            // Vibrato cannot be used on fretless fretboard
            Setting vibratoSetting = settings.getSettingWithName("Vibrato");
            Setting vibratoValueSetting = settings.getSettingWithName("VibratoValue");

            // A Fretless setting of 1 forces Vibrato off and locks both vibrato controls.
            // getMidiDescription reads Vibrato's disabled flag to choose its limit formula, so
            // this view update must run before encoding to keep the two in step.
            if (settings.getIntValueOfSetting("Fretless") == 1)
            {
                vibratoSetting.disabled = true;
                vibratoSetting.intValue = 0;
                vibratoValueSetting.disabled = true;
            }
            else
            {
                vibratoSetting.disabled = false;
                vibratoValueSetting.disabled = false;
            }

            vibratoSetting.update();
            vibratoValueSetting.update();

            // Disable channels if MPE is enabled
            foreach (Element elt in elementList)
            {
                // Looked up on every element; most element kinds carry only some of these six, so
                // each one is null-checked before use.
                Setting channelSetting = elt.settings.getSettingWithName("Channel");
                Setting noteChannelSetting = elt.settings.getSettingWithName("NoteChannel");
                Setting ccChannelSetting = elt.settings.getSettingWithName("CCChannel");
                Setting pcChannelSetting = elt.settings.getSettingWithName("PCChannel");
                Setting pitchbendChannelSetting = elt.settings.getSettingWithName("PitchbendChannel");
                Setting scriptChannelSetting = elt.settings.getSettingWithName("ScriptChannel");

                // With MPE on, channels are assigned per note rather than per element, so every
                // per-element channel choice is disabled; turning MPE off re-enables all of them.
                if (settings.getIntValueOfSetting("MPE") == 1)
                {
                    if (channelSetting != null) {
                        channelSetting.disabled = true;
                    }
                    if (noteChannelSetting != null) {
                        noteChannelSetting.disabled = true;
                    }
                    if (ccChannelSetting != null) {
                        ccChannelSetting.disabled = true;
                    }
                    if (pcChannelSetting != null) {
                        pcChannelSetting.disabled = true;
                    }
                    if (pitchbendChannelSetting != null) {
                        pitchbendChannelSetting.disabled = true;
                    }
                    if (scriptChannelSetting != null) {
                        scriptChannelSetting.disabled = true;
                    }
                }
                else
                {
                    if (channelSetting != null) {
                        channelSetting.disabled = false;
                    }
                    if (noteChannelSetting != null) {
                        noteChannelSetting.disabled = false;
                    }
                    if (ccChannelSetting != null) {
                        ccChannelSetting.disabled = false;
                    }
                    if (pcChannelSetting != null) {
                        pcChannelSetting.disabled = false;
                    }
                    if (pitchbendChannelSetting != null) {
                        pitchbendChannelSetting.disabled = false;
                    }
                    if (scriptChannelSetting != null) {
                        scriptChannelSetting.disabled = false;
                    }                
                }

                // update() runs whether the flag was set or cleared so the displayed state always
                // matches the disabled value.
                if (channelSetting != null) {
                    channelSetting.update();
                }
                if (noteChannelSetting != null) {
                    noteChannelSetting.update();
                }
                if (ccChannelSetting != null) {
                    ccChannelSetting.update();
                }
                if (pcChannelSetting != null) {
                    pcChannelSetting.update();
                }
                if (pitchbendChannelSetting != null) {
                    pitchbendChannelSetting.update();
                }
                if (scriptChannelSetting != null) {
                    scriptChannelSetting.update();
                }
            }
        }

        public override void settingDidChange(Setting setting)
        {
            // The base handler runs first, before any Fretboard-specific propagation.
            base.settingDidChange(setting);

            string name = (string) setting.dictionary["Name"];
            
            // Custom mapping changes which elements are editable, so the view is rebuilt and the
            // delegate, when one is set, is told the module's properties changed; the method
            // returns without any string propagation.
            if (name.Equals("Expert"))
            {
                updateModuleView();

                if (moduleDelegate != null)
                {
                    moduleDelegate.modulePropertiesDidChange(this);
                }
                
                return;
            }
            else if (setting.dictionary["Name"].Equals("MPE"))
            {
                // MPE only changes enabled states, which updateModuleView recalculates.
                updateModuleView();
                return;
            }

            // Find ALL_STRINGS element
            Element allElt = null;

            // Everything below depends on the hidden handle; without it, edits are not propagated.
            foreach (Element elt in elementList)
            {
                if (elt.name.Equals("ALL_STRINGS"))
                {
                    allElt = elt;
                    break;
                }
            }

            if (allElt == null)
            {
                return;
            }

            // Edits on the handle fan out to every string; edits on a single string mark the
            // handle as no longer representative.
            if (setting.settings.owner == allElt)
            {
                // The raw string value is copied so any setting kind can be forwarded by name
                // through setValueOfSetting.
                string value = (string) setting.dictionary["Value"];
                int note = allElt.settings.getIntValueOfSetting("Note");
                int tunning = allElt.settings.getIntValueOfSetting("Tunning");

                // Note and tuning are not copied verbatim: each string's note is recomputed from
                // the handle's first note plus tuning steps, so strings get 40, 45, 50 and so on
                // rather than six copies of 40.
                if (name.Equals("Tunning") || name.Equals("Note"))
                {
                    updateNotesWithTuning(tunning, note);
                }
                else
                {
                    // Update all the string accoring to the value
                    foreach (Element elt in elementList)
                    {
                        // Only elements whose name starts with STRING receive the value;
                        // ALL_STRINGS itself fails this prefix test.
                        if ((elt != setting.settings.owner) && (elt.name.IndexOf("STRING") == 0))
                        {
                            elt.settings.setValueOfSetting(name, value);
                        }
                    }
                }
            }
            else if (setting.settings.owner.GetType().IsSubclassOf(typeof(Element)) && (((Element) setting.settings.owner).name.IndexOf("STRING") == 0))
            {
                // If the note or the tunning has been modified on a string, update the ALL_STRINGS handle
                if (name.Equals("Note") || name.Equals("Tunning"))
                {
                    // Changing one string's note breaks the shared tuning pattern, so both Note
                    // and Tunning on the handle are blanked together.
                    allElt.settings.setValueOfSetting("Note", "");
                    allElt.settings.setValueOfSetting("Tunning", "");
                }
                else
                {
                    // Any other per-string edit blanks the same-named setting on the handle,
                    // because the six strings may now hold different values.
                    allElt.settings.setValueOfSetting(name, "");
                }
            }
        }

        // Build module's MIDI description
        public override byte[] getMidiDescription()
        {
            // Find ALL_STRINGS element
            Element allElt = null;

            // Returns null with no description when the hidden handle is missing, the same result
            // callers get when the base encoder fails.
            foreach (Element elt in elementList)
            {
                if (elt.name.Equals("ALL_STRINGS"))
                {
                    allElt = elt; 
                    break;
                }
            }

            if (allElt == null)
            {
                return null;
            }


            // Settings are written into elements before base.getMidiDescription serialises them,
            // so this loop must stay ahead of that call or the output would carry stale scripts
            // and limits.
            foreach (Element elt in elementList)
            {
                // The octave buttons get a fixed script addressing the string element type:
                // parameter 4 with minus 12 or plus 12, matching the OCTAVE- and OCTAVE+ names.
                // Any script stored earlier is overwritten.
                if (elt.name.IndexOf("OCTAVE-") == 0)
                {
                    ((ElementButton) elt).script = "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + 4 + "-12;";
                }
                else if (elt.name.IndexOf("OCTAVE+") == 0)
                {
                    ((ElementButton) elt).script = "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + 4 + "+12;";
                }
                else if (elt.name.IndexOf("BUTTON") == 0)
                {
                    // The module-wide pressure range picks the maximum of each pad's Dynamic
                    // setting; strings use their own pair of constants below, and loadMidiData
                    // reverses the string choice by comparing against DYNAMIC_STRING_LOW.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        elt.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_LOW);
                    }
                    else
                    {
                        elt.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_HIGH);
                    }

                    // Buttons inherit the module-level aftertouch type so their scripted
                    // aftertouch agrees with the strings.
                    elt.settings.setValueOfSetting("AftertouchType", settings.getValueOfSetting("AftertouchType"));
                }
                else if (elt.name.IndexOf("STRING") == 0)
                {
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        elt.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_STRING_LOW);
                    }
                    else
                    {
                        elt.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_STRING_HIGH);
                    }
                }
                else if (elt.name.IndexOf("INIT_SCRIPT") == 0)
                {
                    ElementScript eltScript = (ElementScript) elt;
                    string script = "";
                    int limitX, limitY;

                    // With vibrato available the X limit is the slider's maximum; otherwise it
                    // spans all frets in pitch-bend units. Default PitchRange 12 gives 8192 / 12 =
                    // 682 by integer division, then 682 * 8 = 5456.
                    if (!settings.getSettingWithName("Vibrato").disabled)
                    {
                        limitX = (int) settings.getMaxValueOfSetting("VibratoValue");
                    }
                    else
                    {
                        limitX = 8192 / settings.getIntValueOfSetting("PitchRange") * FRETBOARD_FRET_NBR[versionIndex];
                    }

                    // The script is a sequence of entries of the form c, element type, dot,
                    // parameter number, optional =value, and a semicolon; loadMidiData parses
                    // exactly this shape, so both sides must change together.
                    script += "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X + "=" + limitX + ";";
                    
                    // The Y limit always comes from the bending slider maximum, whether or not
                    // bending is on.
                    limitY = (int) settings.getMaxValueOfSetting("BendingValue");
                    script += "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_Y + "=" + limitY + ";";

                    // Vibrato and Bending flags are written as parameter =1 entries; their absence
                    // in the script is what loadMidiData reads back as off.
                    if (settings.getIntValueOfSetting("Vibrato") == 1)
                    {
                        script += "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X + "=1;";
                    }
                    
                    if (settings.getIntValueOfSetting("Bending") == 1)
                    {
                        script += "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y + "=1;";
                    }

                    // The aftertouch type is only encoded when Aftertouch is on; anything other
                    // than Polyphonic, including Channel, is written as channel aftertouch.
                    if (settings.getIntValueOfSetting("Aftertouch") == 1)
                    {
                        if (settings.getValueOfSetting("AftertouchType").Equals("Polyphonic"))
                        {
                            script += "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH + "=1;";
                        }
                        else
                        {
                            script += "c" + (int) Element.ELEMENTS.ELEMENT_STRING + "." + (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH + "=1;";
                        }
                    }

                    eltScript.script = script;
                }
            }

            // Serialises the elements prepared above; the instrument header at the start of the
            // buffer is then patched with Fretboard values.
            byte[] midiData = base.getMidiDescription();

            if (midiData == null)
            {
                return null;
            }

            // The header is read out of the buffer as a struct, edited, and copied back to offset
            // 0 below, overwriting the base encoder's header bytes.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData) MidiObject.structureAt(midiData, 0, typeof(MidiObject.InstrumentData));
            
            instrumentData.instrumentHeader.midiHeader.type = (byte) MODULES.MODULE_FRETBOARD;
            // Writes the real version number from FRETBOARD_VERSION, not versionIndex; for index 1
            // this is 3.
            instrumentData.instrumentHeader.midiHeader.version = FRETBOARD_VERSION[versionIndex];
            instrumentData.revision = FRETBOARD_REVISION;
            instrumentData.instrumentHeader.color = (byte) color;
            instrumentData.options = (byte) moduleOptions;
            instrumentData.tagPosition = (byte) tagPosition;

            // MPE sets one option bit, and the channel split adds a begin or end bit; 1-16 sets
            // neither, which loadMidiData decodes as 1-16 by default.
            if (settings.getIntValueOfSetting("MPE") == 1)
            {
                instrumentData.options |= (byte) MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE;

                if (settings.getValueOfSetting("MpeChannels").Equals("1-8"))
                {
                    instrumentData.options |= (byte) MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN;
                }
                else if (settings.getValueOfSetting("MpeChannels").Equals("9-16"))
                {
                    instrumentData.options |= (byte) MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END;
                }
            }

            // The struct is marshalled to unmanaged memory and copied byte by byte into midiData,
            // then the buffer is freed; Marshal.SizeOf gives the copy length so only the header
            // region is replaced.
            IntPtr ptrInstrumentData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            
            Marshal.StructureToPtr(instrumentData, ptrInstrumentData, true);
            Marshal.Copy(ptrInstrumentData, midiData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(ptrInstrumentData);

            return midiData;
        }

        public override int loadMidiData(byte[] midiData, int offset)
        {
            // A zero size from the base loader means nothing was loaded, and this method returns 0
            // without touching settings.
            int size = base.loadMidiData(midiData, offset);

            if (size == 0)
            {
                return 0;
            }

            // The header is read at the same offset the base loader started from, not at 0.
            MidiObject.InstrumentData instrumentData = (MidiObject.InstrumentData) MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));
            
            // Parameters
            if ((instrumentData.options & (byte) MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE) != 0)
            {
                // Reverses the encoding in getMidiDescription; when both range bits are set the
                // begin bit wins and 1-8 is chosen.
                settings.setIntValueOfSetting("MPE", 1);

                if ((instrumentData.options & (byte) MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN) != 0)
                {
                    settings.setValueOfSetting("MpeChannels", "1-8");
                }
                else if ((instrumentData.options & (byte) MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END) != 0)
                {
                    settings.setValueOfSetting("MpeChannels", "9-16");
                }
                else
                {
                    settings.setValueOfSetting("MpeChannels", "1-16");
                }
            }
            else
            {
                settings.setIntValueOfSetting("MPE", 0);
            }

            // Find ALL_STRINGS element
            Element allElt = null;

            // Without the handle the method reports 0 even though the base data already loaded.
            foreach (Element elt in elementList)
            {
                if (elt.name.Equals("ALL_STRINGS"))
                {
                    allElt = elt;
                    break;
                }
            }

            if (allElt == null)
            {
                return 0;
            }

            // Local parameters
            ElementString[] eltStringArr = new ElementString[FRETBOARD_STRING_NBR[versionIndex]];
            // Aggregates for the handle: the first string sets reference values and any later
            // mismatch replaces a value with -1, meaning the strings disagree. minVelocity and
            // maxVelocity are not read afterwards.
            bool firstString = true;
            int channel = -1;
            int minVelocity = -1;
            int maxVelocity = -1;
            // These defaults are only seen if no STRING element exists; the first string
            // overwrites them.
            int minValueX = -10000;
            int maxValueX = 10000;

            // Parse Fretboard element
            foreach (Element elt in elementList)
            {
                if (elt.name.IndexOf("STRING") == 0)
                {
                    // STRING1 to STRING6 fill slots 0 to 5 so the tuning search below can compare
                    // neighbours in string order, whatever the order of elementList.
                    int stringId = Int32.Parse(elt.name.Substring(6));

                    eltStringArr[stringId - 1] = (ElementString) elt;

                    // Only the first string decides the module-level pressure range, by checking
                    // whether its Dynamic maximum equals DYNAMIC_STRING_LOW.
                    if (firstString)
                    {
                        firstString = false;
                        channel = elt.settings.getIntValueOfSetting("NoteChannel");
                        minValueX = (int) elt.settings.getMinValueOfSetting("NoteVelocity");
                        maxValueX = (int) elt.settings.getMaxValueOfSetting("NoteVelocity");
                        if (elt.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_STRING_LOW)
                        {
                            settings.setValueOfSetting("Dynamic", "Low");
                        }
                        else
                        {
                            settings.setValueOfSetting("Dynamic", "High");
                        }
                    }
                    else
                    {
                        // Example: channels 2, 2, 3 give -1 once the third string is seen, and
                        // later strings cannot restore it unless they also hold -1.
                        if (elt.settings.getIntValueOfSetting("NoteChannel") != channel)
                        {
                            channel = -1;
                        }

                        if ((int) elt.settings.getMinValueOfSetting("NoteVelocity") != minValueX)
                        {
                            minValueX = -1;
                        }

                        if ((int) elt.settings.getMaxValueOfSetting("NoteVelocity") != maxValueX)
                        {
                            maxValueX = -1;
                        }
                    }
                }
                else if (elt.name.IndexOf("INIT_SCRIPT") == 0)
                {
                    ElementScript eltScript = (ElementScript) elt;

                    // Flags are cleared first so only parameters present in the script turn them
                    // on; a script lacking an entry loads as off, matching how getMidiDescription
                    // omits disabled flags.
                    settings.setIntValueOfSetting("Vibrato", 0);
                    settings.setIntValueOfSetting("Bending", 0);
                    settings.setIntValueOfSetting("Aftertouch", 0);

                    String script = eltScript.script;
                    // The text is scanned as UTF-8 bytes while the bound is script.Length, which
                    // lines up for the ASCII digits and punctuation the encoder writes.
                    byte[] scriptBytes = System.Text.Encoding.UTF8.GetBytes(script);
                    int position = 0;

                    // Each pass handles one entry: skip to the dot, read the decimal parameter
                    // number, act on it, then skip to the semicolon. For an entry like
                    // c<type>.<LIMIT_X>=5456; it sets VibratoValue's maximum to 5456.
                    while (position < script.Length)
                    {
                        int command = 0;

                        // first . character
                        for (; position < script.Length; position++)
                        {
                            // The element-type number before the dot is not checked; every entry
                            // is treated as targeting the strings.
                            if (scriptBytes[position] == '.')
                            {
                                break;
                            }
                        }

                        // skip dot character
                        position++;

                        // command
                        for (; position < script.Length; position++)
                        {
                            // Digits accumulate in base 10 until the first non-digit, which for
                            // limit entries is the equals sign.
                            if ((scriptBytes[position] < '0') || (scriptBytes[position] > '9'))
                            {
                                break;
                            }

                            command *= 10;
                            command += scriptBytes[position] - '0';
                        }

                        // The number is cast to the parameter enum; numbers with no case here fall
                        // to default and are ignored.
                        switch ((MidiObject.SCRIPT_PARAMETERS) command)
                        {
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X:
                                int limitX = 0;

                                // skip equal character
                                position++;

                                // Same digit loop as the command number; a missing value leaves
                                // the limit at 0.
                                for (; position < script.Length; position++)
                                {
                                    if ((scriptBytes[position] < '0') || (scriptBytes[position] > '9'))
                                    {
                                        break;
                                    }

                                    limitX *= 10;
                                    limitX += scriptBytes[position] - '0';
                                }

                                // The decoded limit becomes the slider's maximum, mirroring
                                // getMidiDescription, which reads getMaxValueOfSetting when
                                // encoding.
                                settings.setMaxValueOfSetting("VibratoValue", limitX);
                                break;

                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_Y:
                                int limitY = 0;

                                // skip equal character
                                position++;

                                for (; position < script.Length; position++)
                                {
                                    if ((scriptBytes[position] < '0') || (scriptBytes[position] > '9'))
                                    {
                                        break;
                                    }

                                    limitY *= 10;
                                    limitY += scriptBytes[position] - '0';
                                }

                                settings.setMaxValueOfSetting("BendingValue", limitY);
                                break;

                            // A value-X entry alone means vibrato on; any =1 after it is skipped
                            // by the semicolon scan.
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X:
                                settings.setIntValueOfSetting("Vibrato", 1);
                                break;

                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y:
                                settings.setIntValueOfSetting("Bending", 1);
                                break;

                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH:
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Polyphonic");
                                break;

                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH:
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Channel");
                                break;

                            // VALUE_Z is recognised but has no matching setting here.
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z:
                                break;

                            default:
                                break;
                        }

                        // Moves to the terminating semicolon; the next pass starts there and the
                        // dot search moves past it.
                        for (; (position < script.Length) && (scriptBytes[position] != ';'); position++);
                    }
                }
            }

            // Compute guitar tunning according to notes
            int guitarTuning = 0;
            // The first string's note becomes the handle's First note if a tuning is recognised;
            // eltStringArr[0] must have been filled by STRING1.
            int guitarBaseNote = eltStringArr[0].settings.getIntValueOfSetting("Note");

            // Tries tuningTable entries in order: any neighbour pair whose difference differs from
            // the tuning step restarts the check with the next tuning; when none remain, tuning
            // and base note both become -1, which updateNotesWithTuning refuses to apply.
            for (bool loop = true; loop;)
            {
                loop = false;

                for (int i = 1; i < FRETBOARD_STRING_NBR[versionIndex]; i++)
                {
                    double currentStringNote = eltStringArr[i - 1].settings.getIntValueOfSetting("Note");
                    double nextStringNote = eltStringArr[i].settings.getIntValueOfSetting("Note");
                    TUNING currentTunning = tuningTable[guitarTuning];
                    // Notes 40 and 45 on strings 1 and 2 match step 5; a 4 on strings 2 to 3 would
                    // fail the single entry and give -1.
                    double targetNote = currentStringNote + currentTunning.table[(i - 1) % currentTunning.size];

                    if (nextStringNote != targetNote)
                    {
                        guitarTuning++;

                        if (guitarTuning >= tuningTable.Length)
                        {
                            guitarTuning = -1;
                            guitarBaseNote = -1;
                            break;
                        }

                        loop = true;
                        break;
                    }
                }
            }
            
            // Configure ALL_STRINGS element
            allElt.settings.setIntValueOfSetting("Tunning", guitarTuning);
            // A channel of -1 or a blanked velocity tells the handle that strings disagree,
            // mirroring how settingDidChange blanks the handle after per-string edits.
            allElt.settings.setIntValueOfSetting("Note", guitarBaseNote);
            allElt.settings.setIntValueOfSetting("NoteChannel", channel);

            // If either bound differed between strings the whole velocity range is blanked rather
            // than storing a half-shared range.
            if (minValueX == -1 || maxValueX == -1)
            {
                allElt.settings.setValueOfSetting("NoteVelocity", "");
            }
            else
            {
                allElt.settings.setMinValueOfSetting("NoteVelocity", minValueX);
                allElt.settings.setMaxValueOfSetting("NoteVelocity", maxValueX);
            }

            return size;
        }

        public override void setFullPrivileges(bool value)
        {
            // Full privileges offer six colors; otherwise only Yellow, which is also defaultColor.
            string[] constrainedColors = {"Yellow"};
            string[] unconstrainedColors = {"Blue", "Red", "Purple", "Yellow", "Pink", "Green"};

            // Stored before the list is rebuilt, so the flag and the offered colors stay in step.
            _fullPrivileges = value;

            if (_fullPrivileges)
            {
                var ids = new System.Collections.Generic.List<string>();

                foreach (string color in unconstrainedColors)
                {
                    string id = Utils.stringFromInteger(getColorIdWithName(color));
                    ids.Add(id);
                }

                // Color ids from getColorIdWithName, converted to strings, are paired with their
                // names; the placeholder Unknown list from initModule is replaced here.
                settings.setValuesOfSetting("Color", ids.ToArray(), unconstrainedColors);
            }
            else
            {
                var ids = new System.Collections.Generic.List<string>();

                foreach (string color in constrainedColors)
                {
                    string id = Utils.stringFromInteger(getColorIdWithName(color));
                    ids.Add(id);
                }

                settings.setValuesOfSetting("Color", ids.ToArray(), constrainedColors);
            }
        }

        /// <summary>
        /// Builds the whole layout in one fixed order: module settings, fret bars, six strings, the
        /// hidden handle, two octave buttons, two pads and the script. structureIndex ties each
        /// interactive element to the getMidiStructure entry at the same position, so this order
        /// must match that list.
        /// </summary>
        protected override void initModule()
        {
            // Settings
            int noteDefaultValue = 40;
            // Strings, handle and pads all start on channel 2; the pads' script channels use 2 +
            // i, giving 2 and 3.
            int noteChannelDefaultValue = 2;
            int tuningBase = 0;
            int noteBase = 0;
            int ccBase = 0;
            int pcBase = 0;
            
            // Init module
            string[] tunningCaptions = {"Guitar"};
            string[] tuningValues = {"0"};
            string[] aftertouchValues = {"Polyphonic", "Channel"};
            string[] pitchRangeValues = {"2", "3", "4", "5", "7", "12", "24", "48", "96"};
            string[] pitchRangeCaptions = {"2 semitones", "3 semitones", "4 semitones", "5 semitones", "7 semitones", "12 semitones", "24 semitones", "48 semitones", "96 semitones"};
            string[] touchValues = {"Low", "High"};
            string[] mpeChannelsValues = {"1-16", "1-8", "9-16"};

            // Created with a placeholder entry and then filled by setFullPrivileges on the next
            // line, which needs the setting to already exist.
            Setting settingColor = new SettingCellCombobox("Color", "Color", new string[]{"Unknown"}, new string[]{"0"}, "0");
            settings.addSetting(settingColor);

            setFullPrivileges(fullPrivileges);

            Setting settingLocked = new SettingCellCheckbox("ReadOnly", "Locked", 0);
            settings.addSetting(settingLocked);

            Setting settingVibrato = new SettingCellCheckbox("Vibrato", "Vibrato", 1);
            settings.addSetting(settingVibrato);

            Setting settingBending = new SettingCellCheckbox("Bending", "Bending", 1);
            settings.addSetting(settingBending);

            Setting settingAftertouch = new SettingCellCheckbox("Aftertouch", "Aftertouch", 0);
            settings.addSetting(settingAftertouch);

            Setting settingMPE = new SettingCellCheckbox("MPE", "MPE", 0);
            settings.addSetting(settingMPE);

            Setting settingExpert = new SettingCellCheckbox("Expert", "Custom mapping", 0);
            settings.addSetting(settingExpert);

            Setting settingCategoryAdvanced = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(settingCategoryAdvanced);
            
            // Low and High feed the Dynamic maximum chosen in getMidiDescription.
            Setting settingTouchSensitivity = new SettingCellCombobox("Dynamic", "Pressure range", touchValues, touchValues, "Low");
            settingCategoryAdvanced.addSetting(settingTouchSensitivity);

            Setting settingMpeChannels = new SettingCellCombobox("MpeChannels", "MPE Channels", mpeChannelsValues, mpeChannelsValues, "1-16");
            settingCategoryAdvanced.addSetting(settingMpeChannels);

            Setting settingAftertouchChoice = new SettingCellCombobox("AftertouchType", "Aftertouch", aftertouchValues, aftertouchValues, "Channel");
            settingCategoryAdvanced.addSetting(settingAftertouchChoice);

            // Slider maxima of 8192 are overwritten by loadMidiData with the decoded limits;
            // defaults are 1024 for vibrato and 4096 for bending.
            Setting settingVibratoValue = new SettingCellSlider("VibratoValue", "Vibrato", 8192, 1024d);
            settingCategoryAdvanced.addSetting(settingVibratoValue);

            Setting settingBendingValue = new SettingCellSlider("BendingValue", "Bending", 8192, 4096d);
            settingCategoryAdvanced.addSetting(settingBendingValue);
            
            // Hidden but still read by getMidiDescription for the fretless X limit; its values
            // exclude zero, which would otherwise reach a division there.
            Setting settingPitch = new SettingCellCombobox("PitchRange", "PitchRange", pitchRangeCaptions, pitchRangeValues, "12");
            settingCategoryAdvanced.addSetting(settingPitch);
            settingPitch.hidden = true;

            // Fretboard
            for (int i = 0; i < FRETBOARD_FRET_NBR[versionIndex] + 1; i++) 
            {
                // Nine fret bars (FRET_NBR + 1) frame the eight fret spaces; they are background
                // elements without element ids.
                Element elt = new Element();

                Rect dim = new Rect();
                // X = 3 + i * 19.5, so bars sit at 3, 22.5 up to 159 mm for i = 8.
                dim.X = FRETBOARD_FRET_BORDER_SIZE_X_MM[versionIndex] + i * FRETBOARD_FRET_PITCH_MM[versionIndex];
                dim.Y = FRETBOARD_FRET_BORDER_SIZE_Y_MM[versionIndex];
                dim.Width = FRETBOARD_FRET_WIDTH_MM[versionIndex];
                dim.Height = FRETBOARD_FRET_HEIGHT_MM[versionIndex];
            
                elt.dimensionMM = dim;
                elt.radiusMM = 1.5;
                elt.isColorizable = true;
            
                addBackgroundElement(elt);
            }

            // Counts ids from 1; each interactive element uses getMidiStructure()[structureIndex -
            // 1] for its name and then increments, giving STRING1 to STRING6 ids 1 to 6.
            int structureIndex = 1;

            for (int i = 0; i < FRETBOARD_STRING_NBR[versionIndex]; i++) 
            {
                // Each string starts on note 0 and is given its real note by updateNotesWithTuning
                // further down; fret count follows the version.
                ElementString eltString = new ElementString(
                    new StringOptions()
                    {
                        note =
                        {
                            value = 0
                        },
                        noteChannel =
                        {
                            value = noteChannelDefaultValue
                        },
                        noteVelocity =
                        {
                            limitMin = 1,
                            limitMax = 127,
                            valueMin = 50,
                            valueMax = 127
                        },
                        fretNbr =
                        {
                            value = FRETBOARD_FRET_NBR[versionIndex]
                        },
                        mode =
                        {
                            value = "Fretted", 
                            enable = false
                        }
                    }
                );   

                // getMidiStructure builds a fresh array on each call; only the name at this
                // position is used.
                eltString.name = getMidiStructure()[structureIndex - 1].name;
                eltString.elementId = structureIndex++;
                eltString.layerNbr = 1;
                eltString.z = 0;
                eltString.depth = 30;
                
                Rect dim = new Rect();
                dim.X = FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];
                // Strings are stacked 12 mm apart from 13.5 mm, so string 6 sits at Y 73.5.
                dim.Y = FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex] + i * FRETBOARD_STRING_PITCH_MM[versionIndex];
                dim.Width = FRETBOARD_STRING_WIDTH_MM[versionIndex];
                dim.Height = FRETBOARD_STRING_HEIGHT_MM[versionIndex];

                eltString.dimensionMM = dim;

                Rect touchDim = new Rect();
                touchDim.X = FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];
                // The touch area extends 3 mm above and below the 3 mm-high drawn string: for
                // string 1, Y 10.5 with height 9.
                touchDim.Y = FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex] - FRETBOARD_STRING_TOUCH_MARGIN_Y_MM[versionIndex] + i * FRETBOARD_STRING_PITCH_MM[versionIndex];
                touchDim.Width = FRETBOARD_STRING_WIDTH_MM[versionIndex];
                touchDim.Height = FRETBOARD_STRING_HEIGHT_MM[versionIndex] + 2 * FRETBOARD_STRING_TOUCH_MARGIN_Y_MM[versionIndex];

                eltString.touchAreaMM = touchDim;
                eltString.radiusMM = 1.5;
                eltString.isColorizable = true;
                // Strings start disabled because Custom mapping defaults to 0; updateModuleView
                // flips this when Expert is on.
                eltString.disabled = true;

                addElement(eltString);
            }

            // Hidden handle to control all strings
            ElementString allStringElement = new ElementString(
                new StringOptions()
                {
                    note =
                    {
                        value = noteDefaultValue
                    },
                    noteChannel =
                    {
                        value = noteChannelDefaultValue
                    },
                    noteVelocity =
                    {
                        limitMin = 1,
                        limitMax = 127,
                        valueMin = 50, 
                        valueMax = 127
                    },
                }
            );

            // The hidden handle covers the string area: Y 13.5 and height 90 - 2 * 13.5 = 63 mm.
            // It receives no elementId, unlike the strings.
            Rect allStringDim = new Rect();
            allStringDim.X = FRETBOARD_STRING_BORDER_SIZE_X_MM[versionIndex];
            allStringDim.Y = FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex];
            allStringDim.Width = FRETBOARD_STRING_WIDTH_MM[versionIndex];
            allStringDim.Height = 90 - 2 * FRETBOARD_STRING_BORDER_SIZE_Y_MM[versionIndex];

            allStringElement.dimensionMM = allStringDim;
            allStringElement.name = "ALL_STRINGS";
            allStringElement.radiusMM = 1.5;
            allStringElement.isColorizable = false;
            // Invisible but enabled, so its settings stay editable as the all-strings control
            // while Custom mapping is off.
            allStringElement.invisible = true;
            allStringElement.disabled = false;

            addElement(allStringElement);

            // Custom tuning selector
            Setting tuningFirstNote = allStringElement.settings.getSettingWithName("Note");
            // The handle's Note setting is retitled First note, since it holds the lowest string's
            // note rather than one string's note.
            tuningFirstNote.dictionary["Title"] = "First note";

            // Inserted right after First note so the two tuning inputs sit together;
            // settingDidChange recalculates strings when either changes.
            Setting tuning = new SettingCellCombobox("Tunning", "Tuning", tunningCaptions, tuningValues, "0");
            
            allStringElement.settings.addSettingAfter(tuning, tuningFirstNote);

            // Placed after the strings are added so its elementList loop can reach them, giving
            // notes 40, 45, 50, 55, 59 and 64.
            updateNotesWithTuning(tuningBase, noteDefaultValue);

            // Two octave buttons take ids 7 and 8, names OCTAVE- and OCTAVE+, at Y 48 and 68 mm.
            for (int i = 0; i < FRETBOARD_OCTAVE_BUTTON_NBR[versionIndex]; i++)
            {
                ElementButton eltButton = new ElementButton(null);
                
                eltButton.name = getMidiStructure()[structureIndex - 1].name;
                eltButton.elementId = structureIndex++;
                eltButton.layerNbr = 1;
                eltButton.z = 0;
                eltButton.depth = 40;

                Rect dim = new Rect();
                dim.X = FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_X_MM[versionIndex];
                dim.Y = FRETBOARD_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex] +  i * FRETBOARD_OCTAVE_BUTTON_PITCH_MM[versionIndex];
                dim.Width = FRETBOARD_BUTTON_WIDTH_MM[versionIndex];
                dim.Height = FRETBOARD_BUTTON_HEIGHT_MM[versionIndex];
                
                eltButton.dimensionMM = dim;
                eltButton.touchAreaMM = dim;
                eltButton.radiusMM = 3f;
                eltButton.isColorizable = true;
                // noBackup and disabled are set because their scripts are fixed and rewritten in
                // getMidiDescription, so nothing user-editable needs saving.
                eltButton.noBackup = true;
                eltButton.disabled = true;

                addElement(eltButton);

                // Octave symbol
                if (i == 0)
                {
                    // The minus sign is one horizontal 8 by 2 mm bar centred on the button: centre
                    // X 163.5 + 7 = 170.5, so the bar starts at 166.5.
                    Element eltSymbol = new Element();

                    Rect dimSymbol = new Rect();
                    dimSymbol.Width = 8;
                    dimSymbol.Height = 2;
                    dimSymbol.X = eltButton.dimensionMM.X + eltButton.dimensionMM.Width / 2 - dimSymbol.Width / 2;
                    dimSymbol.Y = eltButton.dimensionMM.Y + eltButton.dimensionMM.Height / 2 - dimSymbol.Height / 2;

                    eltSymbol.dimensionMM = dimSymbol;
                    eltSymbol.radiusMM = 1;
                    eltSymbol.isColorizable = false;
                    eltSymbol.layerNbr = 2;

                    addBackgroundElement(eltSymbol);
                }
                else
                {
                    // The plus sign is a vertical 2 by 8 mm bar plus the same horizontal bar, both
                    // centred on the second button.
                    Element eltSymbol = new Element();

                    Rect dimSymbol = new Rect();
                    dimSymbol.Width = 2;
                    dimSymbol.Height = 8;
                    dimSymbol.X = eltButton.dimensionMM.X + eltButton.dimensionMM.Width / 2 - dimSymbol.Width / 2;
                    dimSymbol.Y = eltButton.dimensionMM.Y + eltButton.dimensionMM.Height / 2 - dimSymbol.Height / 2;

                    eltSymbol.layerNbr = 2;
                    eltSymbol.radiusMM = 1;
                    eltSymbol.dimensionMM = dimSymbol;
                    eltSymbol.isColorizable = false;

                    addBackgroundElement(eltSymbol);

                    eltSymbol = new Element();

                    dimSymbol = new Rect();
                    dimSymbol.Width = 8;
                    dimSymbol.Height = 2;
                    dimSymbol.X = eltButton.dimensionMM.X + eltButton.dimensionMM.Width / 2 - dimSymbol.Width / 2;
                    dimSymbol.Y = eltButton.dimensionMM.Y + eltButton.dimensionMM.Height / 2 - dimSymbol.Height / 2;

                    eltSymbol.layerNbr = 2;
                    eltSymbol.radiusMM = 1;
                    eltSymbol.dimensionMM = dimSymbol;
                    eltSymbol.isColorizable = false;

                    addBackgroundElement(eltSymbol);
                }
            }

            for (int i = 0; i < FRETBOARD_FUNCTION_BUTTON_NBR[versionIndex]; i++)
            {
                // Two pads take ids 9 and 10; the post-increments give the first pad note, CC and
                // program 0 and the second 1, while scriptChannelValue gives them channels 2 and
                // 3.
                ElementPad button = new ElementPad(
                    new PadOptions()
                    {
                        function =
                        {
                            value = "Channel selection"
                        },
                        note =
                        {
                            value = noteBase ++                            
                        },
                        noteChannel =
                        {
                            value = noteChannelDefaultValue
                        },
                        noteVelocity =
                        {
                            limitMin = 1,
                            limitMax = 127,
                            valueMin = 127,
                            valueMax = 127,
                            enable = false
                        },
                        cc =
                        {
                            value = ccBase ++
                        },
                        ccChannel =
                        {
                            value = noteChannelDefaultValue
                        },
                        ccRange =
                        {
                            limitMin = 0,
                            limitMax = 127,
                            valueMin = 0,
                            valueMax = 127
                        },
                        ccDirection =
                        {
                            value = "Natural"
                        },
                        pc =
                        {
                            value = pcBase ++
                        },
                        pcChannel =
                        {
                            value = noteChannelDefaultValue
                        },
                        pitchbendChannel =
                        {
                            value = noteChannelDefaultValue
                        },
                        pitchbendRange =
                        {
                            limitMax = 8192,
                            valueMax = 8192
                        },
                        pitchbendDirection =
                        {
                            value = "Up"
                        },
                        scriptTarget =
                        {
                            value = "c" + (int) Element.ELEMENTS.ELEMENT_STRING
                        },
                        scriptChannel =
                        {
                            enable = true
                        },
                        scriptChannelValue =
                        {
                            value = noteChannelDefaultValue + i
                        },
                        scriptVibrato =
                        {
                            enable = true
                        },
                        scriptBending =
                        {
                            enable = true
                        },
                        scriptPolyAftertouch =
                        {
                            enable = true
                        },
                        scriptChannelAftertouch =
                        {
                            enable = true
                        }
                    }
                );

                button.name = getMidiStructure()[structureIndex - 1].name;
                button.elementId = structureIndex++;
                button.layerNbr = 1;
                button.z = 0;
                button.depth = 40;
                
                Rect dim = new Rect();
                dim.X = FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex];
                // Pads sit at the same X as the octave buttons, at Y 8 and 28 mm, above them.
                dim.Y = FRETBOARD_FUNCTION_BUTTON_BORDER_SIZE_Y_MM[versionIndex] + i * FRETBOARD_FUNCTION_BUTTON_PITCH_MM[versionIndex];
                dim.Width = FRETBOARD_BUTTON_WIDTH_MM[versionIndex];
                dim.Height = FRETBOARD_BUTTON_HEIGHT_MM[versionIndex];

                button.dimensionMM = dim;
                button.touchAreaMM = dim;
                button.radiusMM = 3f;
                button.isColorizable = true;
                // Unlike the strings and octave buttons, the pads are enabled and left unchanged
                // by updateModuleView.
                button.disabled = false;

                addElement(button);
            }

            // Script
            ElementScript script = new ElementScript(null);
            // The last structure entry, INIT_SCRIPT, id 11; getMidiDescription writes its script
            // from module settings, so it is disabled and excluded from backup.
            script.name = getMidiStructure()[structureIndex - 1].name;
            script.elementId = structureIndex ++;
            script.disabled = true;
            script.noBackup = true;

            addElement(script);
        }
    }
}

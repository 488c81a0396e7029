/*
 * Defines a two-slot keyboard module with 20 note pads, a glide strip, two octave buttons, four
 * function pads and a start-up script, and moves its settings to and from a byte description. The
 * constructor looks up the requested version in SYNTH_VERSION and stores its position in
 * versionIndex, which every geometry table is read with. If the version is known, initModule
 * builds the settings and then the elements, naming each element from getMidiStructure in creation
 * order. getMidiDescription copies module-level and ALL_KEYS values onto the individual elements
 * and composes the INIT_SCRIPT text before the base serializer runs, then patches the header.
 * loadMidiData does the reverse: it reads option bits, KEY1's settings and the parsed script back
 * into the settings that updateModuleView enables or disables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace editor
{
    public class Synth : Module
    {
        /// <summary>
        /// Versions this module accepts. The constructor stores the position of the matching entry
        /// in versionIndex, and every per-version table below is read at that position, so each
        /// table needs one entry per version here (two).
        /// </summary>
        private byte[] SYNTH_VERSION = new byte[] { 1, 3 };

        /// <summary>
        /// Written into the revision field at construction and into the header that
        /// getMidiDescription returns.
        /// </summary>
        private byte SYNTH_REVISION = 1;

        /// <summary>
        /// Octave buttons use both values. Function pads take the height for both width and height,
        /// which gives the same 14 mm square.
        /// </summary>
        private double[] SYNTH_BUTTON_WIDTH_MM = new double[] { 14, 14 };
        private double[] SYNTH_BUTTON_HEIGHT_MM = new double[] { 14, 14 };

        /// <summary>
        /// Octave button X is border + i * pitch: button 0 sits at 8.42 mm and button 1 at 38.25
        /// mm, both on the 71.75 mm row.
        /// </summary>
        private byte[] SYNTH_OCTAVE_BUTTON_NBR = new byte[] { 2, 2 };
        private double[] SYNTH_OCTAVE_BUTTON_BORDER_SIZE_X_MM = new double[] { 8.42, 8.42 };
        private double[] SYNTH_OCTAVE_BUTTON_BORDER_SIZE_Y_MM = new double[] { 71.75, 71.75 };
        private double[] SYNTH_OCTAVE_BUTTON_PITCH_MM = new double[] { 29.83, 29.83 };

        /// <summary>
        /// Function pad X is 68.08 + i * 29.83, which gives 68.08, 97.91, 127.74 and 157.57 mm.
        /// They sit on the same 71.75 mm row as the octave buttons.
        /// </summary>
        private byte[] SYNTH_FUNCTION_BUTTON_NBR = new byte[] { 4, 4 };
        private double[] SYNTH_FUNCTION_BUTTON_BORDER_SIZE_X_MM = new double[] { 68.08, 68.08 };
        private double[] SYNTH_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = new double[] { 71.75, 71.75 };
        private double[] SYNTH_FUNCTION_BUTTON_PITCH_MM = new double[] { 29.83, 29.83 };

        /// <summary>
        /// White key n, counting only white keys, starts at 1.5 + n * (12.91 + 2). Key 0 starts at
        /// 1.5 mm, and key 11 starts at 165.51 mm and ends at 178.42 mm, inside the 180 mm that two
        /// slots give.
        /// </summary>
        private byte[] SYNTH_WHITE_KEY_NBR = new byte[] { 12, 12 };
        private double[] SYNTH_WHITE_KEY_WIDTH_MM = new double[] { 12.91, 12.91 };
        private double[] SYNTH_WHITE_KEY_HEIGHT_MM = new double[] { 66, 66 };
        private double[] SYNTH_WHITE_KEY_BORDER_SIZE_X_MM = new double[] { 1.5, 1.5 };
        private double[] SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM = new double[] { 1.5, 1.5 };
        private double[] SYNTH_WHITE_KEY_SPACE_SIZE_X_MM = new double[] { 2, 2 };
        /// <summary>
        /// With both margins at zero, each white key's touch area equals its drawn rectangle.
        /// </summary>
        private double[] SYNTH_WHITE_KEY_TOUCH_MARGIN_X_MM = new double[] { 0, 0 };
        private double[] SYNTH_WHITE_KEY_TOUCH_MARGIN_Y_MM = new double[] { 0, 0 };

        /// <summary>
        /// Black keys are centred on the 2 mm gap before the next white key and widened by the
        /// touch margin on each side. Their drawn width is 7.7 mm and their touch width is 9.7 mm.
        /// </summary>
        private byte[] SYNTH_BLACK_KEY_NBR = new byte[] { 8, 8 };
        private double[] SYNTH_BLACK_KEY_WIDTH_MM = new double[] { 7.7, 7.7 };
        private double[] SYNTH_BLACK_KEY_HEIGHT_MM = new double[] { 36, 36 };
        /// <summary>
        /// Black keys start 30.5 mm down and are 36 mm tall, so they end at 66.5 mm. White keys run
        /// from 1.5 mm to 67.5 mm.
        /// </summary>
        private double[] SYNTH_BLACK_KEY_BORDER_SIZE_Y_MM = new double[] { 30.5, 30.5 };
        private double[] SYNTH_BLACK_KEY_TOUCH_MARGIN_X_MM = new double[] { 1, 1 };

        /// <summary>
        /// Chooses which geometry branch initModule uses for each of the 20 note pads.
        /// </summary>
        private enum KEY_TYPE
        {
            WHITE_KEY,
            BLACK_KEY,
        }

        /// <summary>
        /// Builds no settings or elements, and versionIndex keeps its default.
        /// </summary>
        public Synth()
        {
        }

        /// <summary>
        /// Example: version 3 matches SYNTH_VERSION[1], so versionIndex becomes 1 and the full
        /// layout is built. A version not in the table leaves versionIndex at -1 and marks the
        /// module invalid. Only the base initialisation then runs, so none of this class's settings
        /// or elements exist, and updateModuleView returns at once.
        /// </summary>
        public Synth(int type, int version, int options) : base(type, version, options)
        {
            // Set before initModule, which builds the layout from the version tables.
            revision = SYNTH_REVISION;
            versionIndex = -1;
            for (int i = 0; i < SYNTH_VERSION.Length; i++)
            {
                if (version == SYNTH_VERSION[i])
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
        /// Keeps dependent settings consistent. Glissando on forces Vibrato off and greys out both
        /// vibrato controls. MPE off greys out the MPE channel choice. MPE on greys out every
        /// per-element channel setting on every element.
        /// </summary>
        public override void updateModuleView()
        {
            if (invalid) return;
            base.updateModuleView();
            
            // These three lookups are not null-checked, so they rely on initModule having added
            // Vibrato, VibratoValue and MpeChannels. That holds only when the module is valid,
            // which the return above guarantees.
            Setting vibratoSetting = settings.getSettingWithName("Vibrato");
            Setting vibratoValueSetting = settings.getSettingWithName("VibratoValue");
            if (settings.getIntValueOfSetting("Glissando") == 1)
            {
                vibratoSetting.disabled = true;
                // Vibrato is cleared and not stored, so switching Glissando off later leaves
                // Vibrato unchecked until the user sets it again.
                vibratoSetting.intValue = 0;
                vibratoValueSetting.disabled = true;
            }
            else
            {
                vibratoSetting.disabled = false;
                vibratoValueSetting.disabled = false;
            }
            // Each update call runs after its disabled flag changes, so the view picks up the new
            // state.
            vibratoSetting.update();
            vibratoValueSetting.update();
            Setting mpeChannelsSetting = settings.getSettingWithName("MpeChannels");
            if (settings.getIntValueOfSetting("MPE") == 0)
            {
                mpeChannelsSetting.disabled = true;
            }
            else
            {
                mpeChannelsSetting.disabled = false;
            }
            mpeChannelsSetting.update();
            // Elements carry different subsets of these six channel settings. Each lookup is
            // null-checked, so a setting an element lacks is skipped.
            foreach (Element element in elementList)
            {
                Setting channelSetting = element.settings.getSettingWithName("Channel");
                Setting noteChannelSetting = element.settings.getSettingWithName("NoteChannel");
                Setting ccChannelSetting = element.settings.getSettingWithName("CCChannel");
                Setting pcChannelSetting = element.settings.getSettingWithName("PCChannel");
                Setting pitchbendChannelSetting = element.settings.getSettingWithName("PitchbendChannel");
                Setting scriptChannelSetting = element.settings.getSettingWithName("ScriptChannel");
                // With MPE on, every element's channel settings are disabled together. With MPE
                // off, they are all enabled again.
                if (settings.getIntValueOfSetting("MPE") == 1)
                {
                    if (channelSetting != null) channelSetting.disabled = true;
                    if (noteChannelSetting != null) noteChannelSetting.disabled = true;
                    if (ccChannelSetting != null) ccChannelSetting.disabled = true;
                    if (pcChannelSetting != null) pcChannelSetting.disabled = true;
                    if (pitchbendChannelSetting != null) pitchbendChannelSetting.disabled = true;
                    if (scriptChannelSetting != null) scriptChannelSetting.disabled = true;
                }
                else
                {
                    if (channelSetting != null) channelSetting.disabled = false;
                    if (noteChannelSetting != null) noteChannelSetting.disabled = false;
                    if (ccChannelSetting != null) ccChannelSetting.disabled = false;
                    if (pcChannelSetting != null) pcChannelSetting.disabled = false;
                    if (pitchbendChannelSetting != null) pitchbendChannelSetting.disabled = false;
                    if (scriptChannelSetting != null) scriptChannelSetting.disabled = false;
                }
                if (channelSetting != null) channelSetting.update();
                if (noteChannelSetting != null) noteChannelSetting.update();
                if (ccChannelSetting != null) ccChannelSetting.update();
                if (pcChannelSetting != null) pcChannelSetting.update();
                if (pitchbendChannelSetting != null) pitchbendChannelSetting.update();
                if (scriptChannelSetting != null) scriptChannelSetting.update();
            }
        }

        /// <summary>
        /// The base handling runs first, then the view is refreshed only for MPE and Glissando, the
        /// two settings that updateModuleView's enable and disable rules depend on.
        /// </summary>
        public override void settingDidChange(Setting setting)
        {
            base.settingDidChange(setting);
            if (setting.dictionary["Name"].Equals("MPE"))
            {
                updateModuleView();
            }
            if (setting.dictionary["Name"].Equals("Glissando"))
            {
                updateModuleView();
            }
        }

        /// <summary>
        /// Pushes the user-facing settings down onto the elements, builds the script texts,
        /// serializes through the base class and then rewrites the header. It returns null if
        /// ALL_KEYS is missing or the base produces nothing.
        /// </summary>
        public override byte[] getMidiDescription()
        {
            Element allKeyElement = null;
            foreach (Element element in elementList)
            {
                // This is a prefix match. loadMidiData finds the same element with an exact Equals
                // on "ALL_KEYS".
                if (element.name.IndexOf("ALL_KEYS") == 0)
                {
                    allKeyElement = element;
                    break;
                }
            }
            if (allKeyElement == null) return null;
            // The shared keyboard values are read once here and copied to each KEYn pad in the
            // loop below.
            int firstNote = allKeyElement.settings.getIntValueOfSetting("Note");
            int channel = allKeyElement.settings.getIntValueOfSetting("Channel");
            int noteVelocityMin = (int) allKeyElement.settings.getMinValueOfSetting("NoteVelocity");
            int noteVelocityMax = (int) allKeyElement.settings.getMaxValueOfSetting("NoteVelocity");
            int yControlEnable = allKeyElement.settings.getIntValueOfSetting("YControlEnable");
            // Dispatches on the name prefix. The "KEY" prefix matches KEY1 to KEY20 but not
            // ALL_KEYS, which starts with "A". OCTAVE- and OCTAVE+ receive a script ending in -12
            // or +12 on parameter SCRIPT_PARAMETER_VALUE_Z of target l{2,3}, and each call
            // rewrites these scripts.
            foreach (Element element in elementList)
            {
                if (element.name.IndexOf("KEY") == 0)
                {
                    // The number after "KEY" gives the pad's offset from the first note. For
                    // example, KEY7 with first note 53 gets note 53 + 7 - 1 = 59, and KEY1 always
                    // gets the first note itself, which loadMidiData relies on.
                    int i = int.Parse(element.name.Substring(3));
                    // This is the same value 128 that the function pads' glissando script combines
                    // with SCRIPT_PARAMETER_OPTIONS.
                    if (settings.getIntValueOfSetting("Glissando") == 1)
                        element.midiOptions = 128;
                    else
                        element.midiOptions = 0;
                    element.settings.setIntValueOfSetting("Note", firstNote + i - 1);
                    element.settings.setIntValueOfSetting("NoteChannel", channel);
                    element.settings.setMinValueOfSetting("NoteVelocity", noteVelocityMin);
                    element.settings.setMaxValueOfSetting("NoteVelocity", noteVelocityMax);
                    element.settings.setIntValueOfSetting("YControlEnable", yControlEnable);
                    // The Low and High pressure choice sets the Dynamic maximum on every key. Keys
                    // use the DYNAMIC_KEY constants and buttons the DYNAMIC_PAD ones. loadMidiData
                    // tests KEY1 against DYNAMIC_KEY_LOW to recover the choice.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_KEY_LOW);
                    }
                    else
                    {
                        element.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_KEY_HIGH);
                    }
                }
                else if (element.name.IndexOf("GLISSANDO") == 0)
                {
                    // The module's GlissandoRange choice becomes the glide element's PitchRange.
                    // loadMidiData copies it back the same way.
                    element.settings.setIntValueOfSetting("PitchRange", settings.getIntValueOfSetting("GlissandoRange"));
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
                    // Each function pad takes the module-wide aftertouch type.
                    element.settings.setValueOfSetting("AftertouchType", settings.getValueOfSetting("AftertouchType"));
                    
                }
                else if (element.name.IndexOf("OCTAVE-") == 0)
                {
                    ((ElementButton) element).script = "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z + "-12;";
                }
                else if (element.name.IndexOf("OCTAVE+") == 0)
                {
                    ((ElementButton)element).script = "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z + "+12;";
                }
                else if (element.name.IndexOf("INIT_SCRIPT") == 0)
                {
                    // Builds the start-up script as ';'-terminated statements of the form
                    // target.parameter, operator, digits. LIMIT_X, VALUE_Y and START_Y are always
                    // written, VALUE_X only with Vibrato, one aftertouch statement only with
                    // Aftertouch, and the glide VALUE_Z statement always. loadMidiData parses
                    // exactly this shape back, so any new statement must keep one '.', a numeric
                    // parameter, one operator character and unsigned digits.
                    ElementScript elementScript = (ElementScript)element;
                    string script = "";
                    // The slider's maximum is truncated to an int and written as the LIMIT_X
                    // value, which loadMidiData stores back as the VibratoValue maximum.
                    int value = (int)settings.getMaxValueOfSetting("VibratoValue");
                    script += "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X + "=" + value + ";";
                    // With the defaults from initModule, these two statements carry 74 for VALUE_Y
                    // and 64 for START_Y.
                    value = allKeyElement.settings.getIntValueOfSetting("YControl");
                    script += "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y + "=" + value + ";";
                    value = allKeyElement.settings.getIntValueOfSetting("YControlOrigin");
                    script += "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_Y + "=" + value + ";";
                    // Only the presence of this statement matters. The loader sets Vibrato to 1 on
                    // seeing VALUE_X without reading the number.
                    if (settings.getIntValueOfSetting("Vibrato") == 1)
                    {
                        script += "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X + "=1;";
                    }
                    // The aftertouch statement's '^1' is not read back. The parameter number alone
                    // tells the loader which aftertouch type was chosen.
                    if (settings.getIntValueOfSetting("Aftertouch") == 1)
                    {
                        if (settings.getValueOfSetting("AftertouchType").Equals("Polyphonic"))
                            script += "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH + "^1;";
                        else
                            script += "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH + "^1;";
                    }
                    // Glissando is written explicitly as =1 or =0, and the loader stores that
                    // digit straight into the Glissando setting.
                    if (settings.getIntValueOfSetting("Glissando") == 1)
                    {
                        script += "c" + (int)Element.ELEMENTS.ELEMENT_GLIDE + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z + "=1;";
                    }
                    else
                    {
                        script += "c" + (int)Element.ELEMENTS.ELEMENT_GLIDE + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z + "=0;";
                    }
                    elementScript.script = script;
                }
            }
            // Runs only after all the element values above are in place, so the bytes are produced
            // from the updated elements and scripts.
            byte[] byteArray = base.getMidiDescription();
            if (byteArray == null) return null;
            // The header structure is read from the start of the returned bytes, patched, and
            // marshalled back over those same leading bytes. Everything after it is left as the
            // base produced it.
            MidiObject.InstrumentData synthData = (MidiObject.InstrumentData)MidiObject.structureAt(byteArray, 0, typeof(MidiObject.InstrumentData));
            synthData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_SYNTH;
            synthData.instrumentHeader.midiHeader.version = SYNTH_VERSION[versionIndex];
            synthData.revision = SYNTH_REVISION;
            synthData.instrumentHeader.color = (byte) color;
	        // The stored options are replaced by moduleOptions first, so the MPE bits below are
	        // the only ones this method adds.
	        synthData.options = (byte) moduleOptions;
            synthData.tagPosition = (byte)tagPosition;
            // "1-16" sets only OPTION_MPE. loadMidiData reads the absence of both BEGIN and END
            // back as "1-16".
            if (settings.getIntValueOfSetting("MPE") == 1)
            {
                synthData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE;
                if (settings.getValueOfSetting("MpeChannels").Equals("1-8"))
                {
                    synthData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN;
                }
                else if (settings.getValueOfSetting("MpeChannels").Equals("9-16"))
                {
                    synthData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END;
                }
            }
            // Round trip through unmanaged memory: the structure is laid out in a buffer of its
            // marshalled size, copied over the start of byteArray, and the buffer is freed.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(synthData, ptr, true);
            Marshal.Copy(ptr, byteArray, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(ptr);
            return byteArray;
        }

        /// <summary>
        /// Restores the module settings from a loaded description. It returns 0 if the base loads
        /// nothing or if ALL_KEYS is absent, and otherwise returns the base's size.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            int size = base.loadMidiData(midiData, offset);
            if (size == 0) return 0;
            MidiObject.InstrumentData synthData = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));
            // Only the low byte is tested. BEGIN is checked before END, so if both bits were set
            // the result would be "1-8".
            uint options = synthData.options;
            if ((options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE) != 0)
            {
                settings.setIntValueOfSetting("MPE", 1);
                if ((options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN) != 0)
                {
                    settings.setValueOfSetting("MpeChannels", "1-8");
                }
                else if ((options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END) != 0)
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
            // Exact name match, unlike the prefix match in getMidiDescription.
            Element allKeyElement = null;
            foreach (Element element in elementList)
            {
                if (element.name.Equals("ALL_KEYS"))
                {
                    allKeyElement = element;
                    break;
                }
            }
            // Returns 0 even though the base load already ran and the MPE settings above were
            // already changed.
            if (allKeyElement == null) return 0;
            // Cleared before the loop, so Glissando stays off unless the INIT_SCRIPT statement
            // sets it.
            settings.setIntValueOfSetting("Glissando", 0);
            foreach (Element element in elementList)
            {
                // KEY1 stands for the whole keyboard. getMidiDescription gave it the first note
                // unchanged and the shared channel, velocity and Y-control values.
                if (element.name.Equals("KEY1"))
                {
                    // Any maximum other than DYNAMIC_KEY_LOW, including an unexpected one, maps to
                    // "High".
                    if (element.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_KEY_LOW)
                    {
                        settings.setValueOfSetting("Dynamic", "Low");
                    }
                    else
                    {
                        settings.setValueOfSetting("Dynamic", "High");
                    }
                    allKeyElement.settings.setIntValueOfSetting("Note", element.settings.getIntValueOfSetting("Note"));
                    allKeyElement.settings.setIntValueOfSetting("Channel", element.settings.getIntValueOfSetting("NoteChannel"));
                    allKeyElement.settings.setMinValueOfSetting("NoteVelocity", element.settings.getMinValueOfSetting("NoteVelocity"));
                    allKeyElement.settings.setMaxValueOfSetting("NoteVelocity", element.settings.getMaxValueOfSetting("NoteVelocity"));
                    allKeyElement.settings.setIntValueOfSetting("YControlEnable", element.settings.getIntValueOfSetting("YControlEnable"));
                }
                else if (element.name.IndexOf("GLISSANDO") == 0)
                {
                    // The glide element's PitchRange becomes the GlissandoRange choice.
                    settings.setIntValueOfSetting("GlissandoRange", element.settings.getIntValueOfSetting("PitchRange"));
                }
                else if (element.name.Equals("INIT_SCRIPT"))
                {
                    ElementScript elementScript = (ElementScript) element;
                    // Both flags are reset before parsing, so each is switched on only if the
                    // script holds its statement.
                    settings.setIntValueOfSetting("Vibrato", 0);
                    settings.setIntValueOfSetting("Aftertouch", 0);
                    string script = elementScript.script;
                    // The parser walks UTF-8 bytes but bounds every loop by the string's character
                    // count. The two agree for the ASCII text that getMidiDescription builds.
                    byte[] byteScript = System.Text.Encoding.UTF8.GetBytes(script);
                    int index = 0;
                    int parameter = 0;
                    // Each pass handles one statement: it skips to '.', reads digits as the
                    // parameter, and for value-bearing parameters skips one operator character and
                    // reads digits, then skips to ';'. For example, "l{2,3}.P=74;" with P as
                    // VALUE_Y stores 74 as YControl.
                    do
                    {
                        // parameter is cleared on each pass so the number of one statement
                        // does not add onto the last one.
                        parameter = 0;
                        // Scans forward from the current position, which on later passes is the
                        // previous ';'.
                        for (; index < script.Length; index++)
                        {
                            if (byteScript[index] == '.') break;
                        }
                        // This steps past the '.'. If no '.' was found, index goes past the end,
                        // the digit loop does not run, and parameter stays 0.
                        index++;
                        for (; index < script.Length; index++)
                        {
                            if (byteScript[index] < '0' || byteScript[index] > '9') break;
                            parameter = parameter * 10 + byteScript[index] - '0';
                        }
                        int value = 0;
                        // Parameters not listed here are ignored, and their statement is skipped
                        // by the ';' search below.
                        switch ((MidiObject.SCRIPT_PARAMETERS)parameter)
                        {
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X:
                                // Steps over the single operator character, '=' in the scripts
                                // getMidiDescription writes, before reading the number. Only
                                // unsigned decimal digits are collected.
                                index++;
                                for (; index < script.Length; index++)
                                {
                                    if (byteScript[index] < '0' || byteScript[index] > '9') break;
                                    value = value * 10 + byteScript[index] - '0';
                                }
                                settings.setMaxValueOfSetting("VibratoValue", value);
                                break;
                            // Presence of VALUE_X alone turns Vibrato on, whatever number follows.
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X:
                                settings.setIntValueOfSetting("Vibrato", 1);
                                break;
                            // The START_Y number becomes the ALL_KEYS YControlOrigin, the reverse
                            // of what getMidiDescription writes.
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_Y:
                                index++;
                                for (; index < script.Length; index++)
                                {
                                    if (byteScript[index] < '0' || byteScript[index] > '9') break;
                                    value = value * 10 + byteScript[index] - '0';
                                }
                                allKeyElement.settings.setIntValueOfSetting("YControlOrigin", value);
                                break;
                            // The VALUE_Y number becomes the ALL_KEYS YControl.
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y:
                                index++;
                                for (; index < script.Length; index++)
                                {
                                    if (byteScript[index] < '0' || byteScript[index] > '9') break;
                                    value = value * 10 + byteScript[index] - '0';
                                }
                                allKeyElement.settings.setIntValueOfSetting("YControl", value);
                                break;
                            // The glide statement "c<glide>.VALUE_Z=1;" yields 1 here, and "=0;"
                            // yields 0.
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z:
                                index++;
                                for (; index < script.Length; index++)
                                {
                                    if (byteScript[index] < '0' || byteScript[index] > '9') break;
                                    value = value * 10 + byteScript[index] - '0';
                                }
                                settings.setIntValueOfSetting("Glissando", value);
                                break;
                            // The '^1' that follows is not read. Reaching either aftertouch case
                            // both enables aftertouch and selects its type.
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH:
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Polyphonic");
                                break;
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH:
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Channel");
                                break;
                        }
                        // Leaves index on the ';' that ends this statement, or at the end of the
                        // text. The loop stops once index reaches the script length.
                        for (; index < script.Length; index++)
                        {
                            if (byteScript[index] == ';') break;
                        }
                    } while (index < script.Length);
                }
            }
            // Reports the byte count the base consumed, not anything counted by this method.
            return size;
        }

        /// <summary>
        /// Rebuilds the Color choices. With full privileges there are six named colours, otherwise
        /// only Blue. Option values are the colour ids as strings and the labels are the names. The
        /// "Color" setting must already exist, which is why initModule adds it before calling this.
        /// </summary>
        public override void setFullPrivileges(bool value)
        {
            string[] normalColors = new string[] { "Blue" };
            string[] specialColors = new string[] { "Blue", "Red", "Purple", "Yellow", "Pink", "Green" };
            _fullPrivileges = value;
            if (_fullPrivileges)
            {
                List<string> values = new List<string>();
                foreach (string name in specialColors)
                {
                    string value1 = Utils.stringFromInteger(getColorIdWithName(name));
                    values.Add(value1);
                }
                settings.setValuesOfSetting("Color", values.ToArray(), specialColors);
            }
            else
            {
                List<string> values = new List<string>();
                foreach (string name in normalColors)
                {
                    string value1 = Utils.stringFromInteger(getColorIdWithName(name));
                    values.Add(value1);
                }
                settings.setValuesOfSetting("Color", values.ToArray(), normalColors);
            }
        }

        /// <summary>
        /// Display name shown for this module type.
        /// </summary>
        public override string title { get { return "Pro Synth"; } }

        /// <summary>
        /// The layout treats each slot as 90 mm wide, so the ALL_KEYS and glide widths are based on
        /// 180 mm.
        /// </summary>
        public override int slotNbr { get { return 2; } }

        public override string summary { get { return "The Synth is a 1,5 octave keyboard with octave +/- buttons and 4 configurable buttons. Aftertouch, natural vibrato and glissendo gives it unique expressiveness."; } }

        /// <summary>
        /// Blue appears in both colour lists that setFullPrivileges builds, so the default is
        /// always selectable.
        /// </summary>
        public override int defaultColor { get { return getColorIdWithName("Blue"); } }

        /// <summary>
        /// Defines the order of the serialized elements. initModule names the element with id k
        /// after entry k - 1, so its creation order must match this list: 20 keys, GLISSANDO,
        /// OCTAVE-, OCTAVE+, four buttons, then INIT_SCRIPT. ALL_KEYS is not listed and is created
        /// with noMidi set.
        /// </summary>
        protected override MidiStructureComponent[] getMidiStructure()
        {
            return new MidiStructureComponent[] {
                new MidiStructureComponent(2, "KEY1"),
                new MidiStructureComponent(2, "KEY2"),
                new MidiStructureComponent(2, "KEY3"),
                new MidiStructureComponent(2, "KEY4"),
                new MidiStructureComponent(2, "KEY5"),
                new MidiStructureComponent(2, "KEY6"),
                new MidiStructureComponent(2, "KEY7"),
                new MidiStructureComponent(2, "KEY8"),
                new MidiStructureComponent(2, "KEY9"),
                new MidiStructureComponent(2, "KEY10"),
                new MidiStructureComponent(2, "KEY11"),
                new MidiStructureComponent(2, "KEY12"),
                new MidiStructureComponent(2, "KEY13"),
                new MidiStructureComponent(2, "KEY14"),
                new MidiStructureComponent(2, "KEY15"),
                new MidiStructureComponent(2, "KEY16"),
                new MidiStructureComponent(2, "KEY17"),
                new MidiStructureComponent(2, "KEY18"),
                new MidiStructureComponent(2, "KEY19"),
                new MidiStructureComponent(2, "KEY20"),
                new MidiStructureComponent(14, "GLISSANDO"),
                new MidiStructureComponent(4, "OCTAVE-"),
                new MidiStructureComponent(4, "OCTAVE+"),
                new MidiStructureComponent(2, "BUTTON1"),
                new MidiStructureComponent(2, "BUTTON2"),
                new MidiStructureComponent(2, "BUTTON3"),
                new MidiStructureComponent(2, "BUTTON4"),
                new MidiStructureComponent(9, "INIT_SCRIPT")
                };
        }

        /// <summary>
        /// Accepts description versions 0 to 2 and returns false for anything else. Versions 0 and
        /// 1 get their old names rewritten before the base loads them.
        /// </summary>
        protected override bool loadElementFromXmlDescription(XmlEntry xmlDescription, int version)
        {
            if (version < 0 || version > 2) return false;
            if (version <= 1)
            {
                // "keys" in any letter case becomes ALL_KEYS.
                if (xmlDescription.name.Equals("KEYS", StringComparison.OrdinalIgnoreCase))
                {
                    xmlDescription.name = "ALL_KEYS";
                }
                // For example, "FUNCTION3" becomes "BUTTON3". Replace rewrites every occurrence,
                // not only the prefix.
                if (xmlDescription.name.IndexOf("FUNCTION") == 0)
                {
                    xmlDescription.name = xmlDescription.name.Replace("FUNCTION", "BUTTON");
                }
            }
            return base.loadElementFromXmlDescription(xmlDescription, version);
        }

        /// <summary>
        /// Adds the settings first and then the elements in getMidiStructure order. Every geometry
        /// table is read at versionIndex, so this must only run after the constructor has found a
        /// valid version.
        /// </summary>
        protected override void initModule()
        {
            // 53 is one of the firstNotes values ("53 - F2"), so the key scope starts with a
            // choice the picker offers. Channel 4 is the default for the keyboard and all function
            // pads.
            int firstKeyNote = 53;
            int firstButtonChannel = 4;
            int midiNote = 0;
            int midiCC = 0;
            int midiPC = 0;
            // Default YControl for ALL_KEYS. getMidiDescription writes it into the VALUE_Y script
            // statement.
            int pitchEndYControl = 74;
            string[] aftertouchType = new string[] { "Polyphonic", "Channel" };
            // Labels and values are parallel arrays. Every entry is an F, 12 semitones apart,
            // matching the keyTypes pattern that begins on F.
            string[] firstNotesLabel = new string[] { "5 - F-2", "17 - F-1", "29 - F0", "41 - F1", "53 - F2", "65 - F3", "77 - F4", "89 - F5", "101 - F6" };
            string[] firstNotes = new string[] { "5", "17", "29", "41", "53", "65", "77", "89", "101" };
            // The default "24" matches the pitchRange of 24 that the glide element is created with
            // below.
            string[] glissandoRanges = new string[] { "2", "3", "4", "5", "7", "12", "24", "48", "96" };
            string[] glissandoRangesLabel = new string[] { "2 semitones", "3 semitones", "4 semitones", "5 semitones", "7 semitones", "12 semitones", "24 semitones", "48 semitones", "96 semitones" };
            string[] pressureRangeValues = new string[] { "Low", "High" };
            // MPE menu
            string[] mpeChannels = new string[] { "1-16", "1-8", "9-16" };
            // COLOR
            Setting colorSetting = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            settings.addSetting(colorSetting);
            setFullPrivileges(fullPrivileges);           
            Setting locked = new SettingCellCheckbox("ReadOnly", "Locked", 0);
            settings.addSetting(locked);
            // BASIC MENU
            Setting vibratoSetting = new SettingCellCheckbox("Vibrato", "Vibrato", 0);
            settings.addSetting(vibratoSetting);
            Setting glissandoSetting = new SettingCellCheckbox("Glissando", "Glissando", 0);
            settings.addSetting(glissandoSetting);
            Setting aftertouchSetting = new SettingCellCheckbox("Aftertouch", "Aftertouch", 0);
            settings.addSetting(aftertouchSetting);
            Setting mpeSetting = new SettingCellCheckbox("MPE", "MPE", 0);
            settings.addSetting(mpeSetting);
            // ADVANCED MENU
            Setting optionsSetting = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(optionsSetting);
            Setting dynamicSetting = new SettingCellCombobox("Dynamic", "Pressure range", pressureRangeValues, pressureRangeValues, "Low");
            optionsSetting.addSetting(dynamicSetting);
            Setting mpeChannelsSetting = new SettingCellCombobox("MpeChannels", "MPE Channels", mpeChannels, mpeChannels, "1-16");
            optionsSetting.addSetting(mpeChannelsSetting);
            Setting vibratoValueSetting = new SettingCellSlider("VibratoValue", "Vibrato", 8192, 1024);
            optionsSetting.addSetting(vibratoValueSetting);
            Setting glissandoRangeSetting = new SettingCellCombobox("GlissandoRange", "Glissando", glissandoRangesLabel, glissandoRanges, "24");
            optionsSetting.addSetting(glissandoRangeSetting);
            Setting aftertouchTypeSetting = new SettingCellCombobox("AftertouchType", "Aftertouch", aftertouchType, aftertouchType, "Channel");
            optionsSetting.addSetting(aftertouchTypeSetting);
            // A single 1-based counter shared by all element loops, so ids run from 1 to 28
            // without gaps and each element's name is the structure entry at id - 1.
            int buttonIndex = 1;
            // A chromatic run from F up to the C 19 semitones above: F, F#, G, G#, A, A#, B, C,
            // C#, D, D#, E, then again F to C. That gives 12 white and 8 black entries, matching
            // the two counts used in the loop bound.
            KEY_TYPE[] keyTypes = new KEY_TYPE[] {
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.BLACK_KEY,
                KEY_TYPE.WHITE_KEY,
                KEY_TYPE.WHITE_KEY
                };
            // Counts the white keys placed so far. A black key reads it after the preceding white
            // key has incremented it, which places the black key at the gap before the next white
            // key.
            int whiteButton = 0;
            // WHITE/BLACK KEYS
            for (int i = 0; i < SYNTH_WHITE_KEY_NBR[versionIndex] + SYNTH_BLACK_KEY_NBR[versionIndex]; i++)
            {
                KEY_TYPE type = keyTypes[i];
                // Key pads are created as plain note pads with note 0. getMidiDescription assigns
                // each one its real note and channel from ALL_KEYS.
                ElementPad padElement = new ElementPad(
                    new PadOptions
                    {
                        function = { value = "Note" },
                        note = { value = 0 }
                    });
                // Key pads are marked noBackup and disabled here, and their values come from
                // ALL_KEYS at serialization time.
                padElement.noBackup = true;
                padElement.name = getMidiStructure()[buttonIndex - 1].name;
                padElement.elementId = buttonIndex++;
                if (type == KEY_TYPE.WHITE_KEY)
                {
                    padElement.layerNbr = 2;
                    padElement.radiusMM = 3;
                    System.Windows.Rect dim = new Rect();
                    // White key 3 starts at 1.5 + 3 * 14.91 = 46.23 mm.
                    dim.X = SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + whiteButton * (SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex]);
                    dim.Y = SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex];
                    dim.Width = SYNTH_WHITE_KEY_WIDTH_MM[versionIndex];
                    dim.Height = SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex];
                    padElement.dimensionMM = dim;
                    dim = new Rect();
                    // The touch rectangle shrinks by the margin on both sides and at the bottom.
                    // With zero margins it matches the drawn rectangle.
                    dim.X = SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + whiteButton * (SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex]) + SYNTH_WHITE_KEY_TOUCH_MARGIN_X_MM[versionIndex];
                    dim.Y = SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex];
                    dim.Width = SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] - 2 * SYNTH_WHITE_KEY_TOUCH_MARGIN_X_MM[versionIndex];
                    dim.Height = SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex] - SYNTH_WHITE_KEY_TOUCH_MARGIN_Y_MM[versionIndex];
                    padElement.touchAreaMM = dim;
                    padElement.isColorizable = false;
                    whiteButton++;
                }
                else
                {
                    padElement.layerNbr = 3;
                    padElement.radiusMM = 1.5;
                    System.Windows.Rect dim = new Rect();
                    // The first black key follows one white key: 1.5 + 14.91 - (3.85 + 1) = 11.56
                    // mm. Its centre at 15.41 mm is the middle of the gap between 14.41 and 16.41
                    // mm.
                    dim.X = SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + whiteButton * (SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex]) - (SYNTH_BLACK_KEY_WIDTH_MM[versionIndex] / 2 + SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex] / 2);
                    dim.Y = SYNTH_BLACK_KEY_BORDER_SIZE_Y_MM[versionIndex];
                    dim.Width = SYNTH_BLACK_KEY_WIDTH_MM[versionIndex];
                    dim.Height = SYNTH_BLACK_KEY_HEIGHT_MM[versionIndex];
                    padElement.dimensionMM = dim;
                    dim = new Rect();
                    // Extends the touch area 1 mm past each side of the drawn key, giving 9.7 mm
                    // starting at 10.56 mm for the first black key.
                    dim.X = SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + whiteButton * (SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex]) - (SYNTH_BLACK_KEY_WIDTH_MM[versionIndex] / 2 + SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex] / 2) - SYNTH_BLACK_KEY_TOUCH_MARGIN_X_MM[versionIndex];
                    dim.Y = SYNTH_BLACK_KEY_BORDER_SIZE_Y_MM[versionIndex];
                    dim.Width = SYNTH_BLACK_KEY_WIDTH_MM[versionIndex] + 2 * SYNTH_BLACK_KEY_TOUCH_MARGIN_X_MM[versionIndex];
                    dim.Height = SYNTH_BLACK_KEY_HEIGHT_MM[versionIndex];
                    padElement.touchAreaMM = dim;
                    padElement.isColorizable = true;
                }
                padElement.z = 0;
                padElement.depth = 40;
                padElement.disabled = true;
                addElement(padElement);
            }
            // KEYS
            ElementKey keyScope = new ElementKey(new KeyOptions()
            {
                channel = { value = firstButtonChannel },
                note = { value = firstKeyNote },
                noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 50, valueMax = 127 },
                yControlEnable = { value = 0 },
                yControl = { value = pitchEndYControl },
                yControlOrigin = {  value = 64 }
            });
            // Spans the keyboard area from 1.5 mm to 178.5 mm. This element is invisible and
            // excluded from MIDI, and serves as the single place to edit the shared key values.
            System.Windows.Rect rect = new Rect();
            rect.X = SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex];
            rect.Y = SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex];
            rect.Width = slotNbr * 90 - 2 * SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex];
            rect.Height = SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex];
            keyScope.name = "ALL_KEYS";
            keyScope.radiusMM = 3;
            keyScope.dimensionMM = rect;
            keyScope.isColorizable = false;
            keyScope.invisible = true;
            keyScope.noMidi = true;
            addElement(keyScope);
            // The Note setting's title and choices are replaced so that the first note can only be
            // one of the F values listed above.
            Setting keySetting = keyScope.settings.getSettingWithName("Note");
            keySetting.dictionary["Title"] = "First note";
            keySetting.dictionary["Values"] = firstNotes;
            keySetting.dictionary["Fields"] = firstNotesLabel;
            // GLIDE
            GlideOptions pitchOptions = new GlideOptions();
            // The glide element covers all 20 key pads. Its element list holds "1" to "20", which
            // are the ids the key loop assigned, since buttonIndex started at 1.
            pitchOptions.pitchRange.value = 24;
            pitchOptions.elementNbr.value = SYNTH_WHITE_KEY_NBR[versionIndex] + SYNTH_BLACK_KEY_NBR[versionIndex];
            pitchOptions.elementType.value = (int)Element.ELEMENTS.ELEMENT_PAD;
            List<object> notes = new List<object>();
            for (int i = 0; i < SYNTH_WHITE_KEY_NBR[versionIndex] + SYNTH_BLACK_KEY_NBR[versionIndex]; i++)
            {
                notes.Add((i + 1).ToString());
            }
            pitchOptions.elementList.values = notes;
            ElementGlide pitchElement = new ElementGlide(pitchOptions);
            // At this point buttonIndex is 21, so this element is named GLISSANDO.
            pitchElement.name = getMidiStructure()[buttonIndex - 1].name;
            pitchElement.elementId = buttonIndex++;
            pitchElement.layerNbr = 4;
            pitchElement.z = 0;
            pitchElement.depth = 40;
            rect = new Rect();
            // Starts at half the border (0.75 mm) and is 178.5 mm wide, reaching 179.25 mm,
            // slightly past the key scope on both sides.
            rect.X = SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] / 2;
            rect.Y = SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex];
            rect.Width = slotNbr * 90 - SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex];
            rect.Height = SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex];
            pitchElement.dimensionMM = rect;
            pitchElement.touchAreaMM = rect;
            pitchElement.isColorizable = false;
            pitchElement.invisible = true;
            pitchElement.disabled = true;
            addElement(pitchElement);
            // OCTAVE BUTTONS
            for (int i = 0; i < SYNTH_OCTAVE_BUTTON_NBR[versionIndex]; i++)
            {
                // The structure order makes i = 0 OCTAVE- and i = 1 OCTAVE+. getMidiDescription
                // gives them their -12 and +12 scripts.
                ElementButton octaveElement = new ElementButton(null);
                octaveElement.name = getMidiStructure()[buttonIndex - 1].name;
                octaveElement.elementId = buttonIndex++;
                octaveElement.layerNbr = 1;
                octaveElement.z = 0;
                octaveElement.depth = 40;
                rect = new Rect();
                rect.X = SYNTH_OCTAVE_BUTTON_BORDER_SIZE_X_MM[versionIndex] + i * SYNTH_OCTAVE_BUTTON_PITCH_MM[versionIndex];
                rect.Y = SYNTH_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
                rect.Width = SYNTH_BUTTON_WIDTH_MM[versionIndex];
                rect.Height = SYNTH_BUTTON_HEIGHT_MM[versionIndex];
                octaveElement.dimensionMM = rect;
                octaveElement.touchAreaMM = rect;
                octaveElement.radiusMM = 3;
                octaveElement.isColorizable = true;
                octaveElement.noBackup = true;
                octaveElement.disabled = true;
                addElement(octaveElement);
                // Background bars draw the button labels: one horizontal 8 by 2 mm bar for minus,
                // and a vertical 2 by 8 mm bar plus the same horizontal bar for plus.
                if (i == 0)
                {
                    Element symbolElement = new Element();
                    rect = new Rect();
                    rect.Width = 8;
                    rect.Height = 2;
                    // The bar is centred on the button. For button 0 the X is 8.42 + 7 - 4 = 11.42
                    // mm and the Y is 71.75 + 7 - 1 = 77.75 mm.
                    rect.X = octaveElement.dimensionMM.X + octaveElement.dimensionMM.Size.Width / 2 - rect.Size.Width / 2;
                    rect.Y = octaveElement.dimensionMM.Y + octaveElement.dimensionMM.Size.Height / 2 - rect.Size.Height / 2;
                    symbolElement.radiusMM = 1.0;
                    symbolElement.layerNbr = 2;
                    symbolElement.dimensionMM = rect;
                    symbolElement.isColorizable = false;
                    addBackgroundElement(symbolElement);
                }
                else
                {
                    Element symbolElement = new Element();
                    rect = new Rect();
                    rect.Width = 2;
                    rect.Height = 8;
                    rect.X = octaveElement.dimensionMM.X + octaveElement.dimensionMM.Size.Width / 2 - rect.Size.Width / 2;
                    rect.Y = octaveElement.dimensionMM.Y + octaveElement.dimensionMM.Size.Height / 2 - rect.Size.Height / 2;
                    symbolElement.radiusMM = 1.0;
                    symbolElement.layerNbr = 2;
                    symbolElement.dimensionMM = rect;
                    symbolElement.isColorizable = false;
                    addBackgroundElement(symbolElement);
                    symbolElement = new Element();
                    rect = new Rect();
                    rect.Width = 8;
                    rect.Height = 2;
                    rect.X = octaveElement.dimensionMM.X + octaveElement.dimensionMM.Size.Width / 2 - rect.Size.Width / 2;
                    rect.Y = octaveElement.dimensionMM.Y + octaveElement.dimensionMM.Size.Height / 2 - rect.Size.Height / 2;
                    symbolElement.radiusMM = 1.0;
                    symbolElement.layerNbr = 2;
                    symbolElement.dimensionMM = rect;
                    symbolElement.isColorizable = false;
                    addBackgroundElement(symbolElement);

                }
            }
            // FUNCTION BUTTONS
            for (int i = 0; i < SYNTH_FUNCTION_BUTTON_NBR[versionIndex]; i++)
            {
                // Two channel-selection pads are followed by sustain and vibrato pads. Each gets
                // its own note, CC and program number, counting up from 0, all on channel 4.
                PadOptions padOptions = new PadOptions();
                if (i == 0) padOptions.function.value = "Channel selection";
                else if (i == 1) padOptions.function.value = "Channel selection";
                else if (i == 2) padOptions.function.value = "Sustain on/off";
                else if (i == 3) padOptions.function.value = "Vibrato on/off";
                padOptions.note.value = midiNote++;
                padOptions.noteChannel.value = firstButtonChannel;
                padOptions.noteVelocity.limitMin = 1;
                padOptions.noteVelocity.limitMax = 127;
                padOptions.noteVelocity.valueMin = 127;
                padOptions.noteVelocity.valueMax = 127;
                padOptions.noteVelocity.enable = false;
                padOptions.cc.value = midiCC++;
                padOptions.ccChannel.value = firstButtonChannel;
                padOptions.ccRange.limitMin = 0;
                padOptions.ccRange.limitMax = 127;
                padOptions.ccRange.valueMin = 0;
                padOptions.ccRange.valueMax = 127;
                padOptions.ccDirection.value = "Natural";
                padOptions.pc.value = midiPC++;
                padOptions.pcChannel.value = firstButtonChannel;
                padOptions.pitchbendChannel.value = firstButtonChannel;
                padOptions.pitchbendRange.limitMax = 8192;
                padOptions.pitchbendRange.valueMax = 8192;
                padOptions.pitchbendDirection.value = "Up";
                padOptions.scriptTarget.value = "l{2,3}";
                padOptions.scriptChannel.enable = true;
                // The two channel-selection pads target channels 4 and 5 through i % 2. The later
                // pads also alternate, with 4 for i = 2 and 5 for i = 3.
                padOptions.scriptChannelValue.value = firstButtonChannel + i % 2;
                padOptions.scriptVibrato.enable = true;
                padOptions.scriptSustain.enable = true;
                padOptions.scriptPolyAftertouch.enable = true;
                padOptions.scriptChannelAftertouch.enable = true;
                padOptions.scriptYControl.enable = true;
                // The glissando script combines SCRIPT_PARAMETER_OPTIONS with 128, the value
                // getMidiDescription stores in the key pads' midiOptions when Glissando is on. It
                // also combines the glide element's VALUE_Z with 1.
                padOptions.scriptGlissando.value = "l{2,3}." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_OPTIONS + "^" + 128 + ";c" + (int)Element.ELEMENTS.ELEMENT_GLIDE + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z + "^1;";
                ElementPad functionElement = new ElementPad(padOptions);
                functionElement.name = getMidiStructure()[buttonIndex - 1].name;
                functionElement.elementId = buttonIndex++;
                functionElement.layerNbr = 1;
                functionElement.z = 0;
                functionElement.depth = 40;
                rect = new Rect();
                // X runs 68.08, 97.91, 127.74 and 157.57 mm. Y reuses the octave row so both
                // button groups line up.
                rect.X = SYNTH_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex] + i * SYNTH_FUNCTION_BUTTON_PITCH_MM[versionIndex];
                rect.Y = SYNTH_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex];
                rect.Width = SYNTH_BUTTON_HEIGHT_MM[versionIndex];
                rect.Height = SYNTH_BUTTON_HEIGHT_MM[versionIndex];
                functionElement.dimensionMM = rect;
                functionElement.touchAreaMM = rect;
                functionElement.radiusMM = 3;
                functionElement.isColorizable = true;
                // Unlike the key pads, octave buttons and glide, function pads stay enabled so the
                // user can configure them.
                functionElement.disabled = false;
                addElement(functionElement);
            }
            // Created last, so its id is 28 and its name is INIT_SCRIPT. It starts with no script,
            // and getMidiDescription fills one in on each call.
            ElementScript startElement = new ElementScript(null);
            startElement.name = getMidiStructure()[buttonIndex - 1].name;
            startElement.elementId = buttonIndex++;
            startElement.disabled = true;
            startElement.noBackup = true;
            addElement(startElement);
        }
    }
}

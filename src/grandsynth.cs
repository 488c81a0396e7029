/*
 * Defines a 25-key keyboard module for the editor. It lays out keys, an invisible glide element,
 * octave and function buttons, a bubble area, a strip and a script element in millimetre
 * coordinates. It also maps the module-level settings to and from the per-element settings that
 * get serialized. The constructor matches the requested version against the supported list, then
 * initModule builds elements in exactly the order of getMidiStructure, which supplies each
 * element's name and id position. getMidiDescription pushes module and ALL_KEYS settings into
 * every element and builds an init script string before patching the instrument header bytes.
 * loadMidiData does the reverse: it reads the header option bits, copies KEY1's settings back into
 * ALL_KEYS, and parses the init script back into settings; updateModuleView keeps dependent
 * settings enabled or disabled as MPE and Glissando change.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Every geometry and count field below is a one-element array indexed by versionIndex.
    /// Supporting another version means appending an entry to every array at the same position it
    /// takes in GRAND_SYNTH_VERSION.
    /// </summary>
    public class GrandSynth : Module
    {
        /// <summary>
        /// Versions the constructor accepts; the position of the matching entry becomes
        /// versionIndex, and getMidiDescription writes that entry back into the header.
        /// </summary>
        private byte[] GRAND_SYNTH_VERSION = new byte[] { 3 };
        /// <summary>
        /// Stamped into the module by the constructor and into the header's revision field by
        /// getMidiDescription.
        /// </summary>
        private byte GRAND_SYNTH_REVISION = 1;

        /// <summary>
        /// Shared button size; the function buttons use the height for both sides, which only
        /// matters if the two values ever differ.
        /// </summary>
        private double[] GRAND_SYNTH_BUTTON_WIDTH_MM = new double[] { 10.1 };
        private double[] GRAND_SYNTH_BUTTON_HEIGHT_MM = new double[] { 10.1 };

        /// <summary>
        /// Two octave buttons: loop index 0 gets a minus glyph and index 1 a plus glyph in
        /// initModule.
        /// </summary>
        private byte[] GRAND_SYNTH_OCTAVE_BUTTON_NBR = new byte[] { 2 };
        /// <summary>
        /// X of the first octave button; the second sits one pitch to the right, so the buttons
        /// start at 49.25 and 69.74 mm.
        /// </summary>
        private double[] GRAND_SYNTH_OCTAVE_BUTTON_BORDER_SIZE_X_MM = new double[] { 49.25 };
        private double[] GRAND_SYNTH_OCTAVE_BUTTON_BORDER_SIZE_Y_MM = new double[] { 76.95 };
        private double[] GRAND_SYNTH_OCTAVE_BUTTON_PITCH_MM = new double[] { 20.49 };

        /// <summary>
        /// Two function pads, sustain then glissando, placed at 226.04 and 226.04 + 20.49 = 246.53
        /// mm.
        /// </summary>
        private byte[] GRAND_SYNTH_FUNCTION_BUTTON_NBR = new byte[] { 2 };
        private double[] GRAND_SYNTH_FUNCTION_BUTTON_BORDER_SIZE_X_MM = new double[] { 226.04 };
        private double[] GRAND_SYNTH_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = new double[] { 76.95 };
        private double[] GRAND_SYNTH_FUNCTION_BUTTON_PITCH_MM = new double[] { 20.49 };

        /// <summary>
        /// 15 white plus 10 black gives 25 keys, which must equal the length of keyTypes and the
        /// number of KEY entries in getMidiStructure.
        /// </summary>
        private byte[] GRAND_SYNTH_WHITE_KEY_NBR = new byte[] { 15 };
        /// <summary>
        /// A white key advances by width plus space, 15.93 + 2.00 = 17.93 mm. The 15th white key
        /// (index 14) starts at 1.5 + 14 * 17.93 = 252.52 and ends at 268.45, inside the 270 mm
        /// module width.
        /// </summary>
        private double[] GRAND_SYNTH_WHITE_KEY_WIDTH_MM = new double[] { 15.93 };
        private double[] GRAND_SYNTH_WHITE_KEY_HEIGHT_MM = new double[] { 72.50 };
        private double[] GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM = new double[] { 1.5 };
        private double[] GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM = new double[] { 1.5 };
        private double[] GRAND_SYNTH_WHITE_KEY_SPACE_SIZE_X_MM = new double[] { 2.00 };
        /// <summary>
        /// Both white touch margins are zero, so a white key's touch area is exactly its drawn
        /// rectangle.
        /// </summary>
        private double[] GRAND_SYNTH_WHITE_KEY_TOUCH_MARGIN_X_MM = new double[] { 0.0 };
        private double[] GRAND_SYNTH_WHITE_KEY_TOUCH_MARGIN_Y_MM = new double[] { 0.0 };

        /// <summary>
        /// Black keys reuse the white key border and spacing for X and only add their own width,
        /// height, top and touch margin.
        /// </summary>
        private byte[] GRAND_SYNTH_BLACK_KEY_NBR = new byte[] { 10 };
        private double[] GRAND_SYNTH_BLACK_KEY_WIDTH_MM = new double[] { 9.30 };
        private double[] GRAND_SYNTH_BLACK_KEY_HEIGHT_MM = new double[] { 35.60 };
        /// <summary>
        /// Black key top; with height 35.60 its bottom is at 73.0 mm, one millimetre above the
        /// white key bottom at 1.5 + 72.50 = 74.0.
        /// </summary>
        private double[] GRAND_SYNTH_BLACK_KEY_BORDER_SIZE_Y_MM = new double[] { 37.40 };
        /// <summary>
        /// Widens each black key's touch area by 1 mm on each side, so a 9.30 mm key accepts
        /// touches over 11.30 mm.
        /// </summary>
        private double[] GRAND_SYNTH_BLACK_KEY_TOUCH_MARGIN_X_MM = new double[] { 1.00 };

        /// <summary>
        /// Strip drawn from X 90.17 to 90.17 + 125.53 = 215.70 mm, between the octave and function
        /// buttons.
        /// </summary>
        private double[] GRAND_SYNTH_STRIP_WIDTH_MM = new double[] { 125.53 };
        private double[] GRAND_SYNTH_STRIP_HEIGHT_MM = new double[] { 10.1 };
        private double[] GRAND_SYNTH_STRIP_BORDER_SIZE_X_MM = new double[] { 90.17 };
        private double[] GRAND_SYNTH_STRIP_BORDER_SIZE_Y_MM = new double[] { 76.95 };
        /// <summary>
        /// The touch area is inset by the background border and, along X, by the touch margin as
        /// well. That gives X 90.17 + 1 + 2 = 93.17, width 125.53 - 2 - 4 = 119.53, Y 77.95 and
        /// height 10.1 - 2 = 8.1.
        /// </summary>
        private double[] GRAND_SYNTH_STRIP_BACKGROUND_BORDER_SIZE_X_MM = new double[] { 1.00 };
        private double[] GRAND_SYNTH_STRIP_BACKGROUND_BORDER_SIZE_Y_MM = new double[] { 1.00 };
        private double[] GRAND_SYNTH_STRIP_TOUCH_MARGIN_X_MM = new double[] { 2.00 };

        private double[] GRAND_SYNTH_BUBBLE_WIDTH_MM = new double[] { 20.00 };
        private double[] GRAND_SYNTH_BUBBLE_HEIGHT_MM = new double[] { 20.00 };
        /// <summary>
        /// Bubble position; its touch area and background are both grown outward from this corner
        /// and the 20 mm size.
        /// </summary>
        private double[] GRAND_SYNTH_BUBBLE_BORDER_SIZE_X_MM = new double[] { 17.40 };
        private double[] GRAND_SYNTH_BUBBLE_BORDER_SIZE_Y_MM = new double[] { 67.55 };
        /// <summary>
        /// Background ring 2 mm larger on each side than the bubble, so 24 mm square, starting at
        /// 15.40, 65.55.
        /// </summary>
        private double[] GRAND_SYNTH_BUBBLE_BACKGROUND_BORDER_SIZE_X_MM = new double[] { 2.00 };
        private double[] GRAND_SYNTH_BUBBLE_BACKGROUND_BORDER_SIZE_Y_MM = new double[] { 2.00 };
        /// <summary>
        /// Touch margin of 3 mm on every side makes the bubble's touch area 26 mm square, starting
        /// at 14.40, 64.55.
        /// </summary>
        private double[] GRAND_SYNTH_BUBBLE_TOUCH_MARGIN_MM = new double[] { 3.0 };

        /// <summary>
        /// Builds nothing: versionIndex, settings and elements stay unset by this class.
        /// </summary>
        public GrandSynth()
        {
        }

        /// <summary>
        /// Searches GRAND_SYNTH_VERSION for the requested version. Because every geometry array is
        /// indexed by versionIndex, this class's initModule only runs once a match is found.
        /// </summary>
        public GrandSynth(int type, int version, int options) : base(type, version, options)
        {
            revision = GRAND_SYNTH_REVISION;
            versionIndex = -1;

            for (int i = 0; i < GRAND_SYNTH_VERSION.Length; i++)
            {
                if (version == GRAND_SYNTH_VERSION[i])
                {
                    versionIndex = i;
                    break;
                }
            }
            // On a match the full keyboard layout and settings are built.
            if (versionIndex != -1)
            {
                initModule();
            }
            else
            {
                // An unknown version marks the module invalid and only runs the base
                // initialisation, so none of this class's settings or elements exist;
                // updateModuleView checks this flag.
                invalid = true;
                base.initModule();
            }
        }

        /// <summary>
        /// Recomputes which settings are editable from the current Glissando and MPE values, then
        /// refreshes each affected setting.
        /// </summary>
        public override void updateModuleView()
        {
            // Settings such as Vibrato and MPE are added only by this class's initModule, which an
            // invalid module never runs, so the method stops before looking them up.
            if (invalid == true)
            {
                return;
            }

            base.updateModuleView();

            // Vibrato control
            Setting vibrato = settings.getSettingWithName("Vibrato");
            Setting vibratoValue = settings.getSettingWithName("VibratoValue");
            // Glissando on forces Vibrato off: the checkbox is cleared as well as disabled, and
            // VibratoValue is disabled too. With Vibrato at 0, getMidiDescription leaves the
            // VALUE_X entry out of the init script.
            if (settings.getIntValueOfSetting("Glissando") == 1)
            {
                vibrato.disabled = true;
                vibrato.intValue = 0;
                vibratoValue.disabled = true;
            }
            else
            {
                vibrato.disabled = false;
                vibratoValue.disabled = false;
            }
            // Each setting is refreshed after its flags change so the new state is shown.
            vibrato.update();
            vibratoValue.update();

            // MPE channels
            Setting mpeChannels = settings.getSettingWithName("MpeChannels");
            // The MPE channel range can only be edited while MPE is on.
            if (settings.getIntValueOfSetting("MPE") == 0)
            {
                mpeChannels.disabled = true;
            }
            else
            {
                mpeChannels.disabled = false;
            }
            mpeChannels.update();

            // Channels
            foreach (Element e in elementList)
            {
                // Every element is looked up for all nine channel settings; each is null-checked
                // before use because not every element carries every one of them.
                Setting channel = e.settings.getSettingWithName("Channel");
                Setting noteChannel = e.settings.getSettingWithName("NoteChannel");
                Setting ccChannel = e.settings.getSettingWithName("CCChannel");
                Setting pcChannel = e.settings.getSettingWithName("PCChannel");
                Setting pitchbendChannel = e.settings.getSettingWithName("PitchbendChannel");
                Setting scriptChannel = e.settings.getSettingWithName("ScriptChannel");
                Setting channelX = e.settings.getSettingWithName("ChannelX");
                Setting channelY = e.settings.getSettingWithName("ChannelY");
                Setting channelZ = e.settings.getSettingWithName("ChannelZ");

                // With MPE on, every per-element channel picker is disabled; with MPE off they are
                // all re-enabled.
                if (settings.getIntValueOfSetting("MPE") == 1)
                {
                    if (channel != null) channel.disabled = true;
                    if (noteChannel != null) noteChannel.disabled = true;
                    if (ccChannel != null) ccChannel.disabled = true;
                    if (pcChannel != null) pcChannel.disabled = true;
                    if (pitchbendChannel != null) pitchbendChannel.disabled = true;
                    if (scriptChannel != null) scriptChannel.disabled = true;
                    if (channelX != null) channelX.disabled = true;
                    if (channelY != null) channelY.disabled = true;
                    if (channelZ != null) channelZ.disabled = true;
                }
                else
                {
                    if (channel != null) channel.disabled = false;
                    if (noteChannel != null) noteChannel.disabled = false;
                    if (ccChannel != null) ccChannel.disabled = false;
                    if (pcChannel != null) pcChannel.disabled = false;
                    if (pitchbendChannel != null) pitchbendChannel.disabled = false;
                    if (scriptChannel != null) scriptChannel.disabled = false;
                    if (channelX != null) channelX.disabled = false;
                    if (channelY != null) channelY.disabled = false;
                    if (channelZ != null) channelZ.disabled = false;
                }

                if (channel != null) channel.update();
                if (noteChannel != null) noteChannel.update();
                if (ccChannel != null) ccChannel.update();
                if (pcChannel != null) pcChannel.update();
                if (pitchbendChannel != null) pitchbendChannel.update();
                if (scriptChannel != null) scriptChannel.update();
                if (channelX != null) channelX.update();
                if (channelY != null) channelY.update();
                if (channelZ != null) channelZ.update();
            }
        }

        /// <summary>
        /// The base handler always runs first. Only MPE and Glissando trigger a view refresh
        /// because they are the two module values updateModuleView reads.
        /// </summary>
        public override void settingDidChange(Setting setting)
        {
            base.settingDidChange(setting);

            if (setting.dictionary["Name"].Equals("MPE"))
            {
                updateModuleView();
                return;
            }
            else if (setting.dictionary["Name"].Equals("Glissando"))
            {
                updateModuleView();
                return;
            }
        }

        /// <summary>
        /// Copies the shared settings into all elements, serializes through the base class, and
        /// then rewrites the instrument header. Returns null when there is no ALL_KEYS element or
        /// the base call yields null. The OCTAVE- and OCTAVE+ buttons get a fixed script pairing
        /// the VALUE_Z parameter with -12 or +12.
        /// </summary>
        public override byte[] getMidiDescription()
        {
            Element allKeys = null;

            // Get "ALL_KEYS" element
            foreach (Element e in elementList)
            {
                // A prefix match finds ALL_KEYS; loadMidiData uses an exact name match for the
                // same lookup.
                if (e.name.IndexOf("ALL_KEYS") == 0)
                {
                    allKeys = e;
                    break;
                }
            }
            // Error checking
            if (allKeys == null) return null;

            // Get note values of "ALL_KEYS" element
            int firstNote = allKeys.settings.getIntValueOfSetting("Note");
            int channel = allKeys.settings.getIntValueOfSetting("Channel");
            int minDynamic = (int) allKeys.settings.getMinValueOfSetting("NoteVelocity");
            int maxDynamic = (int) allKeys.settings.getMaxValueOfSetting("NoteVelocity");
            int yControlEnable = allKeys.settings.getIntValueOfSetting("YControlEnable");

            // Update all elements
            foreach (Element e in elementList)
            {
                // The "KEY" prefix matches KEY1 to KEY25 but not ALL_KEYS, which starts with
                // "ALL".
                if (e.name.IndexOf("KEY") == 0)
                {
                    // The digits after "KEY" give the key's offset. KEY1 plays firstNote itself
                    // and KEY25 plays firstNote + 24, so with the default 48 that is 72.
                    int noteShift = int.Parse(e.name.Substring(3));

                    // Key midiOptions is 128 with Glissando on and 0 otherwise; the glissando
                    // function pad's script uses the same 128 with the OPTIONS parameter.
                    if (settings.getIntValueOfSetting("Glissando") == 1)
                    {
                        e.midiOptions = 128;
                    }
                    else
                    {
                        e.midiOptions = 0;
                    }
                    e.settings.setIntValueOfSetting("Note", firstNote + noteShift - 1);
                    e.settings.setIntValueOfSetting("NoteChannel", channel);
                    e.settings.setMinValueOfSetting("NoteVelocity", minDynamic);
                    e.settings.setMaxValueOfSetting("NoteVelocity", maxDynamic);
                    e.settings.setIntValueOfSetting("YControlEnable", yControlEnable);

                    // The Low or High choice selects the key dynamic constant. loadMidiData
                    // reverses this by comparing KEY1's maximum with DYNAMIC_KEY_LOW, so any value
                    // other than Low is written as High.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                        e.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_KEY_LOW);
                    else
                        e.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_KEY_HIGH);
                }
                else if (e.name.IndexOf("GLISSANDO") == 0)
                {
                    // The glide element's pitch range follows the GlissandoRange combobox value.
                    e.settings.setIntValueOfSetting("PitchRange", settings.getIntValueOfSetting("GlissandoRange"));
                }
                else if (e.name.IndexOf("BUTTON") == 0)
                {
                    // BUTTON1 and BUTTON2 get the pad dynamic constant and the module's aftertouch
                    // type.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                        e.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_LOW);
                    else
                        e.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_HIGH);

                    e.settings.setValueOfSetting("AftertouchType", settings.getValueOfSetting("AftertouchType"));
                }
                else if (e.name.IndexOf("BUBBLE") == 0)
                {
                    // The bubble gets its own scaler constant for the same Low/High choice.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low"))
                        e.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_SCALER_LOW);
                    else
                        e.settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_SCALER_HIGH);
                }
                else if (e.name.IndexOf("OCTAVE-") == 0)
                {
                    (e as ElementButton).script = "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() +
                        "-" + 12.ToString() + ";";
                }
                else if (e.name.IndexOf("OCTAVE+") == 0)
                {
                    (e as ElementButton).script = "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() +
                        "+" + 12.ToString() + ";";
                }
                else if (e.name.IndexOf("INIT_SCRIPT") == 0)
                {
                    // Builds the init script as semicolon-terminated entries: a target, '.', a
                    // numeric parameter id, a one-character operator and a decimal value.
                    // loadMidiData parses exactly this shape back, so any change here needs a
                    // matching change in its parser.
                    ElementScript ele = e as ElementScript;

                    String scrStr = "";
                    // The slider's maximum, not its current value, is written as LIMIT_X.
                    // loadMidiData restores it with setMaxValueOfSetting.
                    int val = (int) settings.getMaxValueOfSetting("VibratoValue");
                    scrStr += "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X).ToString()
                        + "=" + val.ToString() + ";";
                    // YControl and YControlOrigin come from ALL_KEYS, not from the module
                    // settings.
                    val = allKeys.settings.getIntValueOfSetting("YControl");
                    scrStr += "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y).ToString()
                        + "=" + val.ToString() + ";";
                    val = allKeys.settings.getIntValueOfSetting("YControlOrigin");
                    scrStr += "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_Y).ToString()
                        + "=" + val.ToString() + ";";
                    // VALUE_X is written only when Vibrato is on. loadMidiData resets Vibrato to 0
                    // before parsing, so a missing entry reads back as off.
                    if (settings.getIntValueOfSetting("Vibrato") == 1)
                    {
                        scrStr += "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X).ToString()
                            + "=1;";
                    }

                    // An aftertouch entry uses the '^1' operator and value, with the parameter
                    // chosen by AftertouchType; any type other than Polyphonic is written as
                    // channel aftertouch.
                    if (settings.getIntValueOfSetting("Aftertouch") == 1)
                    {
                        if (settings.getValueOfSetting("AftertouchType").Equals("Polyphonic"))
                        {
                            scrStr += "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH).ToString()
                                + "^1;";
                        }
                        else
                        {
                            scrStr += "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH).ToString()
                                + "^1;";
                        }
                    }

                    // The glissando entry is always written, as =1 or =0, using the "c" target
                    // with VALUE_Z on both sides of the dot. The loader reads the value after the
                    // dot's id into Glissando.
                    if (settings.getIntValueOfSetting("Glissando") == 1)
                    {
                        scrStr += "c" + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString()
                            + "." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() + "=1;";
                    }
                    else
                    {
                        scrStr += "c" + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString()
                            + "." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() + "=0;";
                    }

                    // Replaces any previous script on the element, so repeated calls do not
                    // accumulate entries.
                    ele.script = scrStr;
                }
            }

            // The base serialization runs after all the element updates above, so it works on the
            // updated element settings.
            byte[] returnData = base.getMidiDescription();
            if (returnData == null) return null;

            // Reads the header struct from the start of the returned bytes so its fields can be
            // overwritten with this module's type, version, revision and options.
            MidiObject.InstrumentData midiData = (MidiObject.InstrumentData) MidiObject.structureAt(returnData, 0, typeof(MidiObject.InstrumentData));
            midiData.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_GRAND_SYNTH;
            midiData.instrumentHeader.midiHeader.version = GRAND_SYNTH_VERSION[versionIndex];
            midiData.revision = GRAND_SYNTH_REVISION;
            midiData.instrumentHeader.color = (byte) color;
            // Options start from moduleOptions, and the MPE bits below are ORed on top.
            midiData.options = (byte) moduleOptions;
            midiData.tagPosition = (byte) tagPosition;

            // MPE configuration
            if (settings.getIntValueOfSetting("MPE") == 1)
            {
                midiData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE;
                // "1-16" sets neither BEGIN nor END; loadMidiData maps that case back to "1-16".
                if (settings.getValueOfSetting("MpeChannels").Equals("1-8"))
                {
                    midiData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN;
                }
                else if (settings.getValueOfSetting("MpeChannels").Equals("9-16"))
                {
                    midiData.options |= (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END;
                }
            }

            // The edited struct is marshalled into temporary unmanaged memory and its bytes are
            // copied over the head of returnData. The memory is freed afterwards, and bytes past
            // the struct size are left as the base produced them.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(midiData, ptr, true);
            Marshal.Copy(ptr, returnData, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(ptr);

            return returnData;
        }

        /// <summary>
        /// Restores module settings from serialized data after the base load. Returns the base's
        /// consumed size, or 0 when the base load fails or no ALL_KEYS element exists.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            int midiDataSize = base.loadMidiData(midiData, offset);
            if (midiDataSize == 0) return 0;

            // The header is read at the caller's offset, the same place the base load started.
            MidiObject.InstrumentData headerData = (MidiObject.InstrumentData) MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));

            // Module configuration
            if ((headerData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE) != 0)
            {
                settings.setIntValueOfSetting("MPE", 1);
                // BEGIN is tested before END, so data with both bits set loads as "1-8".
                if ((headerData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN) != 0)
                {
                    settings.setValueOfSetting("MpeChannels", "1-8");
                }
                else if ((headerData.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END) != 0)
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
                // With MPE off, MpeChannels keeps whatever value it already had.
                settings.setIntValueOfSetting("MPE", 0);
            }

            Element allKeys = null;

            // Get "ALL_KEYS" element
            foreach (Element e in elementList)
            {
                if (e.name.Equals("ALL_KEYS"))
                {
                    allKeys = e;
                    break;
                }
            }
            // Error checking
            if (allKeys == null) return 0;

            // Glissando is cleared before the element pass so that only a VALUE_Z entry in the
            // init script can turn it back on.
            settings.setIntValueOfSetting("Glissando", 0);

            // Update all elements
            foreach (Element e in elementList)
            {
                // Only KEY1 is read because getMidiDescription writes the same shared values into
                // every key. Since KEY1's note equals firstNote, copying it restores the First
                // note setting directly.
                if (e.name.Equals("KEY1"))
                {
                    if (e.settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_KEY_LOW)
                    {
                        settings.setValueOfSetting("Dynamic", "Low");
                    }
                    else
                    {
                        settings.setValueOfSetting("Dynamic", "High");
                    }

                    allKeys.settings.setIntValueOfSetting("Note", e.settings.getIntValueOfSetting("Note"));
                    allKeys.settings.setIntValueOfSetting("Channel", e.settings.getIntValueOfSetting("NoteChannel"));
                    allKeys.settings.setMinValueOfSetting("NoteVelocity", e.settings.getMinValueOfSetting("NoteVelocity"));
                    allKeys.settings.setMaxValueOfSetting("NoteVelocity", e.settings.getMaxValueOfSetting("NoteVelocity"));
                    allKeys.settings.setIntValueOfSetting("YControlEnable", e.settings.getIntValueOfSetting("YControlEnable"));
                }
                else if (e.name.IndexOf("GLISSANDO") == 0)
                {
                    // Restores the combobox from the glide element's pitch range, mirroring what
                    // getMidiDescription writes.
                    settings.setIntValueOfSetting("GlissandoRange", e.settings.getIntValueOfSetting("PitchRange"));
                }
                else if (e.name.Equals("INIT_SCRIPT"))
                {
                    ElementScript ele = e as ElementScript;

                    // Vibrato and Aftertouch are reset so entries missing from the script load as
                    // off. AftertouchType is not reset and keeps its previous value when no
                    // aftertouch entry is present.
                    settings.setIntValueOfSetting("Vibrato", 0);
                    settings.setIntValueOfSetting("Aftertouch", 0);

                    // Walks the script's UTF-8 bytes, bounded by the string's character count. An
                    // empty script skips the loop and leaves only the resets above.
                    String str = ele.script;
                    byte[] utfData = Encoding.UTF8.GetBytes(str);
                    int i = 0, n = 0;

                    // Each pass of this loop consumes one semicolon-terminated entry.
                    while (i < str.Length)
                    {
                        n = 0;
                        // Skips the target up to the '.', then the increment steps past it. For
                        // "c<Z>.<Z>=1;" the scan stops at the first dot, so the id read is the one
                        // after it.
                        while (i < str.Length)
                        {
                            if (utfData[i] == '.')
                                break;
                            i++;
                        }
                        i++;

                        // Accumulates the parameter id from the digits that follow the dot,
                        // stopping at the first non-digit, which is the operator.
                        while (i < str.Length)
                        {
                            if (utfData[i] < '0' || utfData[i] > '9')
                                break;
                            n *= 10;
                            n += (utfData[i] - '0');
                            i++;
                        }

                        int val = 0;
                        // Cases that carry a value step over the one-character operator with i++
                        // and then read unsigned decimal digits. The VALUE_X and aftertouch cases
                        // use only the entry's presence.
                        switch (n)
                        {
                            case (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X:
                                // For "=1024" the digits give val 1, 10, 102 and then 1024, which
                                // becomes VibratoValue's maximum.
                                i++;
                                while (i < str.Length)
                                {
                                    if (utfData[i] < '0' || utfData[i] > '9')
                                        break;
                                    val *= 10;
                                    val += (utfData[i] - '0');
                                    i++;
                                }
                                settings.setMaxValueOfSetting("VibratoValue", val);
                                break;

                            case (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X:
                                settings.setIntValueOfSetting("Vibrato", 1);
                                break;

                            case (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_Y:
                                i++;
                                while (i < str.Length)
                                {
                                    if (utfData[i] < '0' || utfData[i] > '9')
                                        break;
                                    val *= 10;
                                    val += (utfData[i] - '0');
                                    i++;
                                }
                                allKeys.settings.setIntValueOfSetting("YControlOrigin", val);
                                break;

                            case (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y:
                                i++;
                                while (i < str.Length)
                                {
                                    if (utfData[i] < '0' || utfData[i] > '9')
                                        break;
                                    val *= 10;
                                    val += (utfData[i] - '0');
                                    i++;
                                }

                                allKeys.settings.setIntValueOfSetting("YControl", val);
                                break;

                            // The glissando entry's value, 1 or 0 as written by
                            // getMidiDescription, goes straight into the Glissando checkbox.
                            case (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z:
                                i++;
                                while (i < str.Length)
                                {
                                    if (utfData[i] < '0' || utfData[i] > '9')
                                        break;
                                    val *= 10;
                                    val += (utfData[i] - '0');
                                    i++;
                                }
                                settings.setIntValueOfSetting("Glissando", val);
                                break;

                            case (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH:
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Polyphonic");
                                break;
                            case (int) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH:
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Channel");
                                break;

                            // Unknown parameter ids are ignored; the scan below still skips to the
                            // end of their entry.
                            default:
                                break;
                        }

                        // Skips any remaining characters up to ';' and then past it, so the next
                        // pass starts at the next entry's target.
                        while (i < str.Length)
                        {
                            if (utfData[i] == ';')
                                break;
                            i++;
                        }
                        i++;
                    }
                }
            }

            return midiDataSize;
        }

        /// <summary>
        /// Restricted users get a palette of only Green; full privileges get six colours. The
        /// setting's values are colour ids as strings and its fields are the colour names.
        /// initModule calls this right after adding the Color setting.
        /// </summary>
        public override void setFullPrivileges(bool value)
        {
            // Restricted user
            string[] colors = { "Green" };

            // Full color palette
            string[] colors2 = { "Blue", "Red", "Purple", "Yellow", "Pink", "Green" };

            _fullPrivileges = value;

            if (_fullPrivileges == true)
            {
                List<string> stringArray = new List<string>();
                foreach (string str in colors2)
                {
                    String s = Utils.stringFromInteger(getColorIdWithName(str));
                    stringArray.Add(s);
                }
                settings.setValuesOfSetting("Color", stringArray.ToArray(), colors2);
            }
            else
            {
                List<string> stringArray = new List<string>();
                foreach (string str in colors)
                {
                    String s = Utils.stringFromInteger(getColorIdWithName(str));
                    stringArray.Add(s);
                }
                settings.setValuesOfSetting("Color", stringArray.ToArray(), colors);
            }
        }

        #region Enum

        /// <summary>
        /// Shape of each of the 25 keys, used by initModule to choose layer, radius and geometry.
        /// </summary>
        enum KEY_TYPE
        {
            WHITE_KEY = 0,
            BLACK_KEY,
        }

        #endregion

        public override String title
        {
            get
            {
                return "Pro Grand Clavier";
            }
        }

        /// <summary>
        /// Three slots; initModule derives the module width as slotNbr * 90.0 = 270 mm for the
        /// ALL_KEYS and glide rectangles.
        /// </summary>
        public override int slotNbr
        {
            get
            {
                return 3;
            }
        }

        public override String summary
        {
            get
            {
                return "The Grand Clavier has 25 expressive keys to subtly play any type of digital instruments. " +
                "The Glissando mode allows continuous pitch-bend between notes and open the door to microtonal interpretation.";
            }
        }

        /// <summary>
        /// Green is the default and also the only colour a restricted user can choose.
        /// </summary>
        public override int defaultColor
        {
            get
            {
                return getColorIdWithName("Green");
            }
        }

        /// <summary>
        /// Lists the 33 serialized elements in order. initModule names each element from entry
        /// elementId - 1, so elements must be created in exactly this order. A new array is built
        /// on every call.
        /// </summary>
        protected override MidiStructureComponent[] getMidiStructure()
        {
            MidiStructureComponent[] structure = {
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
            new MidiStructureComponent(2, "KEY21"),
            new MidiStructureComponent(2, "KEY22"),
            new MidiStructureComponent(2, "KEY23"),
            new MidiStructureComponent(2, "KEY24"),
            new MidiStructureComponent(2, "KEY25"),
            new MidiStructureComponent(14, "GLISSANDO"),
            new MidiStructureComponent(4, "OCTAVE-"),
            new MidiStructureComponent(4, "OCTAVE+"),
            new MidiStructureComponent(2, "BUTTON1"),
            new MidiStructureComponent(2, "BUTTON2"),
            new MidiStructureComponent(7, "BUBBLE"),
            new MidiStructureComponent(3, "STRIP"),
            new MidiStructureComponent(9, "INIT_SCRIPT"),
        };
            return structure;
        }

        /// <summary>
        /// Builds all settings and elements. The call order sets each element's id through
        /// subIndex, and ALL_KEYS is the only element created outside the getMidiStructure
        /// sequence.
        /// </summary>
        protected override void initModule()
        {
            // Default channels
            int firstNote = 48; // C2
            // Channel 12 is the default shared by keys, pads, bubble and strip; the function pads'
            // script channels are 12 and 13.
            int channel = 12;
            int buttonNote = 0;
            int buttonCC = 0;
            int buttonPC = 0;
            // Used as the ALL_KEYS YControl value. The bubble's own controls come from xAreaCC
            // instead.
            int bubbleControlChange = 74;
            int stripCC = 4;
            // Post-incremented once per bubble axis, so X, Y and Z get controls 1, 2 and 3.
            int xAreaCC = 1;

            // Constants
            string[] aftertouchTypes = { "Polyphonic", "Channel" };
            // Display fields and edit values are parallel arrays, so "48 - C2" pairs with "48",
            // the default firstNote.
            string[] firstNoteValues = { "0 - C-2", "12 - C-1", "24 - C0", "36 - C1", "48 - C2", "60 - C3", "72 - C4", "84 - C5", "96 - C6" };
            string[] firstNoteEditValues = { "0", "12", "24", "36", "48", "60", "72", "84", "96" };
            // Parallel to glissandoRangeValues; the default "24" matches the glide element's
            // initial pitch range.
            string[] glissandoRangeEditValues = { "2", "3", "4", "5", "7", "12", "24", "48", "96" };
            string[] glissandoRangeValues = { "2 semitones", "3 semitones", "4 semitones", "5 semitones", "7 semitones", "12 semitones", "24 semitones", "48 semitones", "96 semitones" };
            string[] dynamics = { "Low", "High" };
            string[] mpeChannels = { "1-16", "1-8", "9-16" };

            Setting setting;

            // Create a setting to store the possible colors
            setting = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            // Added with a placeholder palette so that setFullPrivileges, called next, has a Color
            // setting whose lists it can replace.
            settings.addSetting(setting);

            // Update the UI with the correct palette
            setFullPrivileges(fullPrivileges);

            // Module settings (pages)
            setting = new SettingCellCheckbox("ReadOnly", "Locked", 0);
            settings.addSetting(setting);
            setting = new SettingCellCheckbox("Vibrato", "Vibrato", 0);
            settings.addSetting(setting);
            // Glissando, Aftertouch and MPE start enabled; Vibrato and Locked start off.
            setting = new SettingCellCheckbox("Glissando", "Glissando", 1);
            settings.addSetting(setting);
            setting = new SettingCellCheckbox("Aftertouch", "Aftertouch", 1);
            settings.addSetting(setting);
            setting = new SettingCellCheckbox("MPE", "MPE", 1);
            settings.addSetting(setting);

            // Advanced settings category
            Setting cellCategory = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(cellCategory);
            setting = new SettingCellCombobox("Dynamic", "Pressure range", dynamics, dynamics, "Low");
            cellCategory.addSetting(setting);
            setting = new SettingCellCombobox("MpeChannels", "MPE Channels", mpeChannels, mpeChannels, "1-16");
            cellCategory.addSetting(setting);
            setting = new SettingCellSlider("VibratoValue", "Vibrato", 8192, 1024);
            cellCategory.addSetting(setting);
            setting = new SettingCellCombobox("GlissandoRange", "Glissando", glissandoRangeValues, glissandoRangeEditValues, "24");
            cellCategory.addSetting(setting);
            setting = new SettingCellCombobox("AftertouchType", "Aftertouch", aftertouchTypes, aftertouchTypes, "Polyphonic");
            cellCategory.addSetting(setting);

            // Keys
            int subIndex = 1;
            int index = 0;
            KEY_TYPE[] keyTypes = {
            KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY,
            KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY,
            KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY,
            KEY_TYPE.WHITE_KEY, KEY_TYPE.BLACK_KEY, KEY_TYPE.WHITE_KEY, KEY_TYPE.WHITE_KEY,
            };
            // Runs 25 times, reading keyTypes[i] to choose each key's shape.
            for (int i = 0; i < GRAND_SYNTH_WHITE_KEY_NBR[versionIndex] + GRAND_SYNTH_BLACK_KEY_NBR[versionIndex]; i++)
            {
                PadOptions pad = new PadOptions();
                // Note 0 is only a starting value; getMidiDescription assigns each key firstNote
                // plus its offset.
                pad.function.value = "Note";
                pad.note.value = 0;
                ElementPad ele = new ElementPad(pad);
                // Keys are marked noBackup and disabled. Their shared settings are edited through
                // ALL_KEYS and pushed into them at serialization.
                ele.noBackup = true;
                ele.name = getMidiStructure()[subIndex - 1].name;
                ele.elementId = subIndex++;
                // White keys sit on layer 2 with X = 1.5 + index * 17.93, so index 0 starts at 1.5
                // and index 1 at 19.43.
                if (keyTypes[i] == KEY_TYPE.WHITE_KEY)
                {
                    ele.layerNbr = 2;
                    ele.radiusMM = 3.0;
                    ele.dimensionMM = new Rect()
                    {
                        X = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] +
                            (index * (GRAND_SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + GRAND_SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])),
                        Y = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                        Width = GRAND_SYNTH_WHITE_KEY_WIDTH_MM[versionIndex],
                        Height = GRAND_SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex]
                    };
                    ele.touchAreaMM = new Rect()
                    {
                        X = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] +
                        (index * (GRAND_SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + GRAND_SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])) +
                        GRAND_SYNTH_WHITE_KEY_TOUCH_MARGIN_X_MM[versionIndex],
                        Y = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                        Width = GRAND_SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] - 2.0 * GRAND_SYNTH_WHITE_KEY_TOUCH_MARGIN_X_MM[versionIndex],
                        Height = GRAND_SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex] - GRAND_SYNTH_WHITE_KEY_TOUCH_MARGIN_Y_MM[versionIndex]
                    };
                    ele.isColorizable = false;
                    // index advances only for white keys, so a black key sees how many white keys
                    // lie to its left.
                    index++;
                }
                else
                {
                    // Black keys sit on layer 3, above the white keys on layer 2.
                    ele.layerNbr = 3;
                    ele.radiusMM = 1.5;
                    // Centres the black key on the gap before the current white position. For the
                    // first black key, index is 1, so X = 1.5 + 17.93 - (4.65 + 1.0) = 13.78 and
                    // the key spans 13.78 to 23.08, centred on the gap between 17.43 and 19.43.
                    ele.dimensionMM = new Rect()
                    {
                        X = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] +
                            (index * (GRAND_SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + GRAND_SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])) -
                            (GRAND_SYNTH_BLACK_KEY_WIDTH_MM[versionIndex] / 2.0 + GRAND_SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex] / 2.0),
                        Y = GRAND_SYNTH_BLACK_KEY_BORDER_SIZE_Y_MM[versionIndex],
                        Width = GRAND_SYNTH_BLACK_KEY_WIDTH_MM[versionIndex],
                        Height = GRAND_SYNTH_BLACK_KEY_HEIGHT_MM[versionIndex]
                    };
                    // The same X minus the 1 mm margin, so the first black key accepts touches
                    // from 12.78 over 11.30 mm.
                    ele.touchAreaMM = new Rect()
                    {
                        X = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] +
                            (index * (GRAND_SYNTH_WHITE_KEY_WIDTH_MM[versionIndex] + GRAND_SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])) -
                            (GRAND_SYNTH_BLACK_KEY_WIDTH_MM[versionIndex] / 2.0 + GRAND_SYNTH_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex] / 2.0) -
                            GRAND_SYNTH_BLACK_KEY_TOUCH_MARGIN_X_MM[versionIndex],
                        Y = GRAND_SYNTH_BLACK_KEY_BORDER_SIZE_Y_MM[versionIndex],
                        Width = GRAND_SYNTH_BLACK_KEY_WIDTH_MM[versionIndex] + 2.0 * GRAND_SYNTH_BLACK_KEY_TOUCH_MARGIN_X_MM[versionIndex],
                        Height = GRAND_SYNTH_BLACK_KEY_HEIGHT_MM[versionIndex]
                    };
                    ele.isColorizable = true;
                }
                ele.z = 0;
                ele.depth = 40;
                ele.disabled = true;
                addElement(ele);
            }

            // First key and glissando element
            ElementKey keys = new ElementKey(new KeyOptions()
            {
                channel = { value = channel },
                note = { value = firstNote },
                noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 50, valueMax = 127 },
                yControlEnable = { value = 1 },
                yControl = { value = bubbleControlChange },
                yControlOrigin = { value = 64 },
            })
            {
                // ALL_KEYS takes no structure entry and no elementId, and is invisible and noMidi.
                // It holds the key settings the user edits, which getMidiDescription copies into
                // every key. Its width is 270 - 3 = 267 mm.
                name = "ALL_KEYS",
                radiusMM = 3.0,
                dimensionMM = new Rect()
                {
                    X = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex],
                    Y = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                    Width = (slotNbr * 90.0) - 2.0 * GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex],
                    Height = GRAND_SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex],
                },
                isColorizable = false,
                invisible = true,
                noMidi = true,
            };
            addElement(keys);
            // Apply edit values
            Setting noteSelection = keys.settings.getSettingWithName("Note");
            noteSelection.dictionary["Title"] = "First note";
            noteSelection.dictionary["Values"] = firstNoteEditValues;
            noteSelection.dictionary["Fields"] = firstNoteValues;
            // The glide covers all 25 pads, listed by their numbers "1" to "25", with a starting
            // pitch range of 24.
            GlideOptions opts = new GlideOptions();
            opts.pitchRange.value = 24;
            opts.elementNbr.value = GRAND_SYNTH_WHITE_KEY_NBR[versionIndex] + GRAND_SYNTH_BLACK_KEY_NBR[versionIndex];
            opts.elementType.value = (int)Element.ELEMENTS.ELEMENT_PAD;
            List<object> keyListValue = new List<object>();
            for (int i = 0; i < GRAND_SYNTH_WHITE_KEY_NBR[versionIndex] + GRAND_SYNTH_BLACK_KEY_NBR[versionIndex]; i++)
            {
                keyListValue.Add((i + 1).ToString());
            }
            opts.elementList.values = keyListValue;
            // Takes the GLISSANDO entry and id 26. It spans X 0.75 to 269.25 over the full key
            // height and is invisible and disabled.
            ElementGlide glide = new ElementGlide(opts)
            {
                name = getMidiStructure()[subIndex - 1].name,
                elementId = subIndex++,
                layerNbr = 4,
                z = 0,
                depth = 40,
                dimensionMM = new Rect()
                {
                    X = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] / 2.0,
                    Y = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                    Width = (slotNbr * 90.0) - GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex],
                    Height = GRAND_SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex],
                },
                touchAreaMM = new Rect()
                {
                    X = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] / 2.0,
                    Y = GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                    Width = (slotNbr * 90.0) - GRAND_SYNTH_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex],
                    Height = GRAND_SYNTH_WHITE_KEY_HEIGHT_MM[versionIndex],
                },
                isColorizable = false,
                invisible = true,
                disabled = true,
            };
            addElement(glide);

            // Octave control
            for (int i = 0; i < GRAND_SYNTH_OCTAVE_BUTTON_NBR[versionIndex]; i++)
            {
                ElementButton ele = new ElementButton(null);
                ele.name = getMidiStructure()[subIndex - 1].name;
                ele.elementId = subIndex++;
                ele.layerNbr = 1;
                ele.z = 0;
                ele.depth = 40;
                ele.dimensionMM = new Rect()
                {
                    X = GRAND_SYNTH_OCTAVE_BUTTON_BORDER_SIZE_X_MM[versionIndex] +
                    (i * GRAND_SYNTH_OCTAVE_BUTTON_PITCH_MM[versionIndex]),
                    Y = GRAND_SYNTH_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex],
                    Width = GRAND_SYNTH_BUTTON_WIDTH_MM[versionIndex],
                    Height = GRAND_SYNTH_BUTTON_HEIGHT_MM[versionIndex],
                };
                // The touch area is the drawn rectangle, with no margin.
                ele.touchAreaMM = ele.dimensionMM;
                ele.radiusMM = 3.0;
                ele.isColorizable = true;
                ele.noBackup = true;
                ele.disabled = true;
                addElement(ele);

                // Draws the glyph as background bars centred on the button: one 6 x 1.5 bar for
                // minus, or an added 1.5 x 6 bar for plus. For button 0 the bar sits at X 49.25 +
                // 5.05 - 3.0 = 51.30 and Y 76.95 + 5.05 - 0.75 = 81.25.
                Element secondary = new Element();
                Rect rect;
                if (i == 0)
                {
                    rect = new Rect() { Width = 6.0, Height = 1.5 };
                    rect.X = ele.dimensionMM.X + (ele.dimensionMM.Size.Width / 2.0) - (rect.Size.Width / 2.0);
                    rect.Y = ele.dimensionMM.Y + (ele.dimensionMM.Size.Height / 2.0) - (rect.Size.Height / 2.0);
                    secondary.dimensionMM = rect;
                    secondary.radiusMM = 1.0;
                    secondary.layerNbr = 2;
                    secondary.isColorizable = false;
                    addBackgroundElement(secondary);
                }
                else
                {
                    rect = new Rect() { Width = 1.5, Height = 6.0 };
                    rect.X = ele.dimensionMM.X + (ele.dimensionMM.Size.Width / 2.0) - (rect.Size.Width / 2.0);
                    rect.Y = ele.dimensionMM.Y + (ele.dimensionMM.Size.Height / 2.0) - (rect.Size.Height / 2.0);
                    secondary.dimensionMM = rect;
                    secondary.radiusMM = 1.0;
                    secondary.layerNbr = 2;
                    secondary.isColorizable = false;
                    addBackgroundElement(secondary);

                    secondary = new Element();
                    rect = new Rect() { Width = 6.0, Height = 1.5 };
                    rect.X = ele.dimensionMM.X + (ele.dimensionMM.Size.Width / 2.0) - (rect.Size.Width / 2.0);
                    rect.Y = ele.dimensionMM.Y + (ele.dimensionMM.Size.Height / 2.0) - (rect.Size.Height / 2.0);
                    secondary.dimensionMM = rect;
                    secondary.radiusMM = 1.0;
                    secondary.layerNbr = 2;
                    secondary.isColorizable = false;
                    addBackgroundElement(secondary);
                }
            }

            // Sustain and Glissando functions
            for (int i = 0; i < GRAND_SYNTH_FUNCTION_BUTTON_NBR[versionIndex]; i++)
            {
                PadOptions opt = new PadOptions();
                if (i == 0)
                {
                    opt.function.value = "Sustain on/off";
                }
                else if (i == 1)
                {
                    opt.function.value = "Glissando on/off";
                }
                // Post-increments give the two pads note, CC and program values of 0 and 1.
                opt.note.value = buttonNote++;
                opt.noteChannel.value = channel;
                opt.noteVelocity.limitMin = 1;
                opt.noteVelocity.limitMax = 127;
                opt.noteVelocity.valueMin = 127;
                opt.noteVelocity.valueMax = 127;
                opt.noteVelocity.enable = false;
                opt.cc.value = buttonCC++;
                opt.ccChannel.value = channel;
                opt.ccRange.limitMin = 0;
                opt.ccRange.limitMax = 127;
                opt.ccRange.valueMin = 0;
                opt.ccRange.valueMax = 127;
                opt.ccDirection.value = "Natural";
                opt.pc.value = buttonPC++;
                opt.pcChannel.value = channel;
                opt.pitchbendChannel.value = channel;
                opt.pitchbendRange.limitMax = 8192;
                opt.pitchbendRange.valueMax = 8192;
                opt.pitchbendDirection.value = "Up";
                opt.scriptTarget.value = "l{2,3}";
                opt.scriptChannel.enable = true;
                // i % 2 gives script channel 12 for the sustain pad and 13 for the glissando pad.
                opt.scriptChannelValue.value = channel + (i % 2);
                opt.scriptVibrato.enable = true;
                opt.scriptSustain.enable = true;
                opt.scriptPolyAftertouch.enable = true;
                opt.scriptChannelAftertouch.enable = true;
                opt.scriptYControl.enable = true;
                // The OPTIONS entry uses the same 128 that getMidiDescription puts into key
                // midiOptions for glissando. The "c" entry has the same VALUE_Z form as the init
                // script's glissando entry.
                opt.scriptGlissando.value = "l{2,3}." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_OPTIONS).ToString() + "^" + 128.ToString() + ";" +
                    "c" + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() + "." + ((byte) MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() + "^1;";
                ElementPad ele = new ElementPad(opt);
                ele.name = getMidiStructure()[subIndex - 1].name;
                ele.elementId = subIndex++;
                ele.layerNbr = 1;
                ele.z = 0;
                ele.depth = 40;
                // Y reuses the octave row's Y, which equals the function row's 76.95. Both width
                // and height come from the button height.
                ele.dimensionMM = new Rect()
                {
                    X = GRAND_SYNTH_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex] +
                        (i * GRAND_SYNTH_FUNCTION_BUTTON_PITCH_MM[versionIndex]),
                    Y = GRAND_SYNTH_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex],
                    Width = GRAND_SYNTH_BUTTON_HEIGHT_MM[versionIndex],
                    Height = GRAND_SYNTH_BUTTON_HEIGHT_MM[versionIndex],
                };
                ele.touchAreaMM = ele.dimensionMM;
                ele.radiusMM = 3.0;
                ele.isColorizable = true;
                // These two pads are left enabled, unlike the keys, octave buttons, glide and
                // script element.
                ele.disabled = false;
                addElement(ele);
            }

            // Bubble
            ElementArea area = new ElementArea(new AreaOptions()
            {
                type = { value = "BUBBLE" },
                enableX = { value = 0 },
                channelX = { value = channel },
                controlX = { value = xAreaCC++ },
                rangeX = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },
                directionX = { value = "Natural" },
                startValueX = { value = 64 },
                enableY = { value = 0 },
                channelY = { value = channel },
                controlY = { value = xAreaCC++ },
                rangeY = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },
                directionY = { value = "Natural" },
                startValueY = { value = 64 },
                enableZ = { value = 1 },
                channelZ = { value = channel },
                controlZ = { value = xAreaCC++ },
                rangeZ = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 },
                directionZ = { value = "Natural" }
            })
            {
                // The bubble takes the BUBBLE entry, id 31, on layer 5 with depth 0x7f, which is
                // 127.
                name = getMidiStructure()[subIndex - 1].name,
                elementId = subIndex++,
                layerNbr = 5,
                z = 0,
                depth = (byte) (0x7f - (byte) 0)
            };
            // The height reuses the bubble width; both are 20 mm, so the bubble is square.
            area.dimensionMM = new Rect()
            {
                X = GRAND_SYNTH_BUBBLE_BORDER_SIZE_X_MM[versionIndex],
                Y = GRAND_SYNTH_BUBBLE_BORDER_SIZE_Y_MM[versionIndex],
                Width = GRAND_SYNTH_BUBBLE_WIDTH_MM[versionIndex],
                Height = GRAND_SYNTH_BUBBLE_WIDTH_MM[versionIndex]
            };
            // Grows the touch area 3 mm on each side: X 14.40, Y 64.55, 26 mm square.
            area.touchAreaMM = new Rect()
            {
                X = GRAND_SYNTH_BUBBLE_BORDER_SIZE_X_MM[versionIndex] - GRAND_SYNTH_BUBBLE_TOUCH_MARGIN_MM[versionIndex],
                Y = GRAND_SYNTH_BUBBLE_BORDER_SIZE_Y_MM[versionIndex] - GRAND_SYNTH_BUBBLE_TOUCH_MARGIN_MM[versionIndex],
                Width = GRAND_SYNTH_BUBBLE_WIDTH_MM[versionIndex] + 2.0 * GRAND_SYNTH_BUBBLE_TOUCH_MARGIN_MM[versionIndex],
                Height = GRAND_SYNTH_BUBBLE_HEIGHT_MM[versionIndex] + 2.0 * GRAND_SYNTH_BUBBLE_TOUCH_MARGIN_MM[versionIndex],
            };
            area.radiusMM = 90.0;
            area.isColorizable = true;
            addElement(area);

            // Bubble background
            Element background = new Element();
            // The background is 24 mm square at 15.40, 65.55, on layer 4 so it lies beneath the
            // bubble's layer 5.
            background.dimensionMM = new Rect()
            {
                X = GRAND_SYNTH_BUBBLE_BORDER_SIZE_X_MM[versionIndex] - GRAND_SYNTH_BUBBLE_BACKGROUND_BORDER_SIZE_X_MM[versionIndex],
                Y = GRAND_SYNTH_BUBBLE_BORDER_SIZE_Y_MM[versionIndex] - GRAND_SYNTH_BUBBLE_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex],
                Width = GRAND_SYNTH_BUBBLE_WIDTH_MM[versionIndex] + 2.0 * GRAND_SYNTH_BUBBLE_BACKGROUND_BORDER_SIZE_X_MM[versionIndex],
                Height = GRAND_SYNTH_BUBBLE_HEIGHT_MM[versionIndex] + 2.0 * GRAND_SYNTH_BUBBLE_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex],
            };
            background.isColorizable = false;
            background.radiusMM = 90.0;
            background.layerNbr = 4;
            addBackgroundElement(background);

            // Strip Control
            StripOptions stripOpts = new StripOptions();
            // The strip sends absolute CC 4 on the shared channel. The fine CC is set to cc + 1 =
            // 5 while 14-bit mode is off.
            stripOpts.function.value = "Control Change";
            stripOpts.orientation.value = "Horizontal";
            stripOpts.cc.value = stripCC;
            stripOpts.ccChannel.value = channel;
            stripOpts.ccRange.limitMin = 0;
            stripOpts.ccRange.limitMax = 127;
            stripOpts.ccRange.valueMin = 0;
            stripOpts.ccRange.valueMax = 127;
            stripOpts.ccMode.value = "Absolute";
            stripOpts.ccDemultiplier.value = 2;
            stripOpts.ccDirection.value = "Natural";
            stripOpts.cc14BitsEnable.value = 0;
            stripOpts.ccFine.value = stripOpts.cc.value + 1;
            stripOpts.pitchbendChannel.value = channel;
            stripOpts.pitchbendRange.limitMax = 8192;
            stripOpts.pitchbendRange.valueMax = 8192;
            stripOpts.pitchbendDirection.value = "Up";
            // The strip takes the STRIP entry and id 32.
            ElementStrip strip = new ElementStrip(stripOpts)
            {
                name = getMidiStructure()[subIndex - 1].name,
                elementId = subIndex++,
                layerNbr = 4,
                z = 0,
                depth = 40,
                dimensionMM = new Rect()
                {
                    X = GRAND_SYNTH_STRIP_BORDER_SIZE_X_MM[versionIndex],
                    Y = GRAND_SYNTH_STRIP_BORDER_SIZE_Y_MM[versionIndex],
                    Width = GRAND_SYNTH_STRIP_WIDTH_MM[versionIndex],
                    Height = GRAND_SYNTH_STRIP_HEIGHT_MM[versionIndex],
                },
                touchAreaMM = new Rect()
                {
                    X = GRAND_SYNTH_STRIP_BORDER_SIZE_X_MM[versionIndex] +
                        GRAND_SYNTH_STRIP_BACKGROUND_BORDER_SIZE_X_MM[versionIndex] + GRAND_SYNTH_STRIP_TOUCH_MARGIN_X_MM[versionIndex],
                    Y = GRAND_SYNTH_STRIP_BORDER_SIZE_Y_MM[versionIndex] +
                        GRAND_SYNTH_STRIP_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex],
                    Width = GRAND_SYNTH_STRIP_WIDTH_MM[versionIndex] - (2.0 * GRAND_SYNTH_STRIP_BACKGROUND_BORDER_SIZE_X_MM[versionIndex])
                        - (2.0 * GRAND_SYNTH_STRIP_TOUCH_MARGIN_X_MM[versionIndex]),
                    Height = GRAND_SYNTH_STRIP_HEIGHT_MM[versionIndex] - (2.0 * GRAND_SYNTH_STRIP_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex]),
                },
                radiusMM = 2.0,
                isColorizable = true,
            };
            addElement(strip);

            // The script element takes INIT_SCRIPT and the last id, 33. It starts with no script;
            // getMidiDescription builds one on every call.
            ElementScript script = new ElementScript(null);
            script.name = getMidiStructure()[subIndex - 1].name;
            script.elementId = subIndex++;
            script.disabled = true;
            script.noBackup = true;
            addElement(script);
        }
    }
}

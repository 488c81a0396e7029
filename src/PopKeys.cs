/*
 * Defines a three-slot piano module with 25 key pads, an invisible ALL_KEYS element holding the
 * shared note settings, a glide area over the keys, two octave buttons, two function pads, a
 * bubble area, a ribbon strip and an INIT_SCRIPT element. The constructor turns the firmware
 * version into versionIndex, and initModule builds the settings and then the elements in the order
 * of getMidiStructure, because each element takes its name from that array by its id. On export,
 * getMidiDescription copies module and ALL_KEYS settings into the individual elements and scripts,
 * lets the base class serialize, then patches the header and MPE option bits in place.
 * loadMidiData reverses this, reading the option bits, KEY1, GLISSANDO and the INIT_SCRIPT text
 * back into the module and ALL_KEYS settings. updateModuleView, triggered by settingDidChange,
 * keeps the Vibrato, MPE and per-element channel settings enabled or disabled to match Glissando
 * and MPE.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor {
    /// <summary>
    /// Relies on members it does not declare (settings, elementList, addElement, revision, invalid,
    /// versionIndex, the DYNAMIC_* limits), which therefore come from Module; the overrides below
    /// reshape the base behaviour for this layout.
    /// </summary>
    public class PopKeys : Module {
        /// <summary>
        /// Lists the supported firmware versions; the constructor turns a match into versionIndex,
        /// and each spec array below holds one entry per version in the same order, so with a
        /// single entry here index 0 is the only valid index.
        /// </summary>
        private byte[] POP_KEYS_VERSION = new byte[] { 3 };                      // Morb firmware version 3

        // Module Revision history ( Backward Compatibility methode used for Fader upward compatibility )
        private byte POP_KEYS_REVISION = 1;

        // Button specs
        private double[] POP_KEYS_BUTTON_WIDTH_MM = new double[] { 12 };
        private double[] POP_KEYS_BUTTON_HEIGHT_MM = new double[] { 12 };
        private byte[] POP_KEYS_OCTAVE_BUTTON_NBR = new byte[] { 2 };           // two buttons used to change te note range
        /// <summary>
        /// Octave button i starts at x = 40 + i * 20 mm, so the two buttons sit at 40 and 60 mm,
        /// both at y = 74 mm with the 12 x 12 mm button size.
        /// </summary>
        private double[] POP_KEYS_OCTAVE_BUTTON_BORDER_SIZE_X_MM = new double[] { 40 };
        private double[] POP_KEYS_OCTAVE_BUTTON_BORDER_SIZE_Y_MM = new double[] { 74 };
        private double[] POP_KEYS_OCTAVE_BUTTON_PITCH_MM = new double[] { 20 };
        private byte[] POP_KEYS_FUNCTION_BUTTON_NBR = new byte[] { 2 };          // two buttons used to record and play
        /// <summary>
        /// Function pad i starts at x = 213.86 + i * 20 mm (213.86 and 233.86 mm); initModule takes
        /// their y from the octave buttons' border field, which holds the same 74 mm.
        /// </summary>
        private double[] POP_KEYS_FUNCTION_BUTTON_BORDER_SIZE_X_MM = new double[] { 213.86 };
        private double[] POP_KEYS_FUNCTION_BUTTON_BORDER_SIZE_Y_MM = new double[] { 74 };
        private double[] POP_KEYS_FUNCTION_BUTTON_PITCH_MM = new double[] { 20 };

        // White key specs
        private byte[] POP_KEYS_WHITE_KEY_NBR = new byte[] { 15 };              // nbr of white keys
        /// <summary>
        /// White key n, counting white keys only, starts at x = 1.5 + n * (15.93 + 2) mm, a pitch
        /// of 17.93 mm; the 15th key (n = 14) ends at 1.5 + 251.02 + 15.93 = 268.45 mm, inside the
        /// 270 mm of three 90 mm slots.
        /// </summary>
        private double[] POP_KEYS_WHITE_KEY_WIDTH_MM = new double[] { 15.93 };
        private double[] POP_KEYS_WHITE_KEY_HEIGHT_MM = new double[] { 67.5 };
        private double[] POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM = new double[] { 1.5 };
        private double[] POP_KEYS_WHITE_KEY_BORDER_SIZE_Y_MM = new double[] { 1.5 };
        private double[] POP_KEYS_WHITE_KEY_SPACE_SIZE_X_MM = new double[] { 2 };
        /// <summary>
        /// With both margins at zero the white key touch area is exactly the drawn rectangle.
        /// </summary>
        private double[] POP_KEYS_WHITE_KEY_TOUCH_MARGIN_X_MM = new double[] { 0 };
        private double[] POP_KEYS_WHITE_KEY_TOUCH_MARGIN_Y_MM = new double[] { 0 };

        // Black key specs
        private byte[] POP_KEYS_BLACK_KEY_NBR = new byte[] { 10 };              // nbr of black keys
        /// <summary>
        /// A black key is centred on the 2 mm gap before the next white key: it starts 9 / 2 + 2 /
        /// 2 = 5.5 mm left of where that white key starts.
        /// </summary>
        private double[] POP_KEYS_BLACK_KEY_WIDTH_MM = new double[] { 9 };
        private double[] POP_KEYS_BLACK_KEY_HEIGHT_MM = new double[] { 31 };
        /// <summary>
        /// The black keys start 37 mm down while the white keys start at 1.5 mm.
        /// </summary>
        private double[] POP_KEYS_BLACK_KEY_BORDER_SIZE_Y_MM = new double[] { 37 };
        /// <summary>
        /// Widens each black key's touch area by 1 mm on both sides, from 9 mm to 11 mm.
        /// </summary>
        private double[] POP_KEYS_BLACK_KEY_TOUCH_MARGIN_X_MM = new double[] { 1 };

        // Strip specs
        private double[] POP_KEYS_STRIP_WIDTH_MM = new double[] { 108 };
        private double[] POP_KEYS_STRIP_HEIGHT_MM = new double[] { 14 };
        /// <summary>
        /// The strip is drawn at (88.6, 72.9) with size 108 x 14 mm; its touch area is inset by the
        /// 1 mm background border on all sides and by a further 2 mm margin left and right.
        /// </summary>
        private double[] POP_KEYS_STRIP_BORDER_SIZE_X_MM = new double[] { 88.6 };
        private double[] POP_KEYS_STRIP_BORDER_SIZE_Y_MM = new double[] { 72.9 };
        private double[] POP_KEYS_STRIP_BACKGROUND_BORDER_SIZE_X_MM = new double[] { 1 };
        private double[] POP_KEYS_STRIP_BACKGROUND_BORDER_SIZE_Y_MM = new double[] { 1 };
        private double[] POP_KEYS_STRIP_TOUCH_MARGIN_X_MM = new double[] { 2 };

        // Bubble specs
        private double[] POP_KEYS_BUBBLE_WIDTH_MM = new double[] { 18 };
        /// <summary>
        /// The bubble is drawn as an 18 mm square at (9, 70.5); its touch area grows by the 3 mm
        /// margin on every side.
        /// </summary>
        private double[] POP_KEYS_BUBBLE_HEIGHT_MM = new double[] { 18 };
        private double[] POP_KEYS_BUBBLE_BORDER_SIZE_X_MM = new double[] { 9 };
        private double[] POP_KEYS_BUBBLE_BORDER_SIZE_Y_MM = new double[] { 70.5 };
        private double[] POP_KEYS_BUBBLE_TOUCH_MARGIN_MM = new double[] { 3 };

        // types of keys available
        enum KEY_TYPE {
            /// <summary>
            /// Used only by the pianoKeyTypes table in initModule to choose white- or black-key
            /// geometry and layer.
            /// </summary>
            WHITE_KEY,
            BLACK_KEY,
        };

        /// <summary>
        /// Builds no settings or elements and never calls initModule.
        /// </summary>
        public PopKeys() {
            // this line is purposely empty
        }
        /// <summary>
        /// Selects the geometry index for the requested firmware version before any element is
        /// built, because initModule reads every spec array through versionIndex.
        /// </summary>
        public PopKeys(int type, int version, int options) : base(type, version, options) {
            // save module revision ( used for Fader upward compatibility )
            revision = POP_KEYS_REVISION;

            // initialize object variables
            versionIndex = -1;
            // Linear search for the version; the first match wins and versionIndex stays -1 when
            // nothing matches.
            for (int i = 0; i < POP_KEYS_VERSION.Length; i++) {
                if (version == POP_KEYS_VERSION[i]) {
                    versionIndex = i;
                    break;
                }
            }
            // An unknown version marks the module invalid and runs only the base initialization,
            // so none of this layout's settings or elements exist; updateModuleView then returns
            // early.
            if (versionIndex != -1) {
                initModule();
            } else {
                invalid = true;
                base.initModule();
            }
        }

        /// <summary>
        /// Recomputes which settings may be edited from the current Glissando and MPE values; it is
        /// called directly by settingDidChange whenever either of those two changes.
        /// </summary>
        public override void updateModuleView() {
            // check if module is valid
            if (invalid) {
                // An invalid module lacks the named settings used below, so the lookups would have
                // nothing to work on.
                return;
            }

            // The base view update runs first; the enable states set below are applied afterwards.
            base.updateModuleView();

            // vibrato
            Setting vibratoSetting = settings.getSettingWithName("Vibrato");
            Setting vibratoValueSetting = settings.getSettingWithName("VibratoValue");
            // Glissando and vibrato exclude each other here: turning Glissando on disables the
            // Vibrato checkbox, clears it to 0 and disables its range slider, so
            // getMidiDescription then writes no vibrato flag into the init script.
            if (settings.getIntValueOfSetting("Glissando") == 1) {
                vibratoSetting.disabled = true;
                vibratoSetting.intValue = 0;
                vibratoValueSetting.disabled = true;
            } else {
                vibratoSetting.disabled = false;
                vibratoValueSetting.disabled = false;
            }
            // Each setting is refreshed after its disabled flag or value has been changed.
            vibratoSetting.update();
            vibratoValueSetting.update();

            // MPE
            Setting mpeChannelsSetting = settings.getSettingWithName("MpeChannels");
            // The MPE channel split can only be edited while MPE is on.
            if (settings.getIntValueOfSetting("MPE") == 0) {
                mpeChannelsSetting.disabled = true;
            } else {
                mpeChannelsSetting.disabled = false;
            }
            mpeChannelsSetting.update();

            // channels
            for (int i = 0; i < elementList.Count; i++) {
                // Every element is asked for all nine channel settings by name; an element that
                // lacks one gets null for it, and the null checks below skip it.
                Setting channelSetting = elementList[i].settings.getSettingWithName("Channel");
                Setting noteChannelSetting = elementList[i].settings.getSettingWithName("NoteChannel");
                Setting ccChannelSetting = elementList[i].settings.getSettingWithName("CCChannel");
                Setting pcChannelSetting = elementList[i].settings.getSettingWithName("PCChannel");
                Setting pitchbendChannelSetting = elementList[i].settings.getSettingWithName("PitchbendChannel");
                Setting scriptChannelSetting = elementList[i].settings.getSettingWithName("ScriptChannel");
                Setting channelXSetting = elementList[i].settings.getSettingWithName("ChannelX");
                Setting channelYSetting = elementList[i].settings.getSettingWithName("ChannelY");
                Setting channelZSetting = elementList[i].settings.getSettingWithName("ChannelZ");

                // With MPE on, every per-element channel choice is disabled; with MPE off they are
                // all re-enabled.
                if (settings.getIntValueOfSetting("MPE") == 1) {
                    if (channelSetting != null) { channelSetting.disabled = true; }
                    if (noteChannelSetting != null) { noteChannelSetting.disabled = true; }
                    if (ccChannelSetting != null) { ccChannelSetting.disabled = true; }
                    if (pcChannelSetting != null) { pcChannelSetting.disabled = true; }
                    if (pitchbendChannelSetting != null) { pitchbendChannelSetting.disabled = true; }
                    if (scriptChannelSetting != null) { scriptChannelSetting.disabled = true; }
                    if (channelXSetting != null) { channelXSetting.disabled = true; }
                    if (channelYSetting != null) { channelYSetting.disabled = true; }
                    if (channelZSetting != null) { channelZSetting.disabled = true; }
                } else {
                    if (channelSetting != null) { channelSetting.disabled = false; }
                    if (noteChannelSetting != null) { noteChannelSetting.disabled = false; }
                    if (ccChannelSetting != null) { ccChannelSetting.disabled = false; }
                    if (pcChannelSetting != null) { pcChannelSetting.disabled = false; }
                    if (pitchbendChannelSetting != null) { pitchbendChannelSetting.disabled = false; }
                    if (scriptChannelSetting != null) { scriptChannelSetting.disabled = false; }
                    if (channelXSetting != null) { channelXSetting.disabled = false; }
                    if (channelYSetting != null) { channelYSetting.disabled = false; }
                    if (channelZSetting != null) { channelZSetting.disabled = false; }
                }

                // The refresh is done after the disabled state is set, for every setting the
                // element actually has.
                if (channelSetting != null) { channelSetting.update(); }
                if (noteChannelSetting != null) { noteChannelSetting.update(); }
                if (ccChannelSetting != null) { ccChannelSetting.update(); }
                if (pcChannelSetting != null) { pcChannelSetting.update(); }
                if (pitchbendChannelSetting != null) { pitchbendChannelSetting.update(); }
                if (scriptChannelSetting != null) { scriptChannelSetting.update(); }
                if (channelXSetting != null) { channelXSetting.update(); }
                if (channelYSetting != null) { channelYSetting.update(); }
                if (channelZSetting != null) { channelZSetting.update(); }
            }
        }
        /// <summary>
        /// The base handling always runs first; only MPE and Glissando changes trigger a refresh of
        /// enable states, every other setting name stops after the base call.
        /// </summary>
        public override void settingDidChange(Setting setting) {
            base.settingDidChange(setting);
            if (setting.dictionary["Name"].Equals("MPE")) {
                updateModuleView();
                return;
            }
            if (setting.dictionary["Name"].Equals("Glissando")) {
                updateModuleView();
                return;
            }
        }
        /// <summary>
        /// Pushes the module and ALL_KEYS settings down into the individual elements and scripts,
        /// then lets the base class serialize and patches the resulting header; returns null when
        /// ALL_KEYS is missing or the base serialization fails.
        /// </summary>
        public override byte[] getMidiDescription() {
            // get first element pointer
            Element allKeysElement = null;
            for (int i = 0; i < elementList.Count; i++) {
                // Matches by prefix here, whereas loadMidiData requires the exact name ALL_KEYS.
                if (elementList[i].name.IndexOf("ALL_KEYS") == 0) {
                    allKeysElement = elementList[i];
                    break;
                }
            }

            // exit on error
            if (allKeysElement == null) {
                // Without ALL_KEYS there are no shared note settings to distribute, so nothing is
                // serialized.
                return null;
            }

            // Get all keys note parameters
            int dress_note = allKeysElement.settings.getIntValueOfSetting("Note");
            // Channel, velocity range and Y control enable are read once from ALL_KEYS and then
            // written to every key below.
            int dress_channel = allKeysElement.settings.getIntValueOfSetting("Channel");
            int dress_velocity_min = (int)allKeysElement.settings.getMinValueOfSetting("NoteVelocity");
            int dress_velocity_max = (int)allKeysElement.settings.getMaxValueOfSetting("NoteVelocity");
            int yControlEnable = allKeysElement.settings.getIntValueOfSetting("YControlEnable");

            // for each piano key
            for (int i = 0; i < elementList.Count; i++) {
                // Prefix KEY matches KEY1 to KEY25 but not ALL_KEYS;
                // Int32.Parse(name.Substring(3)) turns KEY13 into 13 and the note written is
                // ALL_KEYS Note + 13 - 1, so with first note 48 KEY1 plays 48 and KEY13 plays 60.
                if (elementList[i].name.IndexOf("KEY") == 0) {
                    // get key number
                    int note = Int32.Parse(elementList[i].name.Substring(3));
                    // update key glissando
                    if (settings.getIntValueOfSetting("Glissando") == 1) {
                        // Glissando is carried per key as the value 128 in midiOptions; 0 clears
                        // it.
                        elementList[i].midiOptions = 128;
                    } else {
                        elementList[i].midiOptions = 0;
                    }
                    // update key note setting according to setting Note value
                    elementList[i].settings.setIntValueOfSetting("Note", dress_note + note - 1);
                    // update key note setting according to setting All Key setting value
                    elementList[i].settings.setIntValueOfSetting("NoteChannel", dress_channel);
                    // Every key gets the same velocity range as ALL_KEYS.
                    elementList[i].settings.setMinValueOfSetting("NoteVelocity", dress_velocity_min);
                    elementList[i].settings.setMaxValueOfSetting("NoteVelocity", dress_velocity_max);
                    // Copied as-is, so the Y control switch on ALL_KEYS applies to all keys at
                    // once.
                    elementList[i].settings.setIntValueOfSetting("YControlEnable", yControlEnable);
                    // update key force setting according to setting Actuator force setting value
                    if (settings.getValueOfSetting("Dynamic").Equals("Low")) {
                        // The module Dynamic choice sets the maximum key pressure; any value other
                        // than Low selects the high limit.
                        elementList[i].settings.setMaxValueOfSetting("Dynamic", DYNAMIC_KEY_LOW);
                    } else {
                        elementList[i].settings.setMaxValueOfSetting("Dynamic", DYNAMIC_KEY_HIGH);
                    }

                }
                // else if it's a slide adapt it
                else if (elementList[i].name.IndexOf("GLISSANDO") == 0) {
                    // The glide element's pitch range follows the module GlissandoRange choice,
                    // overriding the 24 set in initModule.
                    elementList[i].settings.setIntValueOfSetting("PitchRange", settings.getIntValueOfSetting("GlissandoRange"));
                }
                // else if it's a button adapt it
                else if (elementList[i].name.IndexOf("BUTTON") == 0) {
                    // The function pads use the pad limits, not the key limits, for the same
                    // Low/High choice.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low")) {
                        elementList[i].settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_LOW);
                    } else {
                        elementList[i].settings.setMaxValueOfSetting("Dynamic", DYNAMIC_PAD_HIGH);
                    }
                    // Copies the aftertouch type text so the pads agree with the type stored in
                    // the init script.
                    elementList[i].settings.setValueOfSetting("AftertouchType", settings.getValueOfSetting("AftertouchType"));
                }
                // else if it's a bubble adapt it
                else if (elementList[i].name.IndexOf("BUBBLE") == 0) {
                    // The bubble takes its own scaler limits for the same Low/High choice.
                    if (settings.getValueOfSetting("Dynamic").Equals("Low")) {
                        elementList[i].settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_SCALER_LOW);
                    } else {
                        elementList[i].settings.setMaxValueOfSetting("Dynamic", DYNAMIC_BUBBLE_SCALER_HIGH);
                    }
                }
                // else if it's a octave - button adapt it
                else if (elementList[i].name.IndexOf("OCTAVE-") == 0) {
                    // The two octave buttons get fixed scripts on the l{2,3} target and the
                    // VALUE_Z parameter number; they differ only in the sign before 12.
                    ElementButton element = elementList[i] as ElementButton;
                    element.script = "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() + "-12;";
                }
                // else if it's a octave + button adapt it
                else if (elementList[i].name.IndexOf("OCTAVE+") == 0) {
                    ElementButton element = elementList[i] as ElementButton;
                    element.script = "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z).ToString() + "+12;";
                }
                // else if it's the init script
                else if (elementList[i].name.IndexOf("INIT_SCRIPT") == 0) {
                    // Rebuilds the whole init script each export as a chain of segments of the
                    // form target.parameterNumber, operator, value, semicolon, which loadMidiData
                    // parses back segment by segment.
                    ElementScript element = elementList[i] as ElementScript;
                    string newValue = "";
                    int parameter;
                    // store vibrato range
                    parameter = (int)settings.getMaxValueOfSetting("VibratoValue");
                    newValue += "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X).ToString() + "=" + parameter + ";";
                    // always store filter Y component
                    parameter = allKeysElement.settings.getIntValueOfSetting("YControl");
                    newValue += "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y).ToString() + "=" + parameter + ";";
                    parameter = allKeysElement.settings.getIntValueOfSetting("YControlOrigin");
                    newValue += "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_Y).ToString() + "=" + parameter + ";";
                    // store vibrato
                    if (settings.getIntValueOfSetting("Vibrato") == 1) {
                        // Written only when vibrato is on; the loader treats the mere presence of
                        // this parameter number as Vibrato = 1, so omitting it reads back as off.
                        newValue += "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X).ToString() + "=1;";
                    }
                    // store aftertouch
                    if (settings.getIntValueOfSetting("Aftertouch") == 1) {
                        // Only one aftertouch flag is written, chosen by AftertouchType; with
                        // Aftertouch off neither appears and both read back as off.
                        if (settings.getValueOfSetting("AftertouchType").Equals("Polyphonic")) {
                            newValue += "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH).ToString() + "^1;";
                        } else {
                            newValue += "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH).ToString() + "^1;";
                        }
                    }
                    // store glissando parameter
                    if (settings.getIntValueOfSetting("Glissando") == 1) {
                        // The c14.4 segment always appears, carrying 1 or 0 for Glissando.
                        newValue += "c14.4=1;";
                    } else {
                        newValue += "c14.4=0;";
                    }

                    // store all values in script
                    element.script = newValue;
                }
            }

            // Get super's implementation
            byte[] data = base.getMidiDescription();
            // exit on error
            if (data == null) {
                // A null from the base serialization is passed on unchanged.
                return null;
            }

            // create a new NOTE_GENERAL_STRUCT in place of dress ours
            MidiObject.InstrumentData description = (MidiObject.InstrumentData)MidiObject.structureAt(data, 0, typeof(MidiObject.InstrumentData));
            description.instrumentHeader.midiHeader.type = (byte)MODULES.MODULE_POP_KEYS; // Morb type
            // versionIndex is valid here only because invalid modules never reach initModule; the
            // version byte is the firmware version matched in the constructor.
            description.instrumentHeader.midiHeader.version = POP_KEYS_VERSION[versionIndex];
            description.revision = POP_KEYS_REVISION;                    // Module Revision history ( Backward Compatibility methode used for Fader upward compatibility )
            description.instrumentHeader.color = (byte)color;            // color
            // Replaces whatever options the base wrote with moduleOptions, then ORs the MPE bits
            // on top.
            description.options = (byte)moduleOptions;
            description.tagPosition = (byte)tagPosition;                             // tag position
            // MPE sets OPTION_MPE, and the channel split adds OPTION_MPE_BEGIN for 1-8 or
            // OPTION_MPE_END for 9-16; 1-16 adds neither, which loadMidiData reads back as 1-16.
            if (settings.getIntValueOfSetting("MPE") == 1) {
                description.options |= ((byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE);
                if (settings.getValueOfSetting("MpeChannels").Equals("1-8")) {
                    description.options |= ((byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN);
                } else if (settings.getValueOfSetting("MpeChannels").Equals("9-16")) {
                    description.options |= ((byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END);
                }
            }
            // The patched structure is marshalled into a temporary unmanaged buffer of its exact
            // size and copied over the first bytes of data, leaving the bytes after the structure
            // as the base produced them; the buffer is freed straight after.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.StructureToPtr(description, ptr, true);
            Marshal.Copy(ptr, data, 0, Marshal.SizeOf(typeof(MidiObject.InstrumentData)));
            Marshal.FreeHGlobal(ptr);

            // return our structure
            return data;
        }

        // This method will be called when a new messages has been parsed and stored in the mEditbytes byte array
        // It has to handle all the module messages that may have been sent by the module
        public override int loadMidiData(byte[] midiData, int offset) {
            // The base parses the common part and returns the consumed byte count; 0 means it
            // failed, and this method then returns 0 without touching any setting.
            int count = base.loadMidiData(midiData, offset);
            if (count == 0) {
                return 0;
            }
            // cast as struct
            MidiObject.InstrumentData description = (MidiObject.InstrumentData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.InstrumentData));

            // read module options
            if ((description.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE) != 0) {
                // Reverses the MPE mapping of getMidiDescription: BEGIN gives 1-8, END gives 9-16,
                // MPE without either gives 1-16, and no MPE bit sets MPE to 0.
                settings.setIntValueOfSetting("MPE", 1);
                if ((description.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_BEGIN) != 0) {
                    settings.setValueOfSetting("MpeChannels", "1-8");
                } else if ((description.options & (byte)MidiObject.INSTRUMENT_OPTIONS.OPTION_MPE_END) != 0) {
                    settings.setValueOfSetting("MpeChannels", "9-16");
                } else {
                    settings.setValueOfSetting("MpeChannels", "1-16");
                }
            } else {
                settings.setIntValueOfSetting("MPE", 0);
            }
            // get first element pointer
            Element allKeysElement = null;
            // ALL_KEYS is the only place the shared note settings can be put back; a missing one
            // makes the load report 0 even though the options above were already applied.
            for (int i = 0; i < elementList.Count; i++) {
                if (elementList[i].name.Equals("ALL_KEYS")) {
                    allKeysElement = elementList[i];
                    break;
                }
            }

            // exit on error
            if (allKeysElement == null) {
                return 0;
            }


            // init global settings
            settings.setIntValueOfSetting("Glissando", 0);

            // get module description
            for (int i = 0; i < elementList.Count; i++) {
                // if we are touching a piano key
                if (elementList[i].name.Equals("KEY1")) {
                    // get pad force setting
                    if (elementList[i].settings.getMaxValueOfSetting("Dynamic") == DYNAMIC_KEY_LOW) {
                        // KEY1 stands in for all keys: only an exact DYNAMIC_KEY_LOW maximum reads
                        // as Low, any other value reads as High.
                        settings.setValueOfSetting("Dynamic", "Low");
                    } else {
                        settings.setValueOfSetting("Dynamic", "High");
                    }
                    // Get setting value in structure and initialize SysEx bytes that will be transmitted
                    allKeysElement.settings.setIntValueOfSetting("Note", elementList[i].settings.getIntValueOfSetting("Note"));
                    // Get setting value in structure and initialize SysEx bytes that will be transmitted
                    allKeysElement.settings.setIntValueOfSetting("Channel", elementList[i].settings.getIntValueOfSetting("NoteChannel"));
                    // The velocity range read from KEY1 becomes the shared range again.
                    allKeysElement.settings.setMinValueOfSetting("NoteVelocity", elementList[i].settings.getMinValueOfSetting("NoteVelocity"));
                    allKeysElement.settings.setMaxValueOfSetting("NoteVelocity", elementList[i].settings.getMaxValueOfSetting("NoteVelocity"));
                    // Get y control setting
                    allKeysElement.settings.setIntValueOfSetting("YControlEnable", elementList[i].settings.getIntValueOfSetting("YControlEnable"));
                }
                // if we are touching a slide
                else if (elementList[i].name.IndexOf("GLISSANDO") == 0) {
                    // Restores the module GlissandoRange from the glide element's pitch range, the
                    // reverse of the export step.
                    settings.setIntValueOfSetting("GlissandoRange", elementList[i].settings.getIntValueOfSetting("PitchRange"));
                }
                // else if it's the init script
                else if (elementList[i].name.Equals("INIT_SCRIPT")) {
                    // Glissando was reset to 0 before this loop, and Vibrato and Aftertouch are
                    // reset here, so each is on only if the script mentions it; the loop below
                    // walks the script text one segment at a time.
                    ElementScript element = elementList[i] as ElementScript;
                    settings.setIntValueOfSetting("Vibrato", 0);
                    settings.setIntValueOfSetting("Aftertouch", 0);
                    int parameter;
                    string script = element.script;
                    // The text is scanned as bytes, while the bounds checks use the string length.
                    byte[] scriptData = System.Text.Encoding.UTF8.GetBytes(script);
                    int j = 0;
                    // A do-while runs the body at least once, so an empty script still dispatches
                    // parameter 0 through the switch.
                    do {
                        parameter = 0;
                        // Skips the target part up to the dot, e.g. past l{2,3} in l{2,3}.12=5;.
                        while (j < script.Length) {
                            if (scriptData[j] == '.') {
                                break;
                            }
                            j++;
                        }
                        // Steps over the dot itself.
                        j++;
                        while (j < script.Length) {
                            // Reads the parameter number as decimal digits, e.g. 1, 2 gives 1 * 10
                            // + 2 = 12, stopping at the first non-digit, which is the operator.
                            if ((scriptData[j] < '0') || (scriptData[j] > '9')) {
                                break;
                            }
                            parameter *= 10;
                            parameter += (scriptData[j] - '0');
                            j++;
                        }
                        int value = 0;
                        // Each case that carries a value first steps over the single operator
                        // character, then reads a decimal value the same way as the parameter
                        // number.
                        switch ((MidiObject.SCRIPT_PARAMETERS)parameter) {
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_LIMIT_X: // vibrato value
                                j++;
                                while (j < script.Length) {
                                    if ((scriptData[j] < '0') || (scriptData[j] > '9')) {
                                        break;
                                    }
                                    value *= 10;
                                    value += (scriptData[j] - '0');
                                    j++;
                                }
                                // Restores the vibrato range as the slider maximum, matching how
                                // it was written.
                                settings.setMaxValueOfSetting("VibratoValue", value);
                                break;
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X: // vibrato boolean
                                // Presence alone turns Vibrato on; any value after the operator is
                                // not read.
                                settings.setIntValueOfSetting("Vibrato", 1);
                                break;
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_START_Y: // filter value origin
                                j++;
                                while (j < script.Length) {
                                    if ((scriptData[j] < '0') || (scriptData[j] > '9')) {
                                        break;
                                    }
                                    value *= 10;
                                    value += (scriptData[j] - '0');
                                    j++;
                                }
                                allKeysElement.settings.setIntValueOfSetting("YControlOrigin", value);
                                break;
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y: // filter value
                                j++;
                                while (j < script.Length) {
                                    if ((scriptData[j] < '0') || (scriptData[j] > '9')) {
                                        break;
                                    }
                                    value *= 10;
                                    value += (scriptData[j] - '0');
                                    j++;
                                }
                                allKeysElement.settings.setIntValueOfSetting("YControl", value);
                                break;
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Z: // glissando value
                                j++;
                                while (j < script.Length) {
                                    if ((scriptData[j] < '0') || (scriptData[j] > '9')) {
                                        break;
                                    }
                                    value *= 10;
                                    value += (scriptData[j] - '0');
                                    j++;
                                }
                                // The number read after the operator becomes the Glissando setting
                                // as-is.
                                settings.setIntValueOfSetting("Glissando", value);
                                break;
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH: // aftertouch value
                                // Presence of either aftertouch parameter turns Aftertouch on and
                                // records which type was stored.
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Polyphonic");
                                break;
                            case MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH: // aftertouch value
                                settings.setIntValueOfSetting("Aftertouch", 1);
                                settings.setValueOfSetting("AftertouchType", "Channel");
                                break;
                            default:
                                // Any other parameter number is skipped and leaves settings
                                // untouched.
                                break;
                        }
                        // Moves to the semicolon ending the segment; the next iteration starts
                        // from there and looks for the next dot.
                        while (j < script.Length) {
                            if (scriptData[j] == ';') {
                                break;
                            }
                            j++;
                        }
                    } while (j < script.Length);
                }
            }

            // return message size
            return (count);
        }

        /// <summary>
        /// Refills the Color combobox with exactly two colors, their ids as strings paired in order
        /// with the thumbnail names; the value argument is not used.
        /// </summary>
        public override void setFullPrivileges(bool value) {
            // colors
            string[] colorNames = new string[] { "Pantone319C", "Pantone1585C" };
            string[] colorThumbnails = new string[] { "Water", "Fire" };
            List<String> colorList = new List<string>();
            foreach (string name in colorNames) {
                String text = Utils.stringFromInteger(getColorIdWithName(name));
                colorList.Add(text);
            }
            settings.setValuesOfSetting("Color", colorList.ToArray(), colorThumbnails);
        }

        // overrides of UI element
        public override String title { get { return "Play Piano"; } }                                                          // module title
        /// <summary>
        /// Three slots; initModule multiplies this by 90 mm to size ALL_KEYS and the glide area to
        /// 270 mm.
        /// </summary>
        public override int slotNbr { get { return 3; } }                                                                      // nbr de slots
        /// <summary>
        /// Also written into description.tagPosition on export.
        /// </summary>
        public override int tagPosition { get { return 3; } }      // info tags position
        public override String summary { get { return "25 piano keys, a bubble and a ribbon to control effects. A play and a record button to launch and capture tracks"; } }
        /// <summary>
        /// The default matches the first entry offered by setFullPrivileges.
        /// </summary>
        public override int defaultColor { get { return getColorIdWithName("Pantone319C"); } }

        // method to be overriden, designed to provide the module's elements structure
        protected override MidiStructureComponent[] getMidiStructure() {
            // The order here is binding: initModule names each element
            // getMidiStructure()[elementId - 1], so KEY1 to KEY25 get ids 1 to 25, GLISSANDO 26
            // and INIT_SCRIPT 33; the names are also the prefixes getMidiDescription and
            // loadMidiData match on.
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
                new MidiStructureComponent(2, "KEY21"),
                new MidiStructureComponent(2, "KEY22"),
                new MidiStructureComponent(2, "KEY23"),
                new MidiStructureComponent(2, "KEY24"),
                new MidiStructureComponent(2, "KEY25"),
                new MidiStructureComponent(14, "GLISSANDO"), // glissando is more efficient relative to velocity
                new MidiStructureComponent(4, "OCTAVE-"),
                new MidiStructureComponent(4, "OCTAVE+"),
                new MidiStructureComponent(2, "BUTTON1"),
                new MidiStructureComponent(2, "BUTTON2"),
                new MidiStructureComponent(7, "BUBBLE"), // we take the ribbon control/channel
                new MidiStructureComponent(3, "STRIP"), // we take the ribbon control/channel
                new MidiStructureComponent(9, "INIT_SCRIPT"),
            };
        }

        // protected
        protected override void initModule() {

            // CC used in this module
            int firstNoteDefaultValue = 48;
            // The keys default to channel 12 and the function pads to channel 1.
            int noteChannelDefaultValue = 12;     // channel 12
            int functionNoteChannelDefaultValue = 1;  // channel 1

            // Incremented per function pad, so BUTTON1 gets CC 14 and BUTTON2 CC 15.
            int buttonControlChange = 14;             // button 1 is cc 14
            int ccChannelDefaultValue = 12;           // channel 12

            // Also incremented per pad, giving program changes 0 and 1.
            int firstProgramChangeDefaultValue = 0;  // first program change number
            int pitchbendChannelDefaultValue = 12;    // channel 12

            // Change number
            int controlChange0DefaultValue = 74;      // Y
            // The ribbon uses CC 12, and its fine CC becomes 13.
            int controlChangeRibbonDefaultValue = 12;

            // variables
            string[] aftertouchVals = new string[] { "Polyphonic", "Channel" };
            // notes
            string[] firstNoteVals = new string[] { "0", "12", "24", "36", "48", "60", "72", "84", "96" };
            // Labels paired index by index with firstNoteVals; the first note can only be a
            // multiple of 12 from 0 to 96.
            string[] firstNoteFields = new string[] { "0 - C-2", "12 - C-1",  "24 - C0",   "36 - C1",
                                                      "48 - C2",  "60 - C3",  "72 - C4",  "84 - C5",  "96 - C6"  };
            // portamento
            string[] glissandoRangeVals = new string[] { "2", "3", "4", "5",
                "7", "12", "24", "48", "96" };
            // Labels paired index by index with glissandoRangeVals.
            string[] glissandoRangeFields = new string[] { "2 semitones", "3 semitones", "4 semitones", "5 semitones",
                "7 semitones", "12 semitones", "24 semitones", "48 semitones", "96 semitones" };

            // dynamic
            string[] forceVals = new string[] { "Low", "High" };        // actuator parameter

            // MPE channels
            string[] mpeChannelsVals = new string[] {"1-16", "1-8", "9-16"};                                // MPE part

            // settings

            // setting Color
            Setting settingColor = new SettingCellCombobox("Color", "Color", new string[] { "Unknown" }, new string[] { "0" }, "0");
            // The Color setting must exist before setFullPrivileges, which fills its values by
            // name.
            settings.addSetting(settingColor);
            setFullPrivileges(fullPrivileges);

            // setting lock
            Setting settingLock = new SettingCellCheckbox("ReadOnly", "Locked", 0);
            settings.addSetting(settingLock);
            // Vibrato
            Setting settingVibrato = new SettingCellCheckbox("Vibrato", "Vibrato", 0);
            settings.addSetting(settingVibrato);
            // Glissando
            Setting settingGlissando = new SettingCellCheckbox("Glissando", "Glissando", 1);
            settings.addSetting(settingGlissando);
            // Aftertouch
            Setting settingAftertouch = new SettingCellCheckbox("Aftertouch", "Aftertouch", 0);
            settings.addSetting(settingAftertouch);
            // MPE
            Setting settingMPE = new SettingCellCheckbox("MPE", "MPE", 0);
            settings.addSetting(settingMPE);

            // category settings
            Setting settingAdvanced = new SettingCellCategory("Advanced", "Advanced settings");
            settings.addSetting(settingAdvanced);

            // dynamic
            Setting settingForce = new SettingCellCombobox("Dynamic", "Pressure range", forceVals, forceVals, "Low");
            // Low is the default Pressure range; getMidiDescription maps it to the DYNAMIC_*_LOW
            // limits.
            settingAdvanced.addSetting(settingForce);
            // MPE channels
            Setting settingMpeChannels = new SettingCellCombobox("MpeChannels", "MPE Channels", mpeChannelsVals, mpeChannelsVals, "1-16");
            settingAdvanced.addSetting(settingMpeChannels);

            // Vibrato
            Setting settingVibratoValue = new SettingCellSlider("VibratoValue", "Vibrato", 8192, 1024);
            settingAdvanced.addSetting(settingVibratoValue);
            // Glissando
            Setting settingGlissandoRange = new SettingCellCombobox("GlissandoRange", "Glissando", glissandoRangeFields, glissandoRangeVals, "48");
            settingAdvanced.addSetting(settingGlissandoRange);
            // Aftertouch
            Setting settingAftertouchType = new SettingCellCombobox("AftertouchType", "Aftertouch", aftertouchVals, aftertouchVals, "Channel");
            settingAdvanced.addSetting(settingAftertouchType);

            // element id counter
            int elementIdIndex = 1;
            // Piano keys parameters
            PopKeys.KEY_TYPE[] pianoKeyTypes = {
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
                KEY_TYPE.WHITE_KEY,
            };
            // reset white key position index
            int whiteKeyPositioningIndex = 0;
            // white & black based piano keys used to trigger && release notes
            for (int i = 0; i < (POP_KEYS_WHITE_KEY_NBR[versionIndex] + POP_KEYS_BLACK_KEY_NBR[versionIndex]); i++) {
                // Each key is a pad with note 0; the real note is written by getMidiDescription
                // from ALL_KEYS and the key's number.
                ElementPad placeholderElement = new ElementPad(new PadOptions() { function = { value = "Note" }, note = { value = 0 } });
                // Keys are flagged noBackup and disabled; their shared settings are kept on
                // ALL_KEYS instead.
                placeholderElement.noBackup = true;
                // The name comes from the structure entry at the current id, so keys are named
                // KEY1 to KEY25 in creation order.
                placeholderElement.name = getMidiStructure()[elementIdIndex - 1].name;
                placeholderElement.elementId = elementIdIndex++;
                if (pianoKeyTypes[i] == KEY_TYPE.WHITE_KEY) {
                    // update layer
                    placeholderElement.layerNbr = 2;
                    placeholderElement.radiusMM = 3;
                    // For white index n = 2 this gives x = 1.5 + 2 * 17.93 = 37.36 mm, y = 1.5 mm,
                    // size 15.93 x 67.5 mm.
                    placeholderElement.dimensionMM = new System.Windows.Rect(
                         POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + (whiteKeyPositioningIndex * (POP_KEYS_WHITE_KEY_WIDTH_MM[versionIndex] + POP_KEYS_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])),
                         POP_KEYS_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                         POP_KEYS_WHITE_KEY_WIDTH_MM[versionIndex],
                         POP_KEYS_WHITE_KEY_HEIGHT_MM[versionIndex]
                    );
                    placeholderElement.touchAreaMM = new System.Windows.Rect(
                        POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + (whiteKeyPositioningIndex * (POP_KEYS_WHITE_KEY_WIDTH_MM[versionIndex] + POP_KEYS_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])) + POP_KEYS_WHITE_KEY_TOUCH_MARGIN_X_MM[versionIndex],
                        POP_KEYS_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                        POP_KEYS_WHITE_KEY_WIDTH_MM[versionIndex] - (2 * POP_KEYS_WHITE_KEY_TOUCH_MARGIN_X_MM[versionIndex]),
                        POP_KEYS_WHITE_KEY_HEIGHT_MM[versionIndex] - POP_KEYS_WHITE_KEY_TOUCH_MARGIN_Y_MM[versionIndex]
                    );
                    placeholderElement.isColorizable = false; // not colorizable
                    // update index
                    whiteKeyPositioningIndex++;
                } else {
                    // update layer
                    placeholderElement.layerNbr = 3;
                    placeholderElement.radiusMM = 1.5;
                    // For the first black key (one white key before it) x = 1.5 + 17.93 - 5.5 =
                    // 13.93 mm; its centre 18.43 mm is the middle of the gap between 17.43 and
                    // 19.43 mm.
                    placeholderElement.dimensionMM = new System.Windows.Rect(
                        POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + (whiteKeyPositioningIndex * (POP_KEYS_WHITE_KEY_WIDTH_MM[versionIndex] + POP_KEYS_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])) - ((POP_KEYS_BLACK_KEY_WIDTH_MM[versionIndex] / 2 + POP_KEYS_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex] / 2)),
                        POP_KEYS_BLACK_KEY_BORDER_SIZE_Y_MM[versionIndex],
                        POP_KEYS_BLACK_KEY_WIDTH_MM[versionIndex],
                        POP_KEYS_BLACK_KEY_HEIGHT_MM[versionIndex]
                    );
                    // The touch area starts 1 mm further left and is 2 mm wider: 12.93 mm and 11
                    // mm for the first black key.
                    placeholderElement.touchAreaMM = new System.Windows.Rect(
                         POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] + (whiteKeyPositioningIndex * (POP_KEYS_WHITE_KEY_WIDTH_MM[versionIndex] + POP_KEYS_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex])) - ((POP_KEYS_BLACK_KEY_WIDTH_MM[versionIndex] / 2 + POP_KEYS_WHITE_KEY_SPACE_SIZE_X_MM[versionIndex] / 2)) - POP_KEYS_BLACK_KEY_TOUCH_MARGIN_X_MM[versionIndex],
                         POP_KEYS_BLACK_KEY_BORDER_SIZE_Y_MM[versionIndex],
                         POP_KEYS_BLACK_KEY_WIDTH_MM[versionIndex] + (2 * POP_KEYS_BLACK_KEY_TOUCH_MARGIN_X_MM[versionIndex]),
                         POP_KEYS_BLACK_KEY_HEIGHT_MM[versionIndex]
                    );
                    // colorizable
                    placeholderElement.isColorizable = true;
                }
                placeholderElement.z = 0;
                placeholderElement.depth = 40; // default layer
                // Keys are created disabled, like the octave buttons and the script element.
                placeholderElement.disabled = true;
                addElement(placeholderElement);
            }

            // invisible piano key at the top to record/read stored pad settings
            ElementKey allKeysElement = new ElementKey(new KeyOptions() { channel = { value = noteChannelDefaultValue }, note = { value = firstNoteDefaultValue }, noteVelocity = { limitMin = 1, limitMax = 127, valueMin = 50, valueMax = 127 }, yControlEnable = { value = 1 }, yControl = { value = controlChange0DefaultValue }, yControlOrigin = { value = 64 } });
            allKeysElement.name = "ALL_KEYS";
            allKeysElement.radiusMM = 3;
            // Spans the width of three slots minus 1.5 mm on each side: 270 - 3 = 267 mm.
            allKeysElement.dimensionMM = new System.Windows.Rect(
                POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex],
                POP_KEYS_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex],
                (slotNbr * 90) - (2 * POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex]),
                POP_KEYS_WHITE_KEY_HEIGHT_MM[versionIndex]
            );
            allKeysElement.isColorizable = false; // not colorizable
            allKeysElement.invisible = true; // invisible
            // noMidi and invisible mark ALL_KEYS as a holder for settings rather than a playable
            // key.
            allKeysElement.noMidi = true;
            addElement(allKeysElement);
            // fix setting specificities
            Setting setNote = allKeysElement.settings.getSettingWithName("Note");
            // The Note setting is retitled and limited to the octave choices of firstNoteVals.
            setNote.dictionary["Title"] = "First note";
            setNote.dictionary["Values"] = firstNoteVals;
            setNote.dictionary["Fields"] = firstNoteFields;

            // MPE based glide area solution
            GlideOptions glideOptions = new GlideOptions();
            // The default range 24 is replaced on every export by the GlissandoRange setting.
            glideOptions.pitchRange.value = 24;
            // The glide covers 15 + 10 = 25 pads, listed by the ids "1" to "25", which are exactly
            // the ids given to the keys above.
            glideOptions.elementNbr.value = POP_KEYS_WHITE_KEY_NBR[versionIndex] + POP_KEYS_BLACK_KEY_NBR[versionIndex];
            glideOptions.elementType.value = (int)Element.ELEMENTS.ELEMENT_PAD;
            List<object> glideElementList = new List<object>();
            for (int i = 0; i < POP_KEYS_WHITE_KEY_NBR[versionIndex] + POP_KEYS_BLACK_KEY_NBR[versionIndex]; i++) {
                glideElementList.Add((i + 1).ToString());
            }
            glideOptions.elementList.values = glideElementList;
            ElementGlide glideElement = new ElementGlide(glideOptions);
            // elementIdIndex is 26 here, so this element is named GLISSANDO.
            glideElement.name = getMidiStructure()[elementIdIndex - 1].name;
            glideElement.elementId = elementIdIndex++;
            glideElement.layerNbr = 4;
            glideElement.z = 0;
            glideElement.depth = 40; // default layer
            // Starts 0.75 mm in and is 270 - 1.5 = 268.5 mm wide, covering the whole key bed;
            // touch area and drawing are the same.
            glideElement.dimensionMM = new System.Windows.Rect(POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex] / 2, POP_KEYS_WHITE_KEY_BORDER_SIZE_Y_MM[versionIndex], slotNbr * 90 - POP_KEYS_WHITE_KEY_BORDER_SIZE_X_MM[versionIndex], POP_KEYS_WHITE_KEY_HEIGHT_MM[versionIndex]);
            glideElement.touchAreaMM = glideElement.dimensionMM;
            glideElement.isColorizable = false; // not colorizable
            glideElement.invisible = true;
            glideElement.disabled = true;
            addElement(glideElement);

            // octave buttons used to change the note range of the piano keys
            for (int i = 0; i < POP_KEYS_OCTAVE_BUTTON_NBR[versionIndex]; i++) {
                // octave button
                ElementButton placeholderElement = new ElementButton(null);
                // Ids 27 and 28, named OCTAVE- and OCTAVE+; their scripts are only set on export.
                placeholderElement.name = getMidiStructure()[elementIdIndex - 1].name;
                placeholderElement.elementId = elementIdIndex++;
                placeholderElement.layerNbr = 1;
                placeholderElement.z = 0;
                placeholderElement.depth = 40; // default layer
                placeholderElement.dimensionMM = new System.Windows.Rect(
                    POP_KEYS_OCTAVE_BUTTON_BORDER_SIZE_X_MM[versionIndex] + (i * POP_KEYS_OCTAVE_BUTTON_PITCH_MM[versionIndex]),
                    POP_KEYS_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex],
                    POP_KEYS_BUTTON_WIDTH_MM[versionIndex],
                    POP_KEYS_BUTTON_HEIGHT_MM[versionIndex]
                );
                placeholderElement.touchAreaMM = placeholderElement.dimensionMM;
                placeholderElement.radiusMM = 3;
                placeholderElement.isColorizable = true; // colorizable
                placeholderElement.noBackup = true;
                // The octave buttons are created disabled, like the keys.
                placeholderElement.disabled = true;
                addElement(placeholderElement);
            }
            // functional buttons used to store and trigger track recordings
            for (int i = 0; i < POP_KEYS_FUNCTION_BUTTON_NBR[versionIndex]; i++) {
                // function button
                PadOptions padOptions = new PadOptions();
                padOptions.function.value = "Note";
                // BUTTON1 sends note 1 for record and BUTTON2 note 0 for play, both on channel 1
                // at fixed velocity 127.
                switch (i) {
                    case 0:
                        padOptions.note.value = 1; // record
                        break;
                    case 1:
                        padOptions.note.value = 0; // play
                        break;
                }
                padOptions.noteChannel.value = functionNoteChannelDefaultValue;
                padOptions.noteVelocity.limitMin = 1;
                padOptions.noteVelocity.limitMax = 127;
                padOptions.noteVelocity.valueMin = 127;
                padOptions.noteVelocity.valueMax = 127;
                padOptions.noteVelocity.enable = false;
                // Post-increment: BUTTON1 uses CC 14 and BUTTON2 CC 15.
                padOptions.cc.value = buttonControlChange++;
                padOptions.ccChannel.value = noteChannelDefaultValue;
                padOptions.ccRange.limitMin = 0;
                padOptions.ccRange.limitMax = 127;
                padOptions.ccRange.valueMin = 127;
                padOptions.ccRange.valueMax = 127;
                padOptions.ccDirection.value = "Natural";
                padOptions.pc.value = firstProgramChangeDefaultValue++;
                padOptions.pcChannel.value = 12;
                padOptions.pitchbendChannel.value = 12;
                padOptions.pitchbendRange.limitMax = 8192;
                padOptions.pitchbendRange.valueMax = 8192;
                padOptions.pitchbendDirection.value = "Up";
                padOptions.scriptTarget.value = "l{2,3}";
                padOptions.scriptChannel.enable = true;
                // i % 2 gives script channel 12 for the first pad and 13 for the second.
                padOptions.scriptChannelValue.value = (noteChannelDefaultValue + (i % 2));
                padOptions.scriptVibrato.enable = true;
                padOptions.scriptSustain.enable = true;
                padOptions.scriptPolyAftertouch.enable = true;
                padOptions.scriptChannelAftertouch.enable = true;
                padOptions.scriptYControl.enable = true;
                // The glissando script toggles OPTIONS with 128 and c14.4 with 1, the same value
                // 128 used for midiOptions and the same c14.4 segment written by the init script.
                padOptions.scriptGlissando.value = "l{2,3}." + ((int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_OPTIONS).ToString() + "^128;c14.4^1;";

                // create element
                ElementPad pad = new ElementPad(padOptions);
                pad.name = getMidiStructure()[elementIdIndex - 1].name;
                pad.elementId = elementIdIndex++;
                pad.layerNbr = 1;
                pad.z = 0;
                pad.depth = 40; // default layer
                // Both sides use the 12 mm button height, which equals the button width.
                pad.dimensionMM = new System.Windows.Rect(
                    POP_KEYS_FUNCTION_BUTTON_BORDER_SIZE_X_MM[versionIndex] + (i * POP_KEYS_FUNCTION_BUTTON_PITCH_MM[versionIndex]),
                    POP_KEYS_OCTAVE_BUTTON_BORDER_SIZE_Y_MM[versionIndex],
                    POP_KEYS_BUTTON_HEIGHT_MM[versionIndex],
                    POP_KEYS_BUTTON_HEIGHT_MM[versionIndex]
                );
                pad.touchAreaMM = pad.dimensionMM;
                pad.radiusMM = 3;
                pad.isColorizable = true; // colorizable
                pad.disabled = false;
                addElement(pad);
            }
            // bubble virtuel interface
            AreaOptions areaOptions = new AreaOptions() { type = { value = "BUBBLE" }, enableX = { value = 0 }, channelX = { value = noteChannelDefaultValue }, controlX = { value = 75 }, rangeX = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 }, directionX = { value = "Natural" }, startValueX = { value = 64 }, enableY = { value = 0 }, channelY = { value = noteChannelDefaultValue }, controlY = { value = 76 }, rangeY = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 }, directionY = { value = "Natural" }, startValueY = { value = 64 }, enableZ = { value = 1 }, channelZ = { value = noteChannelDefaultValue }, controlZ = { value = 1 }, rangeZ = { limitMin = 0, limitMax = 127, valueMin = 0, valueMax = 127 }, directionZ = { value = "Natural" } };
            // Only the Z axis is enabled, sending CC 1 on channel 12; the X and Y axes are set to
            // CC 75 and 76 but stay off.
            ElementArea areaElement = new ElementArea(areaOptions);
            areaElement.name = getMidiStructure()[elementIdIndex - 1].name;
            areaElement.elementId = elementIdIndex++;
            areaElement.layerNbr = 5;
            areaElement.z = 0;
            // With z = 0 this gives depth 127, while every other element here uses 40.
            areaElement.depth = (byte)(127 - areaElement.z);
            areaElement.dimensionMM = new System.Windows.Rect(POP_KEYS_BUBBLE_BORDER_SIZE_X_MM[versionIndex], POP_KEYS_BUBBLE_BORDER_SIZE_Y_MM[versionIndex], POP_KEYS_BUBBLE_WIDTH_MM[versionIndex], POP_KEYS_BUBBLE_WIDTH_MM[versionIndex]);
            // Grows the 18 mm bubble by 3 mm on each side: origin (6, 67.5), size 24 x 24 mm.
            areaElement.touchAreaMM = new System.Windows.Rect(POP_KEYS_BUBBLE_BORDER_SIZE_X_MM[versionIndex] - POP_KEYS_BUBBLE_TOUCH_MARGIN_MM[versionIndex], POP_KEYS_BUBBLE_BORDER_SIZE_Y_MM[versionIndex] - POP_KEYS_BUBBLE_TOUCH_MARGIN_MM[versionIndex], POP_KEYS_BUBBLE_WIDTH_MM[versionIndex] + 2 * POP_KEYS_BUBBLE_TOUCH_MARGIN_MM[versionIndex], POP_KEYS_BUBBLE_HEIGHT_MM[versionIndex] + 2 * POP_KEYS_BUBBLE_TOUCH_MARGIN_MM[versionIndex]);
            areaElement.radiusMM = 90;
            areaElement.isColorizable = true; // colorizable
            addElement(areaElement);

            // ribbon interface
            StripOptions stripOptions = new StripOptions();
            // The ribbon sends CC 12 on channel 12 in absolute mode over the full 0-127 range.
            stripOptions.function.value = "Control Change";
            stripOptions.orientation.value = "Horizontal";
            stripOptions.cc.value = controlChangeRibbonDefaultValue;
            stripOptions.ccChannel.value = ccChannelDefaultValue;
            stripOptions.ccRange.limitMin = 0;
            stripOptions.ccRange.limitMax = 127;
            stripOptions.ccRange.valueMin = 0;
            stripOptions.ccRange.valueMax = 127;
            stripOptions.ccMode.value = "Absolute";
            stripOptions.ccDemultiplier.value = 2;
            stripOptions.ccDirection.value = "Natural";
            stripOptions.cc14BitsEnable.value = 0;
            // The fine CC is the coarse CC plus one, 13.
            stripOptions.ccFine.value = stripOptions.cc.value + 1;
            stripOptions.pitchbendChannel.value = pitchbendChannelDefaultValue;
            stripOptions.pitchbendRange.limitMax = 8192;
            stripOptions.pitchbendRange.valueMax = 8192;
            stripOptions.pitchbendDirection.value = "Up";
            ElementStrip stripElement = new ElementStrip(stripOptions);
            stripElement.name = getMidiStructure()[elementIdIndex - 1].name;
            stripElement.elementId = elementIdIndex++;
            stripElement.layerNbr = 4;
            stripElement.z = 0;
            stripElement.depth = 40; // default layer
            stripElement.dimensionMM = new System.Windows.Rect(POP_KEYS_STRIP_BORDER_SIZE_X_MM[versionIndex], POP_KEYS_STRIP_BORDER_SIZE_Y_MM[versionIndex], POP_KEYS_STRIP_WIDTH_MM[versionIndex], POP_KEYS_STRIP_HEIGHT_MM[versionIndex]);
            // Touch origin (88.6 + 1 + 2, 72.9 + 1) = (91.6, 73.9) mm with size (108 - 2 - 4) x
            // (14 - 2) = 102 x 12 mm.
            stripElement.touchAreaMM = new System.Windows.Rect(
                POP_KEYS_STRIP_BORDER_SIZE_X_MM[versionIndex] + POP_KEYS_STRIP_BACKGROUND_BORDER_SIZE_X_MM[versionIndex] + POP_KEYS_STRIP_TOUCH_MARGIN_X_MM[versionIndex],
                POP_KEYS_STRIP_BORDER_SIZE_Y_MM[versionIndex] + POP_KEYS_STRIP_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex],
                POP_KEYS_STRIP_WIDTH_MM[versionIndex] - (2 * POP_KEYS_STRIP_BACKGROUND_BORDER_SIZE_X_MM[versionIndex]) - (2 * POP_KEYS_STRIP_TOUCH_MARGIN_X_MM[versionIndex]),
                POP_KEYS_STRIP_HEIGHT_MM[versionIndex] - (2 * POP_KEYS_STRIP_BACKGROUND_BORDER_SIZE_Y_MM[versionIndex])
            );
            stripElement.radiusMM = 2;
            stripElement.isColorizable = true; // colorizable
            addElement(stripElement);

            // finally, create a specific script element to initialize all the requested values
            ElementScript scriptElement = new ElementScript(null);
            // elementIdIndex is 33 here, giving the last structure name, INIT_SCRIPT; its script
            // is filled in on each export.
            scriptElement.name = getMidiStructure()[elementIdIndex - 1].name;
            scriptElement.elementId = elementIdIndex++;
            // Disabled and excluded from backup; its state is rebuilt from module settings on
            // export and read back on load.
            scriptElement.disabled = true; // disable it
            scriptElement.noBackup = true;
            addElement(scriptElement);
        }
    }
}

/*
 * Turns one pad's chosen Function into one of three record kinds and reads any of them back. The
 * constructor offers only the functions whose options are enabled and creates each one's settings
 * under the Function combobox. getMidiObjectList asks getScript for a script first. A script
 * function packs as a button record with its text; a control, program or pitch bend function packs
 * as a control record; everything else packs as a pad record. loadMidiData tells the kinds apart
 * by their type and version bytes, and matches a button record's script text against what
 * getScript would produce.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace editor
{
    /// <summary>
    /// Pad or key sending a note, a control change, a program change or a pitch bend, or running
    /// a script (channel selection, effect toggles). The Function setting picks the mapping; each
    /// mapping's settings are its children. A "Note" pad packs as PadData, a control as
    /// ControlDataV2 and a script function as ButtonData followed by the script bytes.
    /// </summary>
    public class ElementPad : Element
    {
        /// <summary>
        /// These are script texts from the options: the target prefix of every built-in script, and
        /// the whole Fretless and Glissando scripts, which getScript returns as they are.
        /// </summary>
        string scriptTarget;
        string scriptFretless;
        string scriptGlissando;
        /// <summary>
        /// The offered function names, kept so loadMidiData can match a loaded script against each
        /// of them.
        /// </summary>
        string[] functions;

        public ElementPad(PadOptions options)
        {
            // These texts must match the "Polyphonic" test in getScript and the two variants tried
            // in loadMidiData.
            string[] aftertouchTypes = { "Polyphonic", "Channel" };

            scriptTarget = options.scriptTarget.value;
            scriptFretless = options.scriptFretless.value;
            scriptGlissando = options.scriptGlissando.value;

            // Only the mappings and scripts the options provide are offered.
            List<string> functionList = new List<string>();
            // The order of these checks sets the order of the combobox entries.
            if (options.note.enable) functionList.Add("Note");
            if (options.cc.enable) functionList.Add("Control Change");
            if (options.pc.enable) functionList.Add("Program Change");
            if (options.pitchbendChannel.enable) functionList.Add("Pitch Bend");
            if (options.scriptChannel.enable) functionList.Add("Channel selection");
            if (options.scriptVibrato.enable) functionList.Add("Vibrato on/off");
            if (options.scriptBending.enable) functionList.Add("Bending on/off");
            // One Aftertouch entry covers both the polyphonic and channel options; the hidden
            // AftertouchType at packing time decides which script it produces.
            if (options.scriptPolyAftertouch.enable || options.scriptChannelAftertouch.enable) functionList.Add("Aftertouch on/off");
            if (options.scriptSustain.enable) functionList.Add("Sustain on/off");
            if (options.scriptYControl.enable) functionList.Add("Y control on/off");
            if (options.scriptFretless.enable) functionList.Add("Fretless on/off");
            if (options.scriptGlissando.enable) functionList.Add("Glissando on/off");
            functions = functionList.ToArray();

            Setting function = new SettingCellCombobox("Function", "Function", functions, functions, options.function.value) { hidden = !options.function.enable };
            settings.addSetting(function);

            // Every mapping's settings are created even when their option is off, just hidden.
            // Later lookups by name then find them whichever function is chosen.
            addFunctionSetting(function, "Note", new SettingCellCombobox("Note", "Note", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.note.value)), options.note.enable);
            addFunctionSetting(function, "Note", new SettingCellCombobox("NoteChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.noteChannel.value)), options.noteChannel.enable);
            addFunctionSetting(function, "Note", new SettingCellDoubleSlider("NoteVelocity", "Velocity", options.noteVelocity.limitMin, options.noteVelocity.limitMax, options.noteVelocity.valueMin, options.noteVelocity.valueMax), options.noteVelocity.enable);

            addFunctionSetting(function, "Control Change", new SettingCellCombobox("CC", "Control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.cc.value)), options.cc.enable);
            addFunctionSetting(function, "Control Change", new SettingCellCombobox("CCChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.ccChannel.value)), options.ccChannel.enable);
            addFunctionSetting(function, "Control Change", new SettingCellDoubleSlider("CCRange", "Range", options.ccRange.limitMin, options.ccRange.limitMax, options.ccRange.valueMin, options.ccRange.valueMax), options.ccRange.enable);

            addFunctionSetting(function, "Program Change", new SettingCellCombobox("PC", "Program", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.pc.value)), options.pc.enable);
            addFunctionSetting(function, "Program Change", new SettingCellCombobox("PCChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.pcChannel.value)), options.pcChannel.enable);

            addFunctionSetting(function, "Pitch Bend", new SettingCellCombobox("PitchbendChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.pitchbendChannel.value)), options.pitchbendChannel.enable);
            addFunctionSetting(function, "Pitch Bend", new SettingCellDoubleSlider("PitchbendRange", "Range", options.pitchbendRange.limitMin, options.pitchbendRange.limitMax, options.pitchbendRange.valueMin, options.pitchbendRange.valueMax), options.pitchbendRange.enable);

            // ScriptChannel is enabled by the scriptChannel option, but its value comes from the
            // separate scriptChannelValue option.
            addFunctionSetting(function, "Channel selection", new SettingCellCombobox("ScriptChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.scriptChannelValue.value)), options.scriptChannel.enable);

            // Pushed by the modules, not edited on the pad: the aftertouch the "Aftertouch on/off"
            // script toggles, the Y axis of keys, and the pressure maximum (10000, unset, keeps
            // the module's depth).
            settings.addSetting(new SettingCellCombobox("AftertouchType", "Aftertouch", aftertouchTypes, aftertouchTypes, "Channel") { hidden = true });
            // This checkbox is read only in the Note branch of getMidiObjectList and set only from
            // a pad record on load.
            settings.addSetting(new SettingCellCheckbox("YControlEnable", "Y control", 0) { hidden = true });
            settings.addSetting(new SettingCellSlider("Dynamic", "Pressure", 127, 10000) { hidden = true });
        }

        /// <summary>
        /// Adds a setting shown under its function. Without a visible Function (ALL_PADS) the
        /// setting goes to the top level; an option turned off gives a hidden setting.
        /// </summary>
        void addFunctionSetting(Setting function, string functionValue, Setting setting, bool enable)
        {
            // Hiding follows the option, while placement follows whether the Function combobox is
            // visible.
            setting.hidden = !enable;
            if (function.hidden)
                settings.addSetting(setting);
            else
                function.addSetting(setting, functionValue);
        }

        /// <summary>
        /// Script run by a script function, or null for the note and control mappings.
        /// </summary>
        string getScript(string function, string aftertouchType)
        {
            // A built-in script is scriptTarget, a dot and a parameter number, followed by an
            // operator and a value. With ScriptChannel 3, Channel selection gives scriptTarget, a
            // dot, the channel parameter number and "=3;".
            switch (function)
            {
                case "Channel selection":
                    return scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL + "=" + settings.getIntValueOfSetting("ScriptChannel") + ";";
                case "Vibrato on/off":
                    return scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_X + "^1;";
                case "Bending on/off":
                    return scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_VALUE_Y + "^1;";
                case "Aftertouch on/off":
                    // Any AftertouchType other than "Polyphonic" gives the channel aftertouch
                    // script.
                    if (aftertouchType.Equals("Polyphonic"))
                        return scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_POLYPHONIC_AFTERTOUCH + "^1;";
                    return scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL_AFTERTOUCH + "^1;";
                case "Sustain on/off":
                    return scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_SUSTAIN + "^127;";
                case "Y control on/off":
                    // The operand is the OPTION_AXIS_Y bit value, the same bit a Note pad sets in
                    // its options.
                    return scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_OPTIONS + "^" + (int)MidiObject.ELEMENT_OPTIONS.OPTION_AXIS_Y + ";";
                case "Fretless on/off":
                    return scriptFretless;
                case "Glissando on/off":
                    return scriptGlissando;
            }
            // Note, Control Change, Program Change, Pitch Bend and any unlisted text get null,
            // which getMidiObjectList takes to mean a non-script function.
            return null;
        }

        public override List<MidiObject> getMidiObjectList()
        {
            string function = (string)settings.getValueOfSetting("Function");
            string script = getScript(function, (string)settings.getValueOfSetting("AftertouchType"));
            List<MidiObject> midiObjectList = new List<MidiObject>();

            // A script function packs as a button record followed by the script bytes, with
            // commandSize giving their count.
            if (script != null)
            {
                // Encoding.ASCII replaces each character outside ASCII with '?', so such
                // characters do not survive a round trip.
                byte[] command = Encoding.ASCII.GetBytes(script);
                MidiObject.ButtonData buttonData = new MidiObject.ButtonData();
                buttonData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_BUTTON, MidiObject.BUTTON_VERSION);
                buttonData.buttonData.commandSize = (UInt16)command.Length;
                midiObjectList.Add(new MidiObject() { midiElement = buttonData, size = Marshal.SizeOf(typeof(MidiObject.ButtonData)) });
                midiObjectList.Add(new MidiObject() { midiElement = command, size = command.Length });
            }
            else if (function.Equals("Control Change") || function.Equals("Program Change") || function.Equals("Pitch Bend"))
            {
                MidiObject.ControlDataV2 controlData = new MidiObject.ControlDataV2();
                controlData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_CONTROL, MidiObject.ELEMENT_CONTROL_CURRENT_VERSION);
                // Program Change leaves min and max at their defaults, and Pitch Bend leaves the
                // control field at its default, since neither has such settings.
                if (function.Equals("Control Change"))
                {
                    controlData.controlData.controlOptions = (byte)MidiObject.CONTROL_OPTIONS.CONTROL_OPTION_CONTROL_CHANGE;
                    controlData.controlData.channel = (byte)settings.getIntValueOfSetting("CCChannel");
                    controlData.controlData.control_pitchbendMSB = (byte)settings.getIntValueOfSetting("CC");
                    controlData.controlData.min = (Int16)settings.getMinValueOfSetting("CCRange");
                    controlData.controlData.max = (Int16)settings.getMaxValueOfSetting("CCRange");
                }
                else if (function.Equals("Program Change"))
                {
                    controlData.controlData.controlOptions = (byte)MidiObject.CONTROL_OPTIONS.CONTROL_OPTION_PROGRAM_CHANGE;
                    controlData.controlData.channel = (byte)settings.getIntValueOfSetting("PCChannel");
                    controlData.controlData.control_pitchbendMSB = (byte)settings.getIntValueOfSetting("PC");
                }
                else
                {
                    controlData.controlData.controlOptions = (byte)MidiObject.CONTROL_OPTIONS.CONTROL_OPTION_PITCHBEND;
                    controlData.controlData.channel = (byte)settings.getIntValueOfSetting("PitchbendChannel");
                    controlData.controlData.min = (Int16)settings.getMinValueOfSetting("PitchbendRange");
                    controlData.controlData.max = (Int16)settings.getMaxValueOfSetting("PitchbendRange");
                }
                midiObjectList.Add(new MidiObject() { midiElement = controlData, size = Marshal.SizeOf(typeof(MidiObject.ControlDataV2)) });
            }
            else
            {
                // Note, and any Function text not handled above, packs as a pad record.
                MidiObject.PadData padData = new MidiObject.PadData();
                padData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_PAD, MidiObject.PAD_VERSION);
                // Only this branch carries the Y control bit that the module pushes.
                if (settings.getIntValueOfSetting("YControlEnable") == 1)
                    padData.midiElementData.options |= (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_AXIS_Y;
                padData.padData.note = (byte)settings.getIntValueOfSetting("Note");
                padData.padData.channel = (byte)settings.getIntValueOfSetting("NoteChannel");
                padData.padData.velocityMin = (byte)settings.getMinValueOfSetting("NoteVelocity");
                padData.padData.velocityMax = (byte)settings.getMaxValueOfSetting("NoteVelocity");
                midiObjectList.Add(new MidiObject() { midiElement = padData, size = Marshal.SizeOf(typeof(MidiObject.PadData)) });
            }
            return midiObjectList;
        }

        /// <summary>
        /// Reads back whichever record the function packed to: PadData, ControlData V1 or V2, or
        /// ButtonData whose script is matched against the scripts of the offered functions.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            // The first two bytes, type and version, decide which record layout follows.
            byte type = midiData[offset];
            byte version = midiData[offset + 1];

            if (type == (byte)ELEMENTS.ELEMENT_PAD && version == MidiObject.PAD_VERSION)
            {
                MidiObject.PadData padData = (MidiObject.PadData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.PadData));
                // A pad record always loads as the Note function.
                settings.setValueOfSetting("Function", "Note");
                settings.setIntValueOfSetting("Note", padData.padData.note);
                settings.setIntValueOfSetting("NoteChannel", padData.padData.channel);
                settings.setMinValueOfSetting("NoteVelocity", padData.padData.velocityMin);
                settings.setMaxValueOfSetting("NoteVelocity", padData.padData.velocityMax);
                settings.setIntValueOfSetting("YControlEnable", (padData.midiElementData.options & (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_AXIS_Y) != 0 ? 1 : 0);
                settings.setMaxValueOfSetting("Dynamic", padData.midiElementData.depth);
                return Marshal.SizeOf(typeof(MidiObject.PadData));
            }

            if (type == (byte)ELEMENTS.ELEMENT_CONTROL && (version == 1 || version == MidiObject.ELEMENT_CONTROL_CURRENT_VERSION))
            {
                // V1 and V2 begin alike (channel, control, value, options); V2 adds the range.
                MidiObject.ControlDataV1 controlData = (MidiObject.ControlDataV1)MidiObject.structureAt(midiData, offset, typeof(MidiObject.ControlDataV1));
                // For V2, the same bytes are read again with the V2 layout to get the range. For
                // V1 this stays null, and the range settings keep their previous values.
                MidiObject.ControlDataV2 controlDataV2 = null;
                if (version == MidiObject.ELEMENT_CONTROL_CURRENT_VERSION)
                    controlDataV2 = (MidiObject.ControlDataV2)MidiObject.structureAt(midiData, offset, typeof(MidiObject.ControlDataV2));

                // The program change bit is tested first, then pitch bend; a record with neither
                // bit is taken as Control Change.
                if ((controlData.controlData.mode & (byte)MidiObject.CONTROL_OPTIONS.CONTROL_OPTION_PROGRAM_CHANGE) != 0)
                {
                    settings.setValueOfSetting("Function", "Program Change");
                    settings.setIntValueOfSetting("PCChannel", controlData.controlData.channel);
                    settings.setIntValueOfSetting("PC", controlData.controlData.control_pitchbendMSB);
                }
                else if ((controlData.controlData.mode & (byte)MidiObject.CONTROL_OPTIONS.CONTROL_OPTION_PITCHBEND) != 0)
                {
                    settings.setValueOfSetting("Function", "Pitch Bend");
                    settings.setIntValueOfSetting("PitchbendChannel", controlData.controlData.channel);
                    if (controlDataV2 != null)
                    {
                        settings.setMinValueOfSetting("PitchbendRange", controlDataV2.controlData.min);
                        settings.setMaxValueOfSetting("PitchbendRange", controlDataV2.controlData.max);
                    }
                }
                else
                {
                    settings.setValueOfSetting("Function", "Control Change");
                    settings.setIntValueOfSetting("CCChannel", controlData.controlData.channel);
                    settings.setIntValueOfSetting("CC", controlData.controlData.control_pitchbendMSB);
                    if (controlDataV2 != null)
                    {
                        settings.setMinValueOfSetting("CCRange", controlDataV2.controlData.min);
                        settings.setMaxValueOfSetting("CCRange", controlDataV2.controlData.max);
                    }
                }
                // The record's depth becomes the Dynamic maximum, replacing the 10000 marker.
                settings.setMaxValueOfSetting("Dynamic", controlData.midiElementData.depth);
                // The returned size is the marshalled size of the layout that matches the version.
                if (controlDataV2 != null)
                    return Marshal.SizeOf(typeof(MidiObject.ControlDataV2));
                return Marshal.SizeOf(typeof(MidiObject.ControlDataV1));
            }

            if (type == (byte)ELEMENTS.ELEMENT_BUTTON && version == MidiObject.BUTTON_VERSION)
            {
                MidiObject.ButtonData buttonData = (MidiObject.ButtonData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.ButtonData));
                int size = Marshal.SizeOf(typeof(MidiObject.ButtonData));
                // The commandSize bytes right after the record are decoded as ASCII to form the
                // script.
                string script = Encoding.ASCII.GetString(midiData, offset + size, buttonData.buttonData.commandSize);

                // The channel selection script carries its channel; the others are fixed texts, the
                // aftertouch one in either type (the module pushes the type again before packing).
                string channelScript = scriptTarget + "." + (int)MidiObject.SCRIPT_PARAMETERS.SCRIPT_PARAMETER_CHANNEL + "=";
                // Channel selection is recognised by its prefix alone, because its text ends with
                // a variable channel number.
                if (script.StartsWith(channelScript))
                {
                    settings.setValueOfSetting("Function", "Channel selection");
                    // For a script ending in "12;", the text after the prefix is "12;": TrimEnd
                    // removes the semicolon and int.Parse gives 12. A tail that is not a number
                    // makes int.Parse throw FormatException.
                    settings.setIntValueOfSetting("ScriptChannel", int.Parse(script.Substring(channelScript.Length).TrimEnd(';')));
                }
                else
                {
                    // Each offered function's script is tried in both aftertouch variants.
                    // getScript gives null for non-script functions and Equals(null) is false, so
                    // those never match. If several scripts match, the last one wins; if none
                    // does, Function is left unchanged.
                    foreach (string function in functions)
                    {
                        if (script.Equals(getScript(function, "Polyphonic")) || script.Equals(getScript(function, "Channel")))
                            settings.setValueOfSetting("Function", function);
                    }
                }
                // As with the other record kinds, the depth fills the Dynamic maximum.
                settings.setMaxValueOfSetting("Dynamic", buttonData.midiElementData.depth);
                // The count covers the button record and the script bytes after it.
                return size + buttonData.buttonData.commandSize;
            }

            // Any other type or version reports 0 bytes.
            return 0;
        }
    }
}

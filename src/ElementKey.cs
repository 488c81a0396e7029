/*
 * Packs a key's note, channel, velocity range and optional Y-axis control into a KeyDataV2 record,
 * and loads them back from a V1 or V2 record. The Y control settings hang under a checkbox. Its
 * state becomes the OPTION_AXIS_Y bit of the element options rather than a field of its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Key playing a note, with an optional control on its Y axis. Modules use it as the hidden
    /// ALL_KEYS handle whose settings they copy to the key pads. Note is a top-level combobox, so
    /// modules can replace its choices.
    /// </summary>
    public class ElementKey : Element
    {
        public ElementKey(KeyOptions options)
        {

            settings.addSetting(new SettingCellCombobox("Note", "Note", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.note.value)) { hidden = !options.note.enable });
            settings.addSetting(new SettingCellCombobox("Channel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.channel.value)) { hidden = !options.channel.enable });
            ElementRangeOption velocity = options.noteVelocity;
            // The slider's min and max are packed as the pad's velocityMin and velocityMax.
            settings.addSetting(new SettingCellDoubleSlider("NoteVelocity", "Velocity", velocity.limitMin, velocity.limitMax, velocity.valueMin, velocity.valueMax) { hidden = !velocity.enable });

            Setting yControlEnable = new SettingCellCheckbox("YControlEnable", "Y control", options.yControlEnable.value) { hidden = !options.yControlEnable.enable };
            settings.addSetting(yControlEnable);
            // Control and Origin sit under the checkbox value "1", its checked state, but are
            // packed whether or not it is checked.
            yControlEnable.addSetting(new SettingCellCombobox("YControl", "Control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.yControl.value)) { hidden = !options.yControl.enable }, "1");
            yControlEnable.addSetting(new SettingCellCombobox("YControlOrigin", "Origin", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.yControlOrigin.value)) { hidden = !options.yControlOrigin.enable }, "1");
        }

        public override List<MidiObject> getMidiObjectList()
        {
            MidiObject.KeyDataV2 keyData = new MidiObject.KeyDataV2();
            keyData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_KEY, MidiObject.ELEMENT_KEY_CURRENT_VERSION);
            // OPTION_AXIS_Y is ORed into the options from getMidiElementData, leaving their other
            // bits as they are.
            if (settings.getIntValueOfSetting("YControlEnable") == 1)
                keyData.midiElementData.options |= (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_AXIS_Y;
            keyData.keyData.padData.note = (byte)settings.getIntValueOfSetting("Note");
            keyData.keyData.padData.channel = (byte)settings.getIntValueOfSetting("Channel");
            keyData.keyData.padData.velocityMin = (byte)settings.getMinValueOfSetting("NoteVelocity");
            keyData.keyData.padData.velocityMax = (byte)settings.getMaxValueOfSetting("NoteVelocity");
            // The Y control maximum is fixed at 127 and has no setting; loadMidiData does not read
            // it back.
            keyData.keyData.yControlMax = 127;
            // The origin is a 16-bit signed field, while the control number is a single byte.
            keyData.keyData.yControlOrigin = (Int16)settings.getIntValueOfSetting("YControlOrigin");
            keyData.keyData.yControl = (byte)settings.getIntValueOfSetting("YControl");

            List<MidiObject> midiObjectList = new List<MidiObject>();
            midiObjectList.Add(new MidiObject() { midiElement = keyData, size = Marshal.SizeOf(typeof(MidiObject.KeyDataV2)) });
            return midiObjectList;
        }

        /// <summary>
        /// V1 and V2 have the same size and differ only in the last byte (reserved in V1, the fine
        /// control in V2), which is not read.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            // Version 1 and the current version are both read with the V2 structure; any other
            // type or version reports 0 bytes.
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_KEY || (midiData[offset + 1] != 1 && midiData[offset + 1] != MidiObject.ELEMENT_KEY_CURRENT_VERSION))
                return 0;

            MidiObject.KeyDataV2 keyData = (MidiObject.KeyDataV2)MidiObject.structureAt(midiData, offset, typeof(MidiObject.KeyDataV2));

            settings.setIntValueOfSetting("Note", keyData.keyData.padData.note);
            settings.setIntValueOfSetting("Channel", keyData.keyData.padData.channel);
            settings.setMinValueOfSetting("NoteVelocity", keyData.keyData.padData.velocityMin);
            settings.setMaxValueOfSetting("NoteVelocity", keyData.keyData.padData.velocityMax);
            // The checkbox is rebuilt from the OPTION_AXIS_Y bit, mirroring what packing does.
            settings.setIntValueOfSetting("YControlEnable", (keyData.midiElementData.options & (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_AXIS_Y) != 0 ? 1 : 0);
            settings.setIntValueOfSetting("YControlOrigin", keyData.keyData.yControlOrigin);
            settings.setIntValueOfSetting("YControl", keyData.keyData.yControl);

            return Marshal.SizeOf(typeof(MidiObject.KeyDataV2));
        }
    }
}

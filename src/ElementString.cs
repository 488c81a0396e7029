/*
 * Builds the settings of a fretboard string and converts them to and from one fixed-size record.
 * Note, channel, velocity range and mode are editable settings. The fret count is taken once from
 * the options and kept in a field, and the hidden Dynamic setting only receives the element depth
 * on load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// String of a fretboard: plays notes along its frets, fretted or fretless. Note is a top-level
    /// setting, so modules can insert their tuning setting after it.
    /// </summary>
    public class ElementString : Element
    {
        /// <summary>
        /// Fret count copied from the options. loadMidiData never changes it, so a saved record
        /// always carries the constructor's value.
        /// </summary>
        int fretNbr;

        public ElementString(StringOptions options)
        {
            string[] modes = { "Fretted", "Fretless" };

            fretNbr = options.fretNbr.value;

            // Each setting is added at top level, so loading sets them by name with no Function
            // value to pick first.
            settings.addSetting(new SettingCellCombobox("Note", "Note", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.note.value)) { hidden = !options.note.enable });
            settings.addSetting(new SettingCellCombobox("NoteChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.noteChannel.value)) { hidden = !options.noteChannel.enable });
            ElementRangeOption velocity = options.noteVelocity;
            settings.addSetting(new SettingCellDoubleSlider("NoteVelocity", "Velocity", velocity.limitMin, velocity.limitMax, velocity.valueMin, velocity.valueMax) { hidden = !velocity.enable });
            settings.addSetting(new SettingCellCombobox("Mode", "Mode", modes, modes, options.mode.value) { hidden = !options.mode.enable });

            // Pressure maximum pushed by the module; 10000 (unset) keeps the module's depth.
            settings.addSetting(new SettingCellSlider("Dynamic", "Pressure", 127, 10000) { hidden = true });
        }

        public override List<MidiObject> getMidiObjectList()
        {
            MidiObject.StringData stringData = new MidiObject.StringData();
            stringData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_STRING, MidiObject.STRING_VERSION);
            stringData.stringData.note = (byte)settings.getIntValueOfSetting("Note");
            stringData.stringData.channel = (byte)settings.getIntValueOfSetting("NoteChannel");
            stringData.stringData.fretNbr = (byte)fretNbr;
            // Fretted leaves stringOptions at 0; only Fretless sets its bit, which loadMidiData
            // tests to choose the mode back.
            if (settings.getValueOfSetting("Mode").Equals("Fretless"))
                stringData.stringData.stringOptions = (byte)MidiObject.STRING_OPTIONS.STRING_OPTION_FRETLESS;
            // The velocity bounds are cast to byte, so each must lie in 0 to 255 to survive the
            // round trip.
            stringData.stringData.velocityMin = (byte)settings.getMinValueOfSetting("NoteVelocity");
            stringData.stringData.velocityMax = (byte)settings.getMaxValueOfSetting("NoteVelocity");

            List<MidiObject> midiObjectList = new List<MidiObject>();
            midiObjectList.Add(new MidiObject() { midiElement = stringData, size = Marshal.SizeOf(typeof(MidiObject.StringData)) });
            return midiObjectList;
        }

        public override int loadMidiData(byte[] midiData, int offset)
        {
            // Only an exact type and version match is read; any other record returns 0 and changes
            // nothing.
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_STRING || midiData[offset + 1] != MidiObject.STRING_VERSION)
                return 0;

            MidiObject.StringData stringData = (MidiObject.StringData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.StringData));

            settings.setIntValueOfSetting("Note", stringData.stringData.note);
            settings.setIntValueOfSetting("NoteChannel", stringData.stringData.channel);
            settings.setMinValueOfSetting("NoteVelocity", stringData.stringData.velocityMin);
            settings.setMaxValueOfSetting("NoteVelocity", stringData.stringData.velocityMax);
            if ((stringData.stringData.stringOptions & (byte)MidiObject.STRING_OPTIONS.STRING_OPTION_FRETLESS) != 0)
                settings.setValueOfSetting("Mode", "Fretless");
            else
                settings.setValueOfSetting("Mode", "Fretted");
            // The record's depth becomes the maximum of the hidden Dynamic slider; nothing in
            // getMidiObjectList reads it back.
            settings.setMaxValueOfSetting("Dynamic", stringData.midiElementData.depth);

            // No command follows a string record, so the returned count is just the struct size.
            return Marshal.SizeOf(typeof(MidiObject.StringData));
        }
    }
}

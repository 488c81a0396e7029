/*
 * Builds the editor settings of a round control and converts them to and from its binary record.
 * The constructor lays out a Function choice, with the control-change and pitch-bend settings
 * attached under it. getMidiObjectList reads those settings by name into a V2 record, and
 * loadMidiData reads a V1 or V2 record back into the same names. The setting names created in the
 * constructor are the keys the other two methods depend on, so renaming one means changing all
 * three.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Round control sending a control change or a pitch bend as the finger turns around it. The
    /// Function setting picks the mapping; each mapping's settings are its children.
    /// </summary>
    public class ElementRound : Element
    {
        public ElementRound(RoundOptions options)
        {
            string[] modes = { "Absolute", "Relative" };

            // Only mappings whose option is enabled are offered, and if neither cc nor
            // pitchbendChannel is enabled the list is empty. The child settings below are created
            // in every case, with hidden only governing display, so the save and load methods can
            // read and write them by name whatever the choice.
            List<string> functions = new List<string>();
            if (options.cc.enable) functions.Add("Control Change");
            if (options.pitchbendChannel.enable) functions.Add("Pitch Bend");

            Setting function = new SettingCellCombobox("Function", "Function", functions.ToArray(), functions.ToArray(), options.function.value) { hidden = !options.function.enable };
            settings.addSetting(function);

            // The last argument is the Function value this child belongs under. It must match the
            // strings put in functions above, which are also the strings the save and load methods
            // compare against.
            function.addSetting(new SettingCellCombobox("CC", "Control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.cc.value)) { hidden = !options.cc.enable }, "Control Change");
            function.addSetting(new SettingCellCombobox("CCChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.ccChannel.value)) { hidden = !options.ccChannel.enable }, "Control Change");
            function.addSetting(new SettingCellDoubleSlider("CCRange", "Range", options.ccRange.limitMin, options.ccRange.limitMax, options.ccRange.valueMin, options.ccRange.valueMax) { hidden = !options.ccRange.enable }, "Control Change");
            function.addSetting(new SettingCellCombobox("CCMode", "Mode", modes, modes, options.ccMode.value) { hidden = !options.ccMode.enable }, "Control Change");
            function.addSetting(new SettingCellCombobox("CCDemultiplier", "Demultiplier", DEMULTIPLIERS, DEMULTIPLIERS, Utils.stringFromInteger(options.ccDemultiplier.value)) { hidden = !options.ccDemultiplier.enable }, "Control Change");
            Setting cc14Bits = new SettingCellCheckbox("CC14Bits", "14 bits", options.cc14BitsEnable.value) { hidden = !options.cc14BitsEnable.enable };
            function.addSetting(cc14Bits, "Control Change");
            // Fine control sits under the checkbox value "1", which is the value getMidiObjectList
            // tests when deciding whether to write controlFine.
            cc14Bits.addSetting(new SettingCellCombobox("CCFine", "Fine control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.ccFine.value)) { hidden = !options.ccFine.enable }, "1");

            function.addSetting(new SettingCellCombobox("PitchbendChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.pitchbendChannel.value)) { hidden = !options.pitchbendChannel.enable }, "Pitch Bend");
            function.addSetting(new SettingCellDoubleSlider("PitchbendRange", "Range", options.pitchbendRange.limitMin, options.pitchbendRange.limitMax, options.pitchbendRange.valueMin, options.pitchbendRange.valueMax) { hidden = !options.pitchbendRange.enable }, "Pitch Bend");
        }

        /// <summary>
        /// No command follows the record, so its length is 0.
        /// </summary>
        public override List<MidiObject> getMidiObjectList()
        {
            MidiObject.RoundDataV2 roundData = new MidiObject.RoundDataV2();
            roundData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_ROUND, MidiObject.ELEMENT_ROUND_CURRENT_VERSION);
            // CCMode is read whatever Function is, and Relative sets the option bit on top of what
            // getMidiElementData filled in.
            if (settings.getValueOfSetting("CCMode").Equals("Relative"))
                roundData.midiElementData.options |= (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_RELATIVE;
            // Control and demultiplier are written for both functions; the Function branch below
            // only decides roundOptions, channel and the range.
            roundData.roundData.control = (byte)settings.getIntValueOfSetting("CC");
            roundData.roundData.demultiplier = (byte)settings.getIntValueOfSetting("CCDemultiplier");
            // A fine control of 0 means 14 bits are off.
            if (settings.getIntValueOfSetting("CC14Bits") == 1)
                roundData.roundData.controlFine = (byte)settings.getIntValueOfSetting("CCFine");
            // Channel and range come from the settings of the branch matching Function. The other
            // branch's settings stay in the editor but are not written.
            if (settings.getValueOfSetting("Function").Equals("Pitch Bend"))
            {
                roundData.roundData.roundOptions = (byte)MidiObject.ROUND_OPTIONS.ROUND_OPTION_PITCHBEND;
                roundData.roundData.channel = (byte)settings.getIntValueOfSetting("PitchbendChannel");
                roundData.roundData.min = (Int16)settings.getMinValueOfSetting("PitchbendRange");
                roundData.roundData.max = (Int16)settings.getMaxValueOfSetting("PitchbendRange");
            }
            else
            {
                roundData.roundData.roundOptions = (byte)MidiObject.ROUND_OPTIONS.ROUND_OPTION_CONTROL_CHANGE;
                roundData.roundData.channel = (byte)settings.getIntValueOfSetting("CCChannel");
                roundData.roundData.min = (Int16)settings.getMinValueOfSetting("CCRange");
                roundData.roundData.max = (Int16)settings.getMaxValueOfSetting("CCRange");
            }

            List<MidiObject> midiObjectList = new List<MidiObject>();
            // The size is the marshalled V2 struct size, the number of bytes this object
            // contributes to the output.
            midiObjectList.Add(new MidiObject() { midiElement = roundData, size = Marshal.SizeOf(typeof(MidiObject.RoundDataV2)) });
            return midiObjectList;
        }

        /// <summary>
        /// Returns the record size plus the command length it announces. A V1 record has no
        /// function byte and is read as a control change.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            // The first byte is the element type and the second its version; a record of another
            // type returns 0 without touching any setting.
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_ROUND)
                return 0;

            // A V1 record sets only function, control, channel and range. Mode, demultiplier and
            // the 14-bit settings keep whatever values they had before loading.
            if (midiData[offset + 1] == 1)
            {
                MidiObject.RoundDataV1 roundData = (MidiObject.RoundDataV1)MidiObject.structureAt(midiData, offset, typeof(MidiObject.RoundDataV1));
                settings.setValueOfSetting("Function", "Control Change");
                settings.setIntValueOfSetting("CC", roundData.roundData.control);
                settings.setIntValueOfSetting("CCChannel", roundData.roundData.channel);
                settings.setMinValueOfSetting("CCRange", roundData.roundData.min);
                settings.setMaxValueOfSetting("CCRange", roundData.roundData.max);
                // The returned count covers the record and the command bytes after it. For
                // example, a record whose length is 5 returns the struct size plus 5, so the total
                // spans both.
                return Marshal.SizeOf(typeof(MidiObject.RoundDataV1)) + roundData.roundData.length;
            }
            if (midiData[offset + 1] == MidiObject.ELEMENT_ROUND_CURRENT_VERSION)
            {
                MidiObject.RoundDataV2 roundData = (MidiObject.RoundDataV2)MidiObject.structureAt(midiData, offset, typeof(MidiObject.RoundDataV2));
                settings.setValueOfSetting("CCMode", (roundData.midiElementData.options & (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_RELATIVE) != 0 ? "Relative" : "Absolute");
                settings.setIntValueOfSetting("CC", roundData.roundData.control);
                settings.setIntValueOfSetting("CCDemultiplier", roundData.roundData.demultiplier);
                // A controlFine of 0 unchecks 14 bits and leaves CCFine at its previous value. Any
                // other value checks it and loads that number, the reverse of how
                // getMidiObjectList writes it.
                settings.setIntValueOfSetting("CC14Bits", roundData.roundData.controlFine != 0 ? 1 : 0);
                if (roundData.roundData.controlFine != 0)
                    settings.setIntValueOfSetting("CCFine", roundData.roundData.controlFine);
                // The pitch-bend bit decides which branch's channel and range receive the shared
                // channel, min and max fields.
                if ((roundData.roundData.roundOptions & (byte)MidiObject.ROUND_OPTIONS.ROUND_OPTION_PITCHBEND) != 0)
                {
                    settings.setValueOfSetting("Function", "Pitch Bend");
                    settings.setIntValueOfSetting("PitchbendChannel", roundData.roundData.channel);
                    settings.setMinValueOfSetting("PitchbendRange", roundData.roundData.min);
                    settings.setMaxValueOfSetting("PitchbendRange", roundData.roundData.max);
                }
                else
                {
                    settings.setValueOfSetting("Function", "Control Change");
                    settings.setIntValueOfSetting("CCChannel", roundData.roundData.channel);
                    settings.setMinValueOfSetting("CCRange", roundData.roundData.min);
                    settings.setMaxValueOfSetting("CCRange", roundData.roundData.max);
                }
                return Marshal.SizeOf(typeof(MidiObject.RoundDataV2)) + roundData.roundData.length;
            }
            // An unknown version also returns 0, with no setting changed.
            return 0;
        }
    }
}

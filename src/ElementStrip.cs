/*
 * Builds the settings of a linear strip and converts them to and from its binary record. The
 * constructor attaches control-change and pitch-bend settings under a Function choice and adds a
 * top-level Orientation. getMidiObjectList packs them into a V2 record. loadMidiData reads a V1 or
 * V2 record, with loadStripData decoding the fields both versions share. The setting names are the
 * keys that tie the three steps together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Linear strip sending a control change or a pitch bend along its length. The Function
    /// setting picks the mapping; each mapping's settings are its children.
    /// </summary>
    public class ElementStrip : Element
    {
        public ElementStrip(StripOptions options)
        {
            string[] modes = { "Absolute", "Relative" };
            string[] orientations = { "Vertical", "Horizontal" };

            // Only enabled mappings become Function choices, but every child setting below is
            // created regardless. getMidiObjectList can therefore read the CC and pitch-bend
            // values by name even when one mapping is not offered.
            List<string> functions = new List<string>();
            if (options.cc.enable) functions.Add("Control Change");
            if (options.pitchbendChannel.enable) functions.Add("Pitch Bend");

            Setting function = new SettingCellCombobox("Function", "Function", functions.ToArray(), functions.ToArray(), options.function.value) { hidden = !options.function.enable };
            settings.addSetting(function);

            // The second argument names the Function value the child belongs under. It must equal
            // the strings in functions and the ones compared in getMidiObjectList and
            // loadStripData.
            function.addSetting(new SettingCellCombobox("CC", "Control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.cc.value)) { hidden = !options.cc.enable }, "Control Change");
            function.addSetting(new SettingCellCombobox("CCChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.ccChannel.value)) { hidden = !options.ccChannel.enable }, "Control Change");
            function.addSetting(new SettingCellDoubleSlider("CCRange", "Range", options.ccRange.limitMin, options.ccRange.limitMax, options.ccRange.valueMin, options.ccRange.valueMax) { hidden = !options.ccRange.enable }, "Control Change");
            function.addSetting(new SettingCellCombobox("CCMode", "Mode", modes, modes, options.ccMode.value) { hidden = !options.ccMode.enable }, "Control Change");
            function.addSetting(new SettingCellCombobox("CCDemultiplier", "Demultiplier", DEMULTIPLIERS, DEMULTIPLIERS, Utils.stringFromInteger(options.ccDemultiplier.value)) { hidden = !options.ccDemultiplier.enable }, "Control Change");
            Setting cc14Bits = new SettingCellCheckbox("CC14Bits", "14 bits", options.cc14BitsEnable.value) { hidden = !options.cc14BitsEnable.enable };
            function.addSetting(cc14Bits, "Control Change");
            // CCFine is attached under the checkbox value "1", matching the == 1 test when saving.
            cc14Bits.addSetting(new SettingCellCombobox("CCFine", "Fine control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.ccFine.value)) { hidden = !options.ccFine.enable }, "1");

            function.addSetting(new SettingCellCombobox("PitchbendChannel", "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(options.pitchbendChannel.value)) { hidden = !options.pitchbendChannel.enable }, "Pitch Bend");
            function.addSetting(new SettingCellDoubleSlider("PitchbendRange", "Range", options.pitchbendRange.limitMin, options.pitchbendRange.limitMax, options.pitchbendRange.valueMin, options.pitchbendRange.valueMax) { hidden = !options.pitchbendRange.enable }, "Pitch Bend");

            // Orientation is top level, not under Function, so it applies to both mappings and is
            // stored as its own bit in stripOptions.
            settings.addSetting(new SettingCellCombobox("Orientation", "Orientation", orientations, orientations, options.orientation.value) { hidden = !options.orientation.enable });
        }

        public override List<MidiObject> getMidiObjectList()
        {
            MidiObject.StripDataV2 stripData = new MidiObject.StripDataV2();
            stripData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_STRIP, MidiObject.ELEMENT_STRIP_CURRENT_VERSION);
            // The relative bit is ORed onto the options that getMidiElementData returned,
            // whichever Function is chosen.
            if (settings.getValueOfSetting("CCMode").Equals("Relative"))
                stripData.midiElementData.options |= (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_RELATIVE;
            stripData.stripData.control = (byte)settings.getIntValueOfSetting("CC");
            stripData.stripData.demultiplier = (byte)settings.getIntValueOfSetting("CCDemultiplier");
            // A fine control of 0 means 14 bits are off.
            if (settings.getIntValueOfSetting("CC14Bits") == 1)
                stripData.stripData.controlFine = (byte)settings.getIntValueOfSetting("CCFine");
            // The branch assigns stripOptions with =, which is why the horizontal bit is ORed in
            // afterwards; setting orientation first would be wiped here.
            if (settings.getValueOfSetting("Function").Equals("Pitch Bend"))
            {
                stripData.stripData.stripOptions = (byte)MidiObject.STRIP_OPTIONS.STRIP_OPTION_PITCHBEND;
                stripData.stripData.channel = (byte)settings.getIntValueOfSetting("PitchbendChannel");
                stripData.stripData.min = (Int16)settings.getMinValueOfSetting("PitchbendRange");
                stripData.stripData.max = (Int16)settings.getMaxValueOfSetting("PitchbendRange");
            }
            else
            {
                stripData.stripData.stripOptions = (byte)MidiObject.STRIP_OPTIONS.STRIP_OPTION_CONTROL_CHANGE;
                stripData.stripData.channel = (byte)settings.getIntValueOfSetting("CCChannel");
                stripData.stripData.min = (Int16)settings.getMinValueOfSetting("CCRange");
                stripData.stripData.max = (Int16)settings.getMaxValueOfSetting("CCRange");
            }
            // Example: Pitch Bend with Horizontal gives STRIP_OPTION_PITCHBEND |
            // STRIP_OPTION_HORIZONTAL, and loadStripData tests each bit separately to restore both
            // settings.
            if (settings.getValueOfSetting("Orientation").Equals("Horizontal"))
                stripData.stripData.stripOptions |= (byte)MidiObject.STRIP_OPTIONS.STRIP_OPTION_HORIZONTAL;

            List<MidiObject> midiObjectList = new List<MidiObject>();
            // A strip record carries no command, so only the struct itself is emitted.
            midiObjectList.Add(new MidiObject() { midiElement = stripData, size = Marshal.SizeOf(typeof(MidiObject.StripDataV2)) });
            return midiObjectList;
        }

        public override int loadMidiData(byte[] midiData, int offset)
        {
            // Byte 0 is the element type and byte 1 the version; a different type returns 0 and
            // leaves every setting as it was.
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_STRIP)
                return 0;

            // V1 has the shared fields only, so demultiplier and the 14-bit settings keep their
            // previous values. Both versions return just the struct size, with nothing after it.
            if (midiData[offset + 1] == 1)
            {
                MidiObject.StripDataV1 stripData = (MidiObject.StripDataV1)MidiObject.structureAt(midiData, offset, typeof(MidiObject.StripDataV1));
                loadStripData(stripData.midiElementData, stripData.stripData.control, stripData.stripData.channel, stripData.stripData.stripOptions, stripData.stripData.min, stripData.stripData.max);
                return Marshal.SizeOf(typeof(MidiObject.StripDataV1));
            }
            if (midiData[offset + 1] == MidiObject.ELEMENT_STRIP_CURRENT_VERSION)
            {
                MidiObject.StripDataV2 stripData = (MidiObject.StripDataV2)MidiObject.structureAt(midiData, offset, typeof(MidiObject.StripDataV2));
                loadStripData(stripData.midiElementData, stripData.stripData.control, stripData.stripData.channel, stripData.stripData.stripOptions, stripData.stripData.min, stripData.stripData.max);
                // Demultiplier and controlFine exist only in V2. A controlFine of 0 unchecks 14
                // bits and leaves CCFine untouched, mirroring how a save writes 0 when the box is
                // off.
                settings.setIntValueOfSetting("CCDemultiplier", stripData.stripData.demultiplier);
                settings.setIntValueOfSetting("CC14Bits", stripData.stripData.controlFine != 0 ? 1 : 0);
                if (stripData.stripData.controlFine != 0)
                    settings.setIntValueOfSetting("CCFine", stripData.stripData.controlFine);
                return Marshal.SizeOf(typeof(MidiObject.StripDataV2));
            }
            // An unrecognised version returns 0 without changing any setting.
            return 0;
        }

        /// <summary>
        /// Fields common to the V1 and V2 records.
        /// </summary>
        void loadStripData(MidiObject.MidiElementData midiElementData, byte control, byte channel, byte stripOptions, Int16 min, Int16 max)
        {
            // Mode, control and orientation are restored first, independent of the function. Then
            // the pitch-bend bit decides whether the shared channel, min and max go to the
            // pitch-bend or the CC settings.
            settings.setValueOfSetting("CCMode", (midiElementData.options & (UInt16)MidiObject.ELEMENT_OPTIONS.OPTION_RELATIVE) != 0 ? "Relative" : "Absolute");
            settings.setIntValueOfSetting("CC", control);
            settings.setValueOfSetting("Orientation", (stripOptions & (byte)MidiObject.STRIP_OPTIONS.STRIP_OPTION_HORIZONTAL) != 0 ? "Horizontal" : "Vertical");
            if ((stripOptions & (byte)MidiObject.STRIP_OPTIONS.STRIP_OPTION_PITCHBEND) != 0)
            {
                // The other group's channel and range are not touched, so they keep their earlier
                // values.
                settings.setValueOfSetting("Function", "Pitch Bend");
                settings.setIntValueOfSetting("PitchbendChannel", channel);
                settings.setMinValueOfSetting("PitchbendRange", min);
                settings.setMaxValueOfSetting("PitchbendRange", max);
            }
            else
            {
                settings.setValueOfSetting("Function", "Control Change");
                settings.setIntValueOfSetting("CCChannel", channel);
                settings.setMinValueOfSetting("CCRange", min);
                settings.setMaxValueOfSetting("CCRange", max);
            }
        }
    }
}

/*
 * Edits a touch area's per-axis control change settings and converts them to and from the area's
 * binary record. The constructor builds one checkbox-rooted group of settings per axis by calling
 * addAxis with the axis letter. Every later lookup rebuilds the same names by concatenation, so
 * packing and loading depend on those names staying identical. getMidiObjectList reads each axis
 * through getByte, getAreaOptions and getControlFine into an AreaDataV2 record. loadMidiData
 * accepts a V1 or V2 record and writes its fields back through loadAxis and, for V2 only,
 * loadAxisV2.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Touch area (or bubble) sending a control change on each of its X, Y and Z (pressure) axes.
    /// Each axis has an Enable checkbox whose children are the axis settings, named with the axis
    /// letter (ChannelX, RangeY, ...).
    /// </summary>
    public class ElementArea : Element
    {
        /// <summary>
        /// The three calls differ only in the axis letter and that axis's options. The letter
        /// becomes the suffix of every setting name that getMidiObjectList reads and loadAxis
        /// writes.
        /// </summary>
        public ElementArea(AreaOptions options)
        {
            addAxis("X", options.enableX, options.channelX, options.controlX, options.rangeX, options.modeX, options.startValueX, options.demultiplierX, options.enableCC14BitsX, options.ccFineX);
            addAxis("Y", options.enableY, options.channelY, options.controlY, options.rangeY, options.modeY, options.startValueY, options.demultiplierY, options.enableCC14BitsY, options.ccFineY);
            addAxis("Z", options.enableZ, options.channelZ, options.controlZ, options.rangeZ, options.modeZ, options.startValueZ, options.demultiplierZ, options.enableCC14BitsZ, options.ccFineZ);

            // Pressure maximum pushed by the module; 10000 (unset) keeps the module's depth.
            settings.addSetting(new SettingCellSlider("Dynamic", "Pressure", 127, 10000) { hidden = true });
        }

        /// <summary>
        /// Each setting is created even when its option is off, just hidden, because
        /// getMidiObjectList reads every axis setting by name without checking visibility. The
        /// children are added under the Enable checkbox with the value "1", its checked state. Fine
        /// control is nested one level deeper, in the same way, under the 14 bits checkbox.
        /// </summary>
        void addAxis(string axis, ElementIntOption enable, ElementIntOption channel, ElementIntOption control, ElementRangeOption range, ElementStringOption mode, ElementIntOption startValue, ElementIntOption demultiplier, ElementIntOption cc14Bits, ElementIntOption ccFine)
        {
            // These two texts are compared in getAreaOptions and set in loadAxis, so a change here
            // must be made there too.
            string[] modes = { "Absolute", "Relative" };

            Setting enableSetting = new SettingCellCheckbox("Enable" + axis, axis + " axis", enable.value) { hidden = !enable.enable };
            settings.addSetting(enableSetting);

            enableSetting.addSetting(new SettingCellCombobox("Channel" + axis, "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(channel.value)) { hidden = !channel.enable }, "1");
            enableSetting.addSetting(new SettingCellCombobox("Control" + axis, "Control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(control.value)) { hidden = !control.enable }, "1");
            // The double slider holds a min and a max, which packing reads separately through
            // getMinValueOfSetting and getMaxValueOfSetting.
            enableSetting.addSetting(new SettingCellDoubleSlider("Range" + axis, "Range", range.limitMin, range.limitMax, range.valueMin, range.valueMax) { hidden = !range.enable }, "1");
            enableSetting.addSetting(new SettingCellCombobox("Mode" + axis, "Mode", modes, modes, mode.value) { hidden = !mode.enable }, "1");
            enableSetting.addSetting(new SettingCellCombobox("StartValue" + axis, "Origin", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(startValue.value)) { hidden = !startValue.enable }, "1");
            enableSetting.addSetting(new SettingCellCombobox("Demultiplier" + axis, "Demultiplier", DEMULTIPLIERS, DEMULTIPLIERS, Utils.stringFromInteger(demultiplier.value)) { hidden = !demultiplier.enable }, "1");
            Setting cc14BitsSetting = new SettingCellCheckbox("CC14Bits" + axis, "14 bits", cc14Bits.value) { hidden = !cc14Bits.enable };
            enableSetting.addSetting(cc14BitsSetting, "1");
            cc14BitsSetting.addSetting(new SettingCellCombobox("CCFine" + axis, "Fine control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(ccFine.value)) { hidden = !ccFine.enable }, "1");
        }

        /// <summary>
        /// Narrows an integer setting to a byte with an explicit cast. In an unchecked context a
        /// value above 255 keeps only its low 8 bits, so 300 would be written as 44.
        /// </summary>
        byte getByte(string name)
        {
            return (byte)settings.getIntValueOfSetting(name);
        }

        /// <summary>
        /// A disabled axis returns only the disabled flag, so its Mode is not stored: an axis
        /// packed while unchecked reads back through loadAxis as Absolute. An enabled axis gets the
        /// control change mode, plus the relative flag when Mode is "Relative".
        /// </summary>
        byte getAreaOptions(string axis)
        {
            if (settings.getIntValueOfSetting("Enable" + axis) == 0)
                return (byte)MidiObject.AREA_OPTIONS.AREA_MODE_DISABLED;
            if (settings.getValueOfSetting("Mode" + axis).Equals("Relative"))
                return (byte)(MidiObject.AREA_OPTIONS.AREA_MODE_CONTROL_CHANGE | MidiObject.AREA_OPTIONS.AREA_RELATIVE_AXIS);
            return (byte)MidiObject.AREA_OPTIONS.AREA_MODE_CONTROL_CHANGE;
        }

        /// <summary>
        /// A fine control of 0 means 14 bits are off.
        /// </summary>
        byte getControlFine(string axis)
        {
            // With 14 bits checked, the chosen fine control is written even when it is 0, and
            // loadAxisV2 then reads that 0 back as 14 bits off.
            if (settings.getIntValueOfSetting("CC14Bits" + axis) == 1)
                return getByte("CCFine" + axis);
            return 0;
        }

        public override List<MidiObject> getMidiObjectList()
        {
            // Packing writes only the V2 layout; V1 is handled only when loading.
            MidiObject.AreaDataV2 areaData = new MidiObject.AreaDataV2();
            areaData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_AREA, MidiObject.ELEMENT_AREA_CURRENT_VERSION);
            areaData.areaData.controlX = getByte("ControlX");
            areaData.areaData.controlY = getByte("ControlY");
            areaData.areaData.controlZ = getByte("ControlZ");
            areaData.areaData.channelX = getByte("ChannelX");
            areaData.areaData.channelY = getByte("ChannelY");
            areaData.areaData.channelZ = getByte("ChannelZ");
            areaData.areaData.areaOptionsX = getAreaOptions("X");
            areaData.areaData.areaOptionsY = getAreaOptions("Y");
            areaData.areaData.areaOptionsZ = getAreaOptions("Z");
            areaData.areaData.demultiplierX = getByte("DemultiplierX");
            areaData.areaData.demultiplierY = getByte("DemultiplierY");
            areaData.areaData.demultiplierZ = getByte("DemultiplierZ");
            areaData.areaData.controlFineX = getControlFine("X");
            areaData.areaData.controlFineY = getControlFine("Y");
            areaData.areaData.controlFineZ = getControlFine("Z");
            areaData.areaData.originX = getByte("StartValueX");
            areaData.areaData.originY = getByte("StartValueY");
            areaData.areaData.originZ = getByte("StartValueZ");
            // The range limits go out as 16-bit signed values, unlike the one-byte fields above.
            areaData.areaData.minX = (Int16)settings.getMinValueOfSetting("RangeX");
            areaData.areaData.minY = (Int16)settings.getMinValueOfSetting("RangeY");
            areaData.areaData.minZ = (Int16)settings.getMinValueOfSetting("RangeZ");
            areaData.areaData.maxX = (Int16)settings.getMaxValueOfSetting("RangeX");
            areaData.areaData.maxY = (Int16)settings.getMaxValueOfSetting("RangeY");
            areaData.areaData.maxZ = (Int16)settings.getMaxValueOfSetting("RangeZ");

            List<MidiObject> midiObjectList = new List<MidiObject>();
            // The size is the marshalled size of AreaDataV2, so the byte count follows that
            // struct's layout.
            midiObjectList.Add(new MidiObject() { midiElement = areaData, size = Marshal.SizeOf(typeof(MidiObject.AreaDataV2)) });
            return midiObjectList;
        }

        public override int loadMidiData(byte[] midiData, int offset)
        {
            // The first byte is the element type and the second its version; on any mismatch, 0
            // bytes are reported as read.
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_AREA)
                return 0;

            // A V1 record has no demultiplier, fine control or origin, so those settings keep
            // whatever values they held before loading.
            if (midiData[offset + 1] == 1)
            {
                MidiObject.AreaDataV1 areaData = (MidiObject.AreaDataV1)MidiObject.structureAt(midiData, offset, typeof(MidiObject.AreaDataV1));
                loadAxis("X", areaData.areaData.controlX, areaData.areaData.channelX, areaData.areaData.areaOptionsX, areaData.areaData.minX, areaData.areaData.maxX);
                loadAxis("Y", areaData.areaData.controlY, areaData.areaData.channelY, areaData.areaData.areaOptionsY, areaData.areaData.minY, areaData.areaData.maxY);
                loadAxis("Z", areaData.areaData.controlZ, areaData.areaData.channelZ, areaData.areaData.areaOptionsZ, areaData.areaData.minZ, areaData.areaData.maxZ);
                // The record's depth becomes the hidden Dynamic maximum, replacing the unset
                // marker 10000 from the constructor.
                settings.setMaxValueOfSetting("Dynamic", areaData.midiElementData.depth);
                return Marshal.SizeOf(typeof(MidiObject.AreaDataV1));
            }
            if (midiData[offset + 1] == MidiObject.ELEMENT_AREA_CURRENT_VERSION)
            {
                MidiObject.AreaDataV2 areaData = (MidiObject.AreaDataV2)MidiObject.structureAt(midiData, offset, typeof(MidiObject.AreaDataV2));
                loadAxis("X", areaData.areaData.controlX, areaData.areaData.channelX, areaData.areaData.areaOptionsX, areaData.areaData.minX, areaData.areaData.maxX);
                loadAxis("Y", areaData.areaData.controlY, areaData.areaData.channelY, areaData.areaData.areaOptionsY, areaData.areaData.minY, areaData.areaData.maxY);
                loadAxis("Z", areaData.areaData.controlZ, areaData.areaData.channelZ, areaData.areaData.areaOptionsZ, areaData.areaData.minZ, areaData.areaData.maxZ);
                loadAxisV2("X", areaData.areaData.demultiplierX, areaData.areaData.controlFineX, areaData.areaData.originX);
                loadAxisV2("Y", areaData.areaData.demultiplierY, areaData.areaData.controlFineY, areaData.areaData.originY);
                loadAxisV2("Z", areaData.areaData.demultiplierZ, areaData.areaData.controlFineZ, areaData.areaData.originZ);
                settings.setMaxValueOfSetting("Dynamic", areaData.midiElementData.depth);
                return Marshal.SizeOf(typeof(MidiObject.AreaDataV2));
            }
            return 0;
        }

        /// <summary>
        /// Fields of an axis common to the V1 and V2 records.
        /// </summary>
        void loadAxis(string axis, byte control, byte channel, byte areaOptions, Int16 min, Int16 max)
        {
            // Enable is the inverse of the disabled bit, and Mode is taken from the relative bit
            // alone, independently of Enable.
            settings.setIntValueOfSetting("Enable" + axis, (areaOptions & (byte)MidiObject.AREA_OPTIONS.AREA_MODE_DISABLED) != 0 ? 0 : 1);
            settings.setValueOfSetting("Mode" + axis, (areaOptions & (byte)MidiObject.AREA_OPTIONS.AREA_RELATIVE_AXIS) != 0 ? "Relative" : "Absolute");
            settings.setIntValueOfSetting("Control" + axis, control);
            settings.setIntValueOfSetting("Channel" + axis, channel);
            settings.setMinValueOfSetting("Range" + axis, min);
            settings.setMaxValueOfSetting("Range" + axis, max);
        }

        void loadAxisV2(string axis, byte demultiplier, byte controlFine, byte origin)
        {
            settings.setIntValueOfSetting("Demultiplier" + axis, demultiplier);
            settings.setIntValueOfSetting("CC14Bits" + axis, controlFine != 0 ? 1 : 0);
            // CCFine is set only when non-zero, so with 14 bits off the fine control chosen
            // earlier stays in place.
            if (controlFine != 0)
                settings.setIntValueOfSetting("CCFine" + axis, controlFine);
            settings.setIntValueOfSetting("StartValue" + axis, origin);
        }
    }
}

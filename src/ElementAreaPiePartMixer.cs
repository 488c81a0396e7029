/*
 * Edits the options of one pie-shaped part and packs them, with its outline, into a polygon record
 * holding up to six vertices. The constructor keeps the angle shift, opening and maximum radius
 * from the options. It also creates a Function combobox, a zero-return checkbox and three
 * checkbox-rooted axis groups. getMidiObjectList reads these by name into AreaPiePartMixerDataV2
 * and folds the function and checkboxes into one options byte. loadMidiData reverses that byte and
 * the axis fields, while the three geometry numbers are written but never read back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Pie part (petal) of a mixer, drawn from geometryMM, sending a control change on each of
    /// its axes (angle, radius, pressure). Each axis has an Enable checkbox whose children are the
    /// axis settings. The record uses the polygon header with up to 6 vertices.
    /// </summary>
    public class ElementAreaPiePartMixer : Element
    {
        /// <summary>
        /// These are copied from the options in the constructor and written unchanged on each pack.
        /// No setting edits them, and loadMidiData leaves them as they are.
        /// </summary>
        short angleShift;
        short angleOpening;
        short maxRho;

        public ElementAreaPiePartMixer(AreaPiePartMixerOptions options)
        {
            // These texts are matched in getMidiObjectList and set in loadMidiData; any other
            // Function value packs as the angle/radius mode.
            string[] functions = { "Angle/Radius", "Fader", "Mixer" };

            angleShift = options.angleShift;
            angleOpening = options.angleOpening;
            maxRho = options.maxRho;

            settings.addSetting(new SettingCellCombobox("Function", "Function", functions, functions, options.function.value) { hidden = !options.function.enable });
            settings.addSetting(new SettingCellCheckbox("ZeroReturn", "Zero return", options.zeroReturn.value) { hidden = !options.zeroReturn.enable });
            // The axis names Axis1, Axis2 and AxisZ become suffixes, giving settings such as
            // EnableAxis1 and RangeAxisZ that packing and loading look up by name.
            addAxis("Axis1", options.enableAxis1, options.channelAxis1, options.controlAxis1, options.rangeAxis1);
            addAxis("Axis2", options.enableAxis2, options.channelAxis2, options.controlAxis2, options.rangeAxis2);
            addAxis("AxisZ", options.enableAxisZ, options.channelAxisZ, options.controlAxisZ, options.rangeAxisZ);

            // Pressure maximum pushed by the module; 10000 (unset) keeps the module's depth.
            settings.addSetting(new SettingCellSlider("Dynamic", "Pressure", 127, 10000) { hidden = true });
        }

        /// <summary>
        /// Works like the touch area's axis groups but without mode, origin, demultiplier or 14
        /// bits. Each setting exists even when hidden, so the lookups by name find it.
        /// </summary>
        void addAxis(string axis, ElementIntOption enable, ElementIntOption channel, ElementIntOption control, ElementRangeOption range)
        {

            Setting enableSetting = new SettingCellCheckbox("Enable" + axis, axis, enable.value) { hidden = !enable.enable };
            settings.addSetting(enableSetting);

            enableSetting.addSetting(new SettingCellCombobox("Channel" + axis, "Channel", MIDI_CHANNELS, MIDI_CHANNELS, Utils.stringFromInteger(channel.value)) { hidden = !channel.enable }, "1");
            enableSetting.addSetting(new SettingCellCombobox("Control" + axis, "Control", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(control.value)) { hidden = !control.enable }, "1");
            enableSetting.addSetting(new SettingCellDoubleSlider("Range" + axis, "Range", range.limitMin, range.limitMax, range.valueMin, range.valueMax) { hidden = !range.enable }, "1");
        }

        byte getByte(string name)
        {
            return (byte)settings.getIntValueOfSetting(name);
        }

        public override List<MidiObject> getMidiObjectList()
        {
            MidiObject.AreaPiePartMixerDataV2 mixerData = new MidiObject.AreaPiePartMixerDataV2();
            // The polygon header is filled field by field from the element's id, layer and
            // options, with the vertex count taken from geometryMM.
            mixerData.midiElementPolygonData6.polygonData.midiHeader.type = (byte)ELEMENTS.ELEMENT_AREA_PIE_PART_MIXER;
            mixerData.midiElementPolygonData6.polygonData.midiHeader.version = MidiObject.ELEMENT_AREA_PIE_PART_MIXER_CURRENT_VERSION;
            mixerData.midiElementPolygonData6.polygonData.vertexNbr = (byte)geometryMM.Count;
            mixerData.midiElementPolygonData6.polygonData.id = (byte)elementId;
            mixerData.midiElementPolygonData6.polygonData.layerNbr = (byte)layerNbr;
            mixerData.midiElementPolygonData6.polygonData.options = (UInt16)midiOptions;
            // Both arrays are sized 6 whatever the vertex count, and unused slots stay 0.
            // geometryMM must hold at most 6 points, or the loop indexes past the arrays.
            mixerData.midiElementPolygonData6.vertexX = new UInt16[6];
            mixerData.midiElementPolygonData6.vertexY = new UInt16[6];
            for (int i = 0; i < geometryMM.Count; i++)
            {
                // Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4
                // before the cast to unsigned 16 bits.
                mixerData.midiElementPolygonData6.vertexX[i] = (UInt16)Math.Round(geometryMM[i].x);
                mixerData.midiElementPolygonData6.vertexY[i] = (UInt16)Math.Round(geometryMM[i].y);
            }
            mixerData.midiElementPolygonData6.z = z;
            mixerData.midiElementPolygonData6.depth = depth;
            // 10000 is the unset marker, and any other Dynamic maximum replaces the depth: a
            // maximum of 100 writes depth 100.
            if (settings.getMaxValueOfSetting("Dynamic") != 10000)
                mixerData.midiElementPolygonData6.depth = (byte)settings.getMaxValueOfSetting("Dynamic");

            mixerData.areaPiePartData.controlAxis1 = getByte("ControlAxis1");
            mixerData.areaPiePartData.controlAxis2 = getByte("ControlAxis2");
            mixerData.areaPiePartData.controlAxisZ = getByte("ControlAxisZ");
            mixerData.areaPiePartData.channelAxis1 = getByte("ChannelAxis1");
            mixerData.areaPiePartData.channelAxis2 = getByte("ChannelAxis2");
            mixerData.areaPiePartData.channelAxisZ = getByte("ChannelAxisZ");
            // Range ends are narrowed to one byte each here, unlike the 16-bit ranges of the touch
            // area.
            mixerData.areaPiePartData.valueMinAxis1 = (byte)settings.getMinValueOfSetting("RangeAxis1");
            mixerData.areaPiePartData.valueMaxAxis1 = (byte)settings.getMaxValueOfSetting("RangeAxis1");
            mixerData.areaPiePartData.valueMinAxis2 = (byte)settings.getMinValueOfSetting("RangeAxis2");
            mixerData.areaPiePartData.valueMaxAxis2 = (byte)settings.getMaxValueOfSetting("RangeAxis2");
            mixerData.areaPiePartData.valueMinAxisZ = (byte)settings.getMinValueOfSetting("RangeAxisZ");
            mixerData.areaPiePartData.valueMaxAxisZ = (byte)settings.getMaxValueOfSetting("RangeAxisZ");
            mixerData.areaPiePartData.angleShift = angleShift;
            mixerData.areaPiePartData.angleOpening = angleOpening;
            mixerData.areaPiePartData.maxRho = maxRho;

            // Mode in the low bits, then one bit per enabled axis and the zero return.
            byte mixerOptions = (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_RHO_THETA;
            // Fader and Mixer replace the default mode; any other text keeps the angle/radius
            // mode.
            if (settings.getValueOfSetting("Function").Equals("Fader"))
                mixerOptions = (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_FADER;
            else if (settings.getValueOfSetting("Function").Equals("Mixer"))
                mixerOptions = (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_MIXER;
            // Each checked box ORs in its own bit. For example, the Fader mode with Axis1 and zero
            // return checked gives the Fader bits plus those two flags.
            if (settings.getIntValueOfSetting("EnableAxis1") == 1)
                mixerOptions |= (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ENABLE_AXIS1;
            if (settings.getIntValueOfSetting("EnableAxis2") == 1)
                mixerOptions |= (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ENABLE_AXIS2;
            if (settings.getIntValueOfSetting("EnableAxisZ") == 1)
                mixerOptions |= (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ENABLE_AXISZ;
            if (settings.getIntValueOfSetting("ZeroReturn") == 1)
                mixerOptions |= (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ZERO_RETURN;
            mixerData.areaPiePartData.Options = mixerOptions;

            List<MidiObject> midiObjectList = new List<MidiObject>();
            midiObjectList.Add(new MidiObject() { midiElement = mixerData, size = Marshal.SizeOf(typeof(MidiObject.AreaPiePartMixerDataV2)) });
            return midiObjectList;
        }

        /// <summary>
        /// V1 and V2 records have the same layout.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            // Both accepted versions are read with the V2 structure and report the V2 size; any
            // other type or version reports 0 bytes.
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_AREA_PIE_PART_MIXER || (midiData[offset + 1] != 1 && midiData[offset + 1] != MidiObject.ELEMENT_AREA_PIE_PART_MIXER_CURRENT_VERSION))
                return 0;

            MidiObject.AreaPiePartMixerDataV2 mixerData = (MidiObject.AreaPiePartMixerDataV2)MidiObject.structureAt(midiData, offset, typeof(MidiObject.AreaPiePartMixerDataV2));
            MidiObject._AreaPiePartMixerDataV2 data = mixerData.areaPiePartData;

            settings.setIntValueOfSetting("ControlAxis1", data.controlAxis1);
            settings.setIntValueOfSetting("ControlAxis2", data.controlAxis2);
            settings.setIntValueOfSetting("ControlAxisZ", data.controlAxisZ);
            settings.setIntValueOfSetting("ChannelAxis1", data.channelAxis1);
            settings.setIntValueOfSetting("ChannelAxis2", data.channelAxis2);
            settings.setIntValueOfSetting("ChannelAxisZ", data.channelAxisZ);
            settings.setMinValueOfSetting("RangeAxis1", data.valueMinAxis1);
            settings.setMaxValueOfSetting("RangeAxis1", data.valueMaxAxis1);
            settings.setMinValueOfSetting("RangeAxis2", data.valueMinAxis2);
            settings.setMaxValueOfSetting("RangeAxis2", data.valueMaxAxis2);
            settings.setMinValueOfSetting("RangeAxisZ", data.valueMinAxisZ);
            settings.setMaxValueOfSetting("RangeAxisZ", data.valueMaxAxisZ);

            // Only the masked mode bits pick the Function; a mode that is neither Fader nor Mixer
            // shows as Angle/Radius.
            byte mode = (byte)(data.Options & (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_MASK);
            if (mode == (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_FADER)
                settings.setValueOfSetting("Function", "Fader");
            else if (mode == (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_MIXER)
                settings.setValueOfSetting("Function", "Mixer");
            else
                settings.setValueOfSetting("Function", "Angle/Radius");
            // Each flag is tested on its own, so the enable and zero-return bits read back
            // independently of the mode.
            settings.setIntValueOfSetting("EnableAxis1", (data.Options & (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ENABLE_AXIS1) != 0 ? 1 : 0);
            settings.setIntValueOfSetting("EnableAxis2", (data.Options & (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ENABLE_AXIS2) != 0 ? 1 : 0);
            settings.setIntValueOfSetting("EnableAxisZ", (data.Options & (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ENABLE_AXISZ) != 0 ? 1 : 0);
            settings.setIntValueOfSetting("ZeroReturn", (data.Options & (byte)MidiObject.AREA_PIE_PART_MIXER_OPTIONS.AREA_PIE_PART_MIXER_MODE_ZERO_RETURN) != 0 ? 1 : 0);
            // The record's depth becomes the Dynamic maximum. The next pack writes it back as
            // depth unless it equals 10000.
            settings.setMaxValueOfSetting("Dynamic", mixerData.midiElementPolygonData6.depth);

            return Marshal.SizeOf(typeof(MidiObject.AreaPiePartMixerDataV2));
        }
    }
}

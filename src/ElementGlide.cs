/*
 * Packs a glide element as a GlideDataV1 record followed by the ids of the elements it covers, and
 * reads the pitch range back from such a record. The count and the ids come only from the options
 * given to the constructor; Pitch range is the only editable setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace editor
{
    /// <summary>
    /// Glide area laid over the keys: sliding across it bends the pitch over PitchRange
    /// semitones. The record is followed by the ids of the elements it covers.
    /// </summary>
    public class ElementGlide : Element
    {
        int pitchNbr;
        byte[] elementIds;

        public ElementGlide(GlideOptions options)
        {

            pitchNbr = options.elementNbr.value;
            // Each listed id is parsed from text into a byte; byte.Parse throws for text that is
            // not a number from 0 to 255.
            elementIds = options.elementList.values.Select(id => byte.Parse((string)id)).ToArray();

            settings.addSetting(new SettingCellCombobox("PitchRange", "Pitch range", MIDI_VALUES, MIDI_VALUES, Utils.stringFromInteger(options.pitchRange.value)) { hidden = !options.pitchRange.enable });
        }

        public override List<MidiObject> getMidiObjectList()
        {
            MidiObject.GlideDataV1 glideData = new MidiObject.GlideDataV1();
            glideData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_GLIDE, MidiObject.ELEMENT_GLIDE_CURRENT_VERSION);
            glideData.glideData.pitchRange = (byte)settings.getIntValueOfSetting("PitchRange");
            glideData.glideData.pitchNbr = (byte)pitchNbr;
            // The id count goes into the record so a reader knows how many id bytes follow it.
            glideData.glideData.size = (byte)elementIds.Length;

            List<MidiObject> midiObjectList = new List<MidiObject>();
            midiObjectList.Add(new MidiObject() { midiElement = glideData, size = Marshal.SizeOf(typeof(MidiObject.GlideDataV1)) });
            midiObjectList.Add(new MidiObject() { midiElement = elementIds, size = elementIds.Length });
            return midiObjectList;
        }

        /// <summary>
        /// Returns the record size plus the element ids that follow it.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_GLIDE || midiData[offset + 1] != MidiObject.ELEMENT_GLIDE_CURRENT_VERSION)
                return 0;

            MidiObject.GlideDataV1 glideData = (MidiObject.GlideDataV1)MidiObject.structureAt(midiData, offset, typeof(MidiObject.GlideDataV1));

            settings.setIntValueOfSetting("PitchRange", glideData.glideData.pitchRange);

            // The ids after the record are skipped by adding their count, so elementIds keep the
            // constructor's values.
            return Marshal.SizeOf(typeof(MidiObject.GlideDataV1)) + glideData.glideData.size;
        }
    }
}

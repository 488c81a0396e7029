using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace editor
{
    /// <summary>
    /// Button running a script when touched. Modules write the script just before packing
    /// (octave shifts, strip limits); the record is followed by the script bytes.
    /// </summary>
    public class ElementButton : Element
    {
        public string script { get; set; }

        /// <summary>
        /// A button has no options of its own; every module passes null.
        /// </summary>
        public ElementButton(object options)
        {
            script = "";
        }

        public override List<MidiObject> getMidiObjectList()
        {
            byte[] command = Encoding.ASCII.GetBytes(script);

            MidiObject.ButtonData buttonData = new MidiObject.ButtonData();
            buttonData.midiElementData = getMidiElementData(ELEMENTS.ELEMENT_BUTTON, MidiObject.BUTTON_VERSION);
            buttonData.buttonData.commandSize = (UInt16)command.Length;

            List<MidiObject> midiObjectList = new List<MidiObject>();
            midiObjectList.Add(new MidiObject() { midiElement = buttonData, size = Marshal.SizeOf(typeof(MidiObject.ButtonData)) });
            midiObjectList.Add(new MidiObject() { midiElement = command, size = command.Length });
            return midiObjectList;
        }

        /// <summary>
        /// Returns the record size plus the script bytes that follow it.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_BUTTON || midiData[offset + 1] != MidiObject.BUTTON_VERSION)
                return 0;

            MidiObject.ButtonData buttonData = (MidiObject.ButtonData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.ButtonData));
            int size = Marshal.SizeOf(typeof(MidiObject.ButtonData));

            script = Encoding.ASCII.GetString(midiData, offset + size, buttonData.buttonData.commandSize);
            return size + buttonData.buttonData.commandSize;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace editor
{
    /// <summary>
    /// Init script of a module, run once when the module starts. It has no geometry: the record
    /// is a bare header and the script size, followed by the script bytes.
    /// </summary>
    public class ElementScript : Element
    {
        public string script { get; set; }

        /// <summary>
        /// A script has no options of its own; every module passes null.
        /// </summary>
        public ElementScript(object options)
        {
            script = "";
        }

        public override List<MidiObject> getMidiObjectList()
        {
            byte[] command = Encoding.ASCII.GetBytes(script);

            MidiObject.ScriptData scriptData = new MidiObject.ScriptData();
            scriptData.midiHeader.type = (byte)ELEMENTS.ELEMENT_SCRIPT;
            scriptData.midiHeader.version = MidiObject.SCRIPT_VERSION;
            scriptData.commandSize = (UInt16)command.Length;

            List<MidiObject> midiObjectList = new List<MidiObject>();
            midiObjectList.Add(new MidiObject() { midiElement = scriptData, size = Marshal.SizeOf(typeof(MidiObject.ScriptData)) });
            midiObjectList.Add(new MidiObject() { midiElement = command, size = command.Length });
            return midiObjectList;
        }

        /// <summary>
        /// Returns the record size plus the script bytes that follow it.
        /// </summary>
        public override int loadMidiData(byte[] midiData, int offset)
        {
            if (midiData[offset] != (byte)ELEMENTS.ELEMENT_SCRIPT || midiData[offset + 1] != MidiObject.SCRIPT_VERSION)
                return 0;

            MidiObject.ScriptData scriptData = (MidiObject.ScriptData)MidiObject.structureAt(midiData, offset, typeof(MidiObject.ScriptData));
            int size = Marshal.SizeOf(typeof(MidiObject.ScriptData));

            script = Encoding.ASCII.GetString(midiData, offset + size, scriptData.commandSize);
            return size + scriptData.commandSize;
        }
    }
}

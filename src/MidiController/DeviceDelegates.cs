using System.Management;


namespace MidiController
{
    /// <summary>
    /// This interface receives module slot changes from a RensaviaDevice.
    /// </summary>
    public interface RensaviaDeviceDelegate
    {
        //callback on appearance / disappearance of the module on the slot "slotNbr"
        void moduleDidAppearOnSlot(int slotNbr, int type, int version, int color, int options, RensaviaDevice device);
        void moduleDidDisappearOnSlot(int slotNbr, RensaviaDevice device);
    }

    public interface MidiDeviceDelegate
    {
        /// <summary>
        /// This method receives raw bytes from a MIDI device.
        /// </summary>
        void onDataReceived(byte[] data);
    }

    public interface MidiCommunicationDelegate
    {
        void onMidiReceived(byte[] data, int size);
    }
}

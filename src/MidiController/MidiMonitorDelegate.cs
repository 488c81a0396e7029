/*
 * Callbacks for MidiDevice plug and unplug notifications.
 */
using System.Management;


namespace MidiController
{
    public interface MidiMonitorDelegate
    {
        void onDevicePlugged(MidiDevice device);
        void onDeviceUnplugged(MidiDevice device);
    }
}

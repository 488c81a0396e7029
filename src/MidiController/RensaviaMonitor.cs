/*
 * Watches MIDI plug events through a MidiMonitor that it creates in its constructor and registers
 * itself with; start and stop are passed straight through. A plugged device that connects
 * successfully is wrapped in a RensaviaDevice, which subscribes to its data, then stored and
 * announced. An unplugged device is matched by reference, announced, and then removed.
 */
using System.Collections.Generic;

namespace MidiController
{
   public class RensaviaMonitor : MidiMonitorDelegate
   {
      private MidiMonitor midiMonitor;
      private List<RensaviaDevice> rensaviaDeviceList;
      public delegate void OnRensaviaDevicePluggedHandler(RensaviaDevice device);
      public event OnRensaviaDevicePluggedHandler onRensaviaDevicePluggedHandler;
      public delegate void OnRensaviaDeviceUnpluggedHandler(RensaviaDevice device);
      public event OnRensaviaDeviceUnpluggedHandler onRensaviaDeviceUnpluggedHandler;

      // ----------------------------------------------------------------------------
      public void onDevicePlugged(MidiDevice device)
      {
         // A device whose connect() fails is neither wrapped nor listed, so its later unplug finds
         // no match.
         if (device.connect())
         {
            RensaviaDevice rensaviaDevice = new RensaviaDevice();
            rensaviaDevice.device = device;
            rensaviaDevice.name = device.name;
            rensaviaDeviceList.Add(rensaviaDevice);
            if (onRensaviaDevicePluggedHandler != null)
            {
               onRensaviaDevicePluggedHandler(rensaviaDevice);
            }
         }
      }

      // ----------------------------------------------------------------------------
      public void onDeviceUnplugged(MidiDevice device)
      {
         // Removing from the list inside this foreach works only because break exits before the
         // enumerator advances again.
         foreach (RensaviaDevice rensaviaDevice in rensaviaDeviceList)
         {
            if (rensaviaDevice.device == device)
            {
               if (onRensaviaDeviceUnpluggedHandler != null)
               {
                  // Subscribers are notified before the device is removed from the list.
                  onRensaviaDeviceUnpluggedHandler.Invoke(rensaviaDevice);
               }
               rensaviaDeviceList.Remove(rensaviaDevice);
               break;
            }
         }
      }

      // ----------------------------------------------------------------------------
      public RensaviaMonitor()
      {
         rensaviaDeviceList = new List<RensaviaDevice>();
         this.midiMonitor = new MidiMonitor();
         this.midiMonitor.addDelegate(this);
      }

      // ----------------------------------------------------------------------------
      public void start()
      {
         this.midiMonitor.start();
      }

      // ----------------------------------------------------------------------------
      public void stop()
      {
         this.midiMonitor.stop();
      }
   }
}

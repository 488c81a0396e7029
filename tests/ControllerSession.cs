/*
 * Runs a RensaviaMonitor for a test and records what it reports. The constructor subscribes to
 * plug and unplug events, starts the monitor and blocks until the first controller is reported,
 * keeping it in device. Plug and unplug reports, and the slot callbacks this object receives as a
 * device delegate, are queued in blocking collections that the next* methods take from, failing
 * the test after WAIT milliseconds. Dispose stops the monitor, waits for open devices to reach
 * zero and then restores the one static simulated controller that every session shares, which is
 * why parallel tests are disabled for the assembly.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Midi;
using MidiController;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace editor.Tests
{
    /// <summary>
    /// A RensaviaMonitor started as MainWindow starts it, with the controller it reports and the
    /// slot changes that reach a RensaviaDeviceDelegate, as Device registers one.
    /// </summary>
    public class ControllerSession : RensaviaDeviceDelegate, IDisposable
    {
        /// <summary>
        /// Timeout in milliseconds for every queue take and for the wait in Dispose.
        /// </summary>
        public const int WAIT = 8000;

        public static SimulatedController controller
        {
            get { return Win32API.controller; }
        }

        public readonly RensaviaMonitor monitor = new RensaviaMonitor();
        public readonly BlockingCollection<RensaviaDevice> plugged = new BlockingCollection<RensaviaDevice>();
        public readonly BlockingCollection<RensaviaDevice> unplugged = new BlockingCollection<RensaviaDevice>();
        public readonly BlockingCollection<string> slotChanges = new BlockingCollection<string>();
        public RensaviaDevice device;
        /// <summary>
        /// Count of plug reports minus unplug reports, changed atomically in the handlers and
        /// polled by Dispose.
        /// </summary>
        private int openDevices;

        public ControllerSession()
        {
            monitor.onRensaviaDevicePluggedHandler += d =>
            {
                System.Threading.Interlocked.Increment(ref openDevices);
                // The delegate is added before the device is queued, so a test that takes it from
                // plugged already receives its slot changes.
                d.addDelegate(this);
                plugged.Add(d);
            };
            monitor.onRensaviaDeviceUnpluggedHandler += d =>
            {
                System.Threading.Interlocked.Decrement(ref openDevices);
                unplugged.Add(d);
            };
            monitor.start();
            // Blocks for up to WAIT and fails the assertion if no controller is reported.
            device = nextPlugged();
        }

        public RensaviaDevice nextPlugged()
        {
            RensaviaDevice d;
            Assert.True(plugged.TryTake(out d, WAIT), "no controller was reported");
            return d;
        }

        public RensaviaDevice nextUnplugged()
        {
            RensaviaDevice d;
            Assert.True(unplugged.TryTake(out d, WAIT), "no unplug was reported");
            return d;
        }

        public string nextSlotChange()
        {
            string change;
            Assert.True(slotChanges.TryTake(out change, WAIT), "no slot change arrived");
            return change;
        }

        public void moduleDidAppearOnSlot(int slotNbr, int type, int version, int color, int options, RensaviaDevice device)
        {
            // Each change becomes one string so a test can check it with a single Assert.Equal,
            // e.g. "slot 2: type 10 version 3 color 4 options 2".
            slotChanges.Add($"slot {slotNbr}: type {type} version {version} color {color} options {options}");
        }

        public void moduleDidDisappearOnSlot(int slotNbr, RensaviaDevice device)
        {
            slotChanges.Add($"slot {slotNbr}: empty");
        }

        public static string embeddedFirmware(string name)
        {
            // For "Firmware_Sensor_build9034" this reads the resource
            // editor.Firmwares.Firmware_Sensor_build9034.hex from the assembly that holds
            // RensaviaDevice.
            using (Stream stream = typeof(RensaviaDevice).Assembly.GetManifestResourceStream("editor.Firmwares." + name + ".hex"))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Stops the monitor, waits until the ports are free, and puts the controller back as it
        /// starts: plugged, with the FLASHING limitation.
        /// </summary>
        public void Dispose()
        {
            monitor.stop();
            DateTime start = DateTime.Now;
            // Polls every millisecond until every reported device is unplugged; after WAIT it
            // gives up silently and restores the controller anyway.
            while (openDevices > 0 && (DateTime.Now - start).TotalMilliseconds < WAIT)
                System.Threading.Thread.Sleep(1);
            controller.plug();
            controller.hardwareLimitations = 1;
        }
    }
}

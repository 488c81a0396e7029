/*
 * Finds the MIDI ports of supported devices, opens matching input and output pairs as MidiDevice
 * objects, and tells registered delegates when devices appear or close. A scan runs on start and
 * then every 2 seconds from a timer, and the USB event handlers also rescan. The Win32 input
 * callback forwards sysex buffers to the MidiDevice that owns the input handle and reports closed
 * inputs. deviceList is used by the scans and by the callback, so it is changed under a lock and
 * read through snapshots.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Management;
using System.Linq;
using Midi;

namespace MidiController
{
    /// <summary>
    /// Monitors plug/remove of Midi Devices
    /// </summary>
    public class MidiMonitor
    {
        List<MidiMonitorDelegate> delegateList;
        System.Timers.Timer timer;
        /// <summary>
        /// Set before midiInOpen and cleared by the callback on MIM_OPEN. The scan waits on it
        /// before using the new handle.
        /// </summary>
        bool waitForOpening;
        ManagementEventWatcher insertWatcher;
        ManagementEventWatcher removeWatcher;
        /// <summary>
        /// Held in a field so the delegate passed to midiInOpen stays reachable for as long as this
        /// monitor is.
        /// </summary>
        Win32API.MidiInProc inputCallbackDelegate;

        /// <summary>
        /// A new delegate is told at once about every device already open. Duplicate registrations
        /// are ignored.
        /// </summary>
        public void addDelegate(MidiMonitorDelegate midiMonitorDelegate)
        {
            if (delegateList.Contains(midiMonitorDelegate))
                return;

            delegateList.Add(midiMonitorDelegate);

            // call the new delegate with already known devices
            foreach (MidiDevice midiDevice in knownDevices())
            {
                midiMonitorDelegate.onDevicePlugged(midiDevice);
            }
        }

        public void removeDelegate(MidiMonitorDelegate midiMonitorDelegate)
        {
            delegateList.Remove(midiMonitorDelegate);
        }

        /// <summary>
        /// Each USB arrival or removal triggers a full rescan of the input ports.
        /// </summary>
        private void onUsbInserted(object sender, EventArrivedEventArgs e)
        {
            Console.WriteLine("USB insert");
            updateMidiDeviceList();
        }

        private void onUsbRemoved(object sender, EventArrivedEventArgs e)
        {
            Console.WriteLine("USB remove");
            updateMidiDeviceList();
        }

        uint lastInputDeviceNbr;
        /// <summary>
        /// Running total of sysex bytes handed to devices.
        /// </summary>
        int nbReceived;
        List<MidiDevice> deviceList;
        /// <summary>
        /// The header pointer queued for each opened input is recorded here.
        /// </summary>
        List<IntPtr> longMsgBufferList;

        /// <summary>
        /// Handles three messages from the input driver. Open ends the scan's wait, close removes
        /// the device and notifies the delegates, and long data delivers a sysex buffer to its
        /// device.
        /// </summary>
        private void InputCallback(Win32API.HMIDIIN hMidiIn, Win32API.MidiInMessage wMsg, UIntPtr dwInstance, UIntPtr dwParam1, UIntPtr dwParam2)
        {
            if (wMsg == Win32API.MidiInMessage.MIM_OPEN)
            {
                waitForOpening = false;
            }
            else if (wMsg == Win32API.MidiInMessage.MIM_CLOSE)
            {
                // see if the device is in the deviceList
                foreach (MidiDevice midiDevice in knownDevices())
                {
                    // Devices are matched by their input handle.
                    if (midiDevice.midiInHandle.handle == hMidiIn.handle)
                    {
                        // Delegates are notified before the device leaves the list.
                        foreach (MidiMonitorDelegate midiMonitorDelegate in delegateList)
                        {
                            midiMonitorDelegate.onDeviceUnplugged(midiDevice);
                        }
                        lock (deviceList)
                            deviceList.Remove(midiDevice);
                        break;
                    }
                }
            }
            else if (wMsg == Win32API.MidiInMessage.MIM_LONGDATA)
            {
                // Sysex message 
                IntPtr lpHdr = (IntPtr)(long)(ulong)dwParam1;   // Get the pointer to the MIDIHDR data structure
                // dwParam1 carries the address of the MIDIHDR whose buffer was filled.
                Win32API.MIDIHDR hdr = (Win32API.MIDIHDR)Marshal.PtrToStructure(lpHdr,typeof(Win32API.MIDIHDR));

                byte[] dataBuffer=null;
                int nbRecorded = hdr.dwBytesRecorded;

                if (nbRecorded == 0)
                    return;

                dataBuffer = new byte[nbRecorded];
                // The bytes are copied out before the buffer is handed back, since the driver may
                // refill it once it is re-added.
                Marshal.Copy(hdr.lpData, dataBuffer, 0, nbRecorded);

                // Clear the dwBytesRecorded so windows can refill the buffer
                hdr.dwBytesRecorded = 0;
                // The cleared count is written back into the unmanaged header before it is queued
                // again.
                Marshal.StructureToPtr(hdr, lpHdr, false);

                UInt32 midiInOutSize = (UInt32)Marshal.SizeOf(typeof(Win32API.MIDIHDR));

                // Recycle the buffer
                Win32API.midiInAddBuffer(hMidiIn, lpHdr, midiInOutSize);

                // find the midiDevice
                foreach (MidiDevice midiDevice in knownDevices())
                {
                    if (midiDevice.midiInHandle.handle == hMidiIn.handle)
                    {
                        // onMidiReceived parses the copy on this callback thread, and the device's
                        // waiting methods see its flags change from here.
                        nbReceived += nbRecorded;
                        midiDevice.onMidiReceived(dataBuffer, nbRecorded);
                    }
                }
            }
        }

        // the device list is changed by the timer and the input callback : it is read through a copy
        private List<MidiDevice> knownDevices()
        {
            // Locking on the list itself matches the locks taken where devices are added and
            // removed.
            lock (deviceList)
                return deviceList.ToList();
        }

        /// <summary>
        /// No device is found until start runs the first scan.
        /// </summary>
        public MidiMonitor()
        {
            inputCallbackDelegate = InputCallback;
            deviceList = new List<MidiDevice>();
            delegateList = new List<MidiMonitorDelegate>();
            longMsgBufferList = new List<IntPtr>();
        }

        /// <summary>
        /// The first scan runs on the caller's thread. Later scans run from the timer every 2000 ms
        /// on thread-pool threads, so delegates can be called from either.
        /// </summary>
        public void start()
        {
            lastInputDeviceNbr = 0;
            // fetch all devices and try to open them
            updateMidiDeviceList();

            // create a timer to periodically fetch devices
            timer = new System.Timers.Timer(2000);
            //hook up the Elapsed event for the timer. 
            timer.Elapsed += onTimer;
            timer.AutoReset = true;
            timer.Start();
        }

        /// <summary>
        /// Stops rescanning, then closes the input and output handles of each known device.
        /// </summary>
        public void stop()
        {
            timer.Stop();

            foreach (MidiDevice midiDevice in knownDevices())
            {
                if (Win32API.midiInClose(midiDevice.midiInHandle) != Win32API.MMRESULT.MIDIERR_BASE)
                {
                    Win32API.midiInStop(midiDevice.midiInHandle);
                    Win32API.midiInReset(midiDevice.midiInHandle);
                    Win32API.midiInClose(midiDevice.midiInHandle);
                }
                Win32API.midiOutClose(midiDevice.midiOutHandle);
            }
        }

        private void onTimer(Object source, System.Timers.ElapsedEventArgs e)
        {
            lastInputDeviceNbr = Win32API.midiInGetNumDevs();
            updateMidiDeviceList();
        }

        /// <summary>
        /// For each input port with one of the three accepted names, opens it with the shared
        /// callback, opens the first accepted output port that succeeds, and waits for MIM_OPEN.
        /// With both handles it queues a 64-byte input buffer and publishes a new MidiDevice to the
        /// list and the delegates. With only one handle it closes both. Input is not started here:
        /// MidiDevice.connect does that.
        /// </summary>
        private void updateMidiDeviceList()
        {
            uint numInDevs = Win32API.midiInGetNumDevs();

            // check all input
            for (uint i = 0; i < numInDevs; i++)
            {
                Win32API.MIDIINCAPS midiInCaps = new Win32API.MIDIINCAPS();

                if (Win32API.midiInGetDevCaps((UIntPtr)i, out midiInCaps) == Win32API.MMRESULT.MMSYSERR_NOERROR)
                {
                    if ((midiInCaps.szPname == "MIDIIN2 (Rensavia)") ||
                        (midiInCaps.szPname == "Rensavia Bootloader") ||
                        (midiInCaps.szPname == "Rensavia Bootloader loader"))
                    {
                        Win32API.HMIDIOUT hmidiOut = new Win32API.HMIDIOUT();
                        hmidiOut.handle = (IntPtr)0;
                        Win32API.HMIDIIN hmidiIn = new Win32API.HMIDIIN();
                        hmidiIn.handle = (IntPtr)0;


                        // MIM_OPEN can arrive while midiInOpen is still running, so the flag is
                        // set first.
                        waitForOpening = true;
                        if (Win32API.midiInOpen(out hmidiIn, (UIntPtr)i, inputCallbackDelegate, (UIntPtr)0) == Win32API.MMRESULT.MMSYSERR_NOERROR)
                        {
                            uint numOutDevs = Win32API.midiOutGetNumDevs();

                            // check all output
                            for (uint j = 0; j < numOutDevs; j++)
                            {
                                Win32API.MIDIOUTCAPS midiOutCaps = new Win32API.MIDIOUTCAPS();

                                // Outputs are matched by name alone, not paired with the input by
                                // index, so the first accepted output that opens is used.
                                if (Win32API.midiOutGetDevCaps((UIntPtr)j, out midiOutCaps) == Win32API.MMRESULT.MMSYSERR_NOERROR)
                                {
                                    if ((midiOutCaps.szPname == "MIDIOUT2 (Rensavia)") ||
                                        (midiOutCaps.szPname == "Rensavia Bootloader") ||
                                        (midiOutCaps.szPname == "Rensavia Bootloader loader"))
                                    {
                                        // A failed open leaves the loop to try the next port.
                                        if (Win32API.midiOutOpen(out hmidiOut, (UIntPtr)j, null, (UIntPtr)0) == Win32API.MMRESULT.MMSYSERR_NOERROR)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            // wait until we're sure that the handle is opened
                            while (waitForOpening)
                            {
                                System.Threading.Thread.Sleep(1);
                            }

                            // A zero handle means that side never opened.
                            if ((hmidiIn.handle != (IntPtr)0) && (hmidiOut.handle != (IntPtr)0))
                            {
                                IntPtr headerPtr;

                                //
                                //  Prepare the midi input buffer
                                //
                                UInt32 midiInOutSize = (UInt32)Marshal.SizeOf(typeof(Win32API.MIDIHDR));

                                Win32API.MIDIHDR midiHeader;
                                midiHeader = new Win32API.MIDIHDR();
                                // 64 bytes, the size of the FileDumpData and FileDumpHeader
                                // layouts MidiDevice reads.
                                midiHeader.lpData = Marshal.AllocHGlobal(64);
                                midiHeader.dwBufferLength = 64;
                                midiHeader.dwFlags = 0;

                                try
                                {
                                    headerPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32API.MIDIHDR)));
                                }
                                catch (Exception)
                                {
                                    Marshal.FreeHGlobal(midiHeader.lpData);
                                    throw;
                                }

                                try
                                {
                                    Marshal.StructureToPtr(midiHeader, headerPtr, false);
                                }
                                catch (Exception)
                                {
                                    Marshal.FreeHGlobal(midiHeader.lpData);
                                    Marshal.FreeHGlobal(headerPtr);

                                    throw;
                                }

                                // Prepared and queued so the driver has somewhere to write sysex.
                                // InputCallback queues it again after each fill.
                                Win32API.midiInPrepareHeader(hmidiIn, headerPtr, midiInOutSize);
                                Win32API.midiInAddBuffer(hmidiIn, headerPtr, midiInOutSize);

                                longMsgBufferList.Add(headerPtr);

                                MidiDevice midiDevice = new MidiDevice();

                                midiDevice.midiInHandle = hmidiIn;
                                midiDevice.midiOutHandle = hmidiOut;
                                midiDevice.name = midiInCaps.szPname;
                                // Some port names are replaced by a display name.
                                if (midiDevice.name.Equals("MIDIIN2 (Rensavia)") || midiDevice.name.Equals("Rensavia"))
                                    midiDevice.name = "Joué";

                                // Added under the same lock that knownDevices takes.
                                lock (deviceList)
                                    deviceList.Add(midiDevice);

                                // Delegates are told only once the device is in the list, so a
                                // close reported from then on finds it.
                                foreach (MidiMonitorDelegate midiMonitorDelegate in delegateList)
                                {
                                    midiMonitorDelegate.onDevicePlugged(midiDevice);
                                }
                            }
                            else
                            {
                                // close everything cause it's useless
                                Win32API.midiInClose(hmidiIn);
                                hmidiIn.handle = (IntPtr)0;
                                Win32API.midiOutClose(hmidiOut);
                                hmidiOut.handle = (IntPtr)0;
                            }
                        }
                    }
                }
            }
        }
    }
}

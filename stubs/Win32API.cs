// Stand-in for the outside winmm MIDI wrapper Midi.Win32API, which no package registry serves, and
// for the controller plugged into it (SimulatedController.cs). Only the members the editor calls
// are here. The ports are those of the one simulated controller: MIM_OPEN is sent before
// midiInOpen returns, a port opens once only, each sysex message fills one queued input buffer
// and reaches the MidiInProc callback from one delivery thread, midiOutLongMsg copies what it is
// given before it returns, and an unplug or a reboot is reported with MIM_CLOSE and frees the ports.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Midi
{
    public static class Win32API
    {
        public struct HMIDIIN
        {
            public IntPtr handle;
        }

        public struct HMIDIOUT
        {
            public IntPtr handle;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MIDIHDR
        {
            public IntPtr lpData;
            public int dwBufferLength;
            public int dwBytesRecorded;
            public IntPtr dwUser;
            public int dwFlags;
            public IntPtr lpNext;
            public IntPtr reserved;
            public int dwOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public IntPtr[] dwReserved;
        }

        public struct MIDIINCAPS
        {
            public string szPname;
        }

        public struct MIDIOUTCAPS
        {
            public string szPname;
        }

        public enum MMRESULT
        {
            MMSYSERR_NOERROR = 0,
            MMSYSERR_BADDEVICEID = 2,
            MMSYSERR_ALLOCATED = 4,
            MMSYSERR_INVALHANDLE = 5,
            MIDIERR_BASE = 64,
            MIDIERR_STILLPLAYING = 65
        }

        public enum MidiInMessage
        {
            MIM_OPEN = 0x3C1,
            MIM_CLOSE = 0x3C2,
            MIM_LONGDATA = 0x3C4
        }

        public delegate void MidiInProc(HMIDIIN hMidiIn, MidiInMessage wMsg, UIntPtr dwInstance, UIntPtr dwParam1, UIntPtr dwParam2);
        public delegate void MidiOutProc(HMIDIOUT hMidiOut, uint wMsg, UIntPtr dwInstance, UIntPtr dwParam1, UIntPtr dwParam2);

        private const int MHDR_DONE = 1;

        /// <summary>
        /// The controller behind the ports; tests reach it here.
        /// </summary>
        public static readonly SimulatedController controller = new SimulatedController();

        private static readonly object sync = new object();
        private static readonly Queue<Action> deliveries = new Queue<Action>();
        private static Thread deliveryThread;
        private static int lastHandle;

        // the input port: its handle (0 when free), callback, start state and queued buffers
        private static IntPtr inHandle;
        private static MidiInProc inCallback;
        private static UIntPtr inInstance;
        private static bool inStarted;
        private static readonly Queue<IntPtr> inBuffers = new Queue<IntPtr>();
        private static IntPtr outHandle;

        private static string inName
        {
            get { return controller.inBootloader ? "Rensavia Bootloader" : "MIDIIN2 (Rensavia)"; }
        }

        private static string outName
        {
            get { return controller.inBootloader ? "Rensavia Bootloader" : "MIDIOUT2 (Rensavia)"; }
        }

        private static bool isOpen(HMIDIIN hMidiIn)
        {
            return hMidiIn.handle != IntPtr.Zero && hMidiIn.handle == inHandle;
        }

        private static bool isOpen(HMIDIOUT hMidiOut)
        {
            return hMidiOut.handle != IntPtr.Zero && hMidiOut.handle == outHandle;
        }

        public static uint midiInGetNumDevs()
        {
            return controller.plugged ? 1u : 0u;
        }

        public static uint midiOutGetNumDevs()
        {
            return controller.plugged ? 1u : 0u;
        }

        public static MMRESULT midiInGetDevCaps(UIntPtr id, out MIDIINCAPS caps)
        {
            caps = new MIDIINCAPS();
            if ((uint)id >= midiInGetNumDevs())
                return MMRESULT.MMSYSERR_BADDEVICEID;
            caps.szPname = inName;
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiOutGetDevCaps(UIntPtr id, out MIDIOUTCAPS caps)
        {
            caps = new MIDIOUTCAPS();
            if ((uint)id >= midiOutGetNumDevs())
                return MMRESULT.MMSYSERR_BADDEVICEID;
            caps.szPname = outName;
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiInOpen(out HMIDIIN hMidiIn, UIntPtr id, MidiInProc callback, UIntPtr instance)
        {
            hMidiIn = new HMIDIIN();
            lock (sync)
            {
                if ((uint)id >= midiInGetNumDevs())
                    return MMRESULT.MMSYSERR_BADDEVICEID;
                if (inHandle != IntPtr.Zero)
                    return MMRESULT.MMSYSERR_ALLOCATED;
                inHandle = (IntPtr)(++lastHandle);
                inCallback = callback;
                inInstance = instance;
                inStarted = false;
                inBuffers.Clear();
                hMidiIn.handle = inHandle;
            }
            callback(hMidiIn, MidiInMessage.MIM_OPEN, instance, UIntPtr.Zero, UIntPtr.Zero);
            return MMRESULT.MMSYSERR_NOERROR;
        }

        /// <summary>
        /// The callback and instance are ignored in this stub, so no output message ever reaches
        /// the MidiOutProc given here.
        /// </summary>
        public static MMRESULT midiOutOpen(out HMIDIOUT hMidiOut, UIntPtr id, MidiOutProc callback, UIntPtr instance)
        {
            hMidiOut = new HMIDIOUT();
            lock (sync)
            {
                if ((uint)id >= midiOutGetNumDevs())
                    return MMRESULT.MMSYSERR_BADDEVICEID;
                if (outHandle != IntPtr.Zero)
                    return MMRESULT.MMSYSERR_ALLOCATED;
                outHandle = (IntPtr)(++lastHandle);
                hMidiOut.handle = outHandle;
            }
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiInStart(HMIDIIN hMidiIn)
        {
            lock (sync)
            {
                if (!isOpen(hMidiIn))
                    return MMRESULT.MMSYSERR_INVALHANDLE;
                inStarted = true;
            }
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiInStop(HMIDIIN hMidiIn)
        {
            lock (sync)
            {
                if (!isOpen(hMidiIn))
                    return MMRESULT.MMSYSERR_INVALHANDLE;
                inStarted = false;
            }
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiInReset(HMIDIIN hMidiIn)
        {
            lock (sync)
            {
                if (!isOpen(hMidiIn))
                    return MMRESULT.MMSYSERR_INVALHANDLE;
                inStarted = false;
                // The dropped buffers get no callback here, whereas winmm hands each pending one
                // back, marked done, through MIM_LONGDATA.
                inBuffers.Clear();
            }
            return MMRESULT.MMSYSERR_NOERROR;
        }

        /// <summary>
        /// As winmm: refused while a buffer is still queued; otherwise the port is freed and
        /// MIM_CLOSE follows from the delivery thread.
        /// </summary>
        public static MMRESULT midiInClose(HMIDIIN hMidiIn)
        {
            lock (sync)
            {
                if (!isOpen(hMidiIn))
                    return MMRESULT.MMSYSERR_INVALHANDLE;
                if (inBuffers.Count > 0)
                    return MMRESULT.MIDIERR_STILLPLAYING;
            }
            post(() => closeInput(hMidiIn.handle));
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiOutClose(HMIDIOUT hMidiOut)
        {
            lock (sync)
            {
                if (!isOpen(hMidiOut))
                    return MMRESULT.MMSYSERR_INVALHANDLE;
                outHandle = IntPtr.Zero;
            }
            return MMRESULT.MMSYSERR_NOERROR;
        }

        /// <summary>
        /// Does nothing in this stub, unlike winmm, which marks the header prepared. Because
        /// midiInAddBuffer here never checks that mark, it queues an unprepared header where winmm
        /// would refuse it with MIDIERR_UNPREPARED.
        /// </summary>
        public static MMRESULT midiInPrepareHeader(HMIDIIN hMidiIn, IntPtr headerPtr, uint headerSize)
        {
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiInAddBuffer(HMIDIIN hMidiIn, IntPtr headerPtr, uint headerSize)
        {
            lock (sync)
            {
                if (!isOpen(hMidiIn))
                    return MMRESULT.MMSYSERR_INVALHANDLE;
                inBuffers.Enqueue(headerPtr);
            }
            return MMRESULT.MMSYSERR_NOERROR;
        }

        /// <summary>
        /// Also does nothing here. midiOutLongMsg never checks the header's flags, so a header sent
        /// without preparing goes through, though winmm refuses it.
        /// </summary>
        public static MMRESULT midiOutPrepareHeader(HMIDIOUT hMidiOut, IntPtr headerPtr, uint headerSize)
        {
            return MMRESULT.MMSYSERR_NOERROR;
        }

        public static MMRESULT midiOutUnprepareHeader(HMIDIOUT hMidiOut, IntPtr headerPtr, uint headerSize)
        {
            return MMRESULT.MMSYSERR_NOERROR;
        }

        /// <summary>
        /// Copies the message before returning, then hands it to the controller.
        /// </summary>
        public static MMRESULT midiOutLongMsg(HMIDIOUT hMidiOut, IntPtr headerPtr, uint headerSize)
        {
            lock (sync)
            {
                if (!isOpen(hMidiOut))
                    return MMRESULT.MMSYSERR_INVALHANDLE;
            }
            MIDIHDR header = (MIDIHDR)Marshal.PtrToStructure(headerPtr, typeof(MIDIHDR));
            byte[] message = new byte[header.dwBufferLength];
            Marshal.Copy(header.lpData, message, 0, message.Length);
            // The output header is never marked MHDR_DONE here, whereas winmm sets that flag once
            // the buffer has been sent.
            controller.receive(message);
            return MMRESULT.MMSYSERR_NOERROR;
        }

        /// <summary>
        /// Queues one controller to host message; it fills the next queued input buffer. A port
        /// that is closed or not started drops it, as a real port does.
        /// </summary>
        internal static void send(byte[] message)
        {
            post(() =>
            {
                HMIDIIN hMidiIn = new HMIDIIN();
                MidiInProc callback;
                UIntPtr instance;
                IntPtr headerPtr;
                lock (sync)
                {
                    if (inHandle == IntPtr.Zero || !inStarted || inBuffers.Count == 0)
                        return;
                    hMidiIn.handle = inHandle;
                    callback = inCallback;
                    instance = inInstance;
                    headerPtr = inBuffers.Dequeue();
                }
                MIDIHDR header = (MIDIHDR)Marshal.PtrToStructure(headerPtr, typeof(MIDIHDR));
                // A message longer than the buffer is cut off here and the rest is lost, unlike
                // winmm, which carries a long sysex message on into the next queued buffers.
                int size = Math.Min(message.Length, header.dwBufferLength);
                Marshal.Copy(message, 0, header.lpData, size);
                header.dwBytesRecorded = size;
                header.dwFlags |= MHDR_DONE;
                Marshal.StructureToPtr(header, headerPtr, false);
                // The timestamp that winmm passes in dwParam2 is always zero in this stub.
                callback(hMidiIn, MidiInMessage.MIM_LONGDATA, instance, (UIntPtr)(ulong)(long)headerPtr, UIntPtr.Zero);
            });
        }

        /// <summary>
        /// Queues the disconnection of both ports (unplug or reboot): MIM_CLOSE to the open input,
        /// queued buffers dropped, both ports free; then runs after, still in order.
        /// </summary>
        internal static void disconnect(Action after)
        {
            post(() =>
            {
                IntPtr handle;
                lock (sync)
                {
                    handle = inHandle;
                    outHandle = IntPtr.Zero;
                }
                closeInput(handle);
                after();
            });
        }

        private static void closeInput(IntPtr handle)
        {
            MidiInProc callback;
            UIntPtr instance;
            lock (sync)
            {
                if (handle == IntPtr.Zero || handle != inHandle)
                    return;
                callback = inCallback;
                instance = inInstance;
                inHandle = IntPtr.Zero;
                inStarted = false;
                inBuffers.Clear();
            }
            HMIDIIN hMidiIn = new HMIDIIN();
            hMidiIn.handle = handle;
            callback(hMidiIn, MidiInMessage.MIM_CLOSE, instance, UIntPtr.Zero, UIntPtr.Zero);
        }

        private static void post(Action action)
        {
            lock (deliveries)
            {
                deliveries.Enqueue(action);
                if (deliveryThread == null)
                {
                    deliveryThread = new Thread(deliver);
                    deliveryThread.IsBackground = true;
                    deliveryThread.Start();
                }
                Monitor.Pulse(deliveries);
            }
        }

        private static void deliver()
        {
            while (true)
            {
                Action action;
                lock (deliveries)
                {
                    while (deliveries.Count == 0)
                        Monitor.Wait(deliveries);
                    action = deliveries.Dequeue();
                }
                action();
            }
        }
    }
}

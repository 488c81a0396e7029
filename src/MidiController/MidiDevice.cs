/*
 * Exchanges files with a device over non-realtime sysex file-dump messages, using a Win32 MIDI
 * output handle for sending and an input handle whose callback feeds onMidiReceived. Each public
 * send or receive call builds a request and sends it synchronously. It then polls shared flags
 * (ack, nack, end of file) that onMidiReceived sets from the input callback thread, and fails once
 * the timeout passes. Sending opens the file with a header, streams 7-bit-encoded, checksummed
 * packets that each wait for their ack, and ends with an end-of-file message. Receiving either
 * fills a caller buffer until end of file or hands each decoded packet and announced file name to
 * the registered delegates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Midi;

namespace MidiController
{
    /// <summary>
    /// A connected Midi device, able to exchange files through sysex file dump messages
    /// </summary>
    public class MidiDevice : MidiCommunicationDelegate
    {
        /// <summary>
        /// Default wait in milliseconds for each acknowledgement or end of file. A timeout of 0 or
        /// less makes the waits unbounded.
        /// </summary>
        private const int TIMEOUT = 3000;
        /// <summary>
        /// Written as the third byte of every outgoing message and required in that position in
        /// incoming ones.
        /// </summary>
        private const int MIDI_DEVICE_ID = 1;

        public string name;
        public int buildNbr;
        public bool isBootloader;
        public Win32API.HMIDIIN midiInHandle;
        public Win32API.HMIDIOUT midiOutHandle;

        /// <summary>
        /// Wait limit for the current transfer, set by each public send or receive call before it
        /// starts.
        /// </summary>
        private int timeout;
        /// <summary>
        /// When sending, the number of the packet awaiting its ack. When receiving, the number the
        /// next data packet must carry. It wraps from 127 to 0 to stay within 7 bits.
        /// </summary>
        private int currentPacketNbr;
        private int currentPacketSize;
        /// <summary>
        /// The calling method clears these flags before it sends, onMidiReceived sets them, and the
        /// caller polls them.
        /// </summary>
        private bool ackReceived;
        private bool nackReceived;
        private bool endOfFileReceived;
        /// <summary>
        /// Caller buffer made active by readFile. While it is null, decoded packets go to the
        /// delegates instead.
        /// </summary>
        private byte[] dataReceived;
        /// <summary>
        /// Count of bytes already stored in dataReceived, which is also the write position for the
        /// next packet.
        /// </summary>
        private int dataReceivedNbr;
        private List<MidiDeviceDelegate> delegateList;

        /// <summary>
        /// Parses one buffer from the input callback by scanning for sysex starts. A recognized
        /// message moves offset past its own bytes, and anything else moves it by one byte. Example
        /// with MIDI_DEVICE_ID 1: an ack F0 7E 01 7F n F7 adds 5 for the header and 1 at the loop
        /// end, landing just after the F7 of the 6-byte message.
        /// </summary>
        public void onMidiReceived(byte[] dataBuffer, int size)
        {
            int offset = 0;
            // Clamping keeps a reported size larger than the array from reading past it.
            if (size > dataBuffer.Length)
                size = dataBuffer.Length;

            // the message structures are read at every offset, so keep room for the largest one after the data
            int structureRoom = Math.Max(Marshal.SizeOf(typeof(FileDumpHeader)), Marshal.SizeOf(typeof(FileDumpData)));
            // FileDumpHeader and FileDumpData both marshal to 64 bytes, so 64 zero bytes follow
            // the copied data.
            byte[] messageBuffer = new byte[size + structureRoom];
            Buffer.BlockCopy(dataBuffer, 0, messageBuffer, 0, size);

            // Pinning keeps the address fixed while PtrToStructure reads at moving offsets. The
            // handle is released after the loop.
            GCHandle pinnedBuffer = GCHandle.Alloc(messageBuffer, GCHandleType.Pinned);
            IntPtr bufferStart = pinnedBuffer.AddrOfPinnedObject();
            IntPtr messagePtr = bufferStart;

            do
            {
                // All four layouts are read at each position, and only the one matching the
                // command is used.
                SysExHeader sysExHeader = (SysExHeader)Marshal.PtrToStructure(messagePtr, typeof(SysExHeader));
                FileDumpHandshake handshake = (FileDumpHandshake)Marshal.PtrToStructure(messagePtr, typeof(FileDumpHandshake));
                FileDumpData dumpData = (FileDumpData)Marshal.PtrToStructure(messagePtr, typeof(FileDumpData));
                FileDumpHeader dumpHeader = (FileDumpHeader)Marshal.PtrToStructure(messagePtr, typeof(FileDumpHeader));

                // only non realtime sysex messages for our device are handled
                if (sysExHeader.start == 0xF0 && sysExHeader.deviceId == MIDI_DEVICE_ID && sysExHeader.realTime == 0x7E)
                {
                    // Skips the five header bytes. Each case then adds its own fields.
                    offset += Marshal.SizeOf(typeof(SysExHeader));

                    switch (sysExHeader.command)
                    {
                        case 0x07:
                            // file dump
                            switch (sysExHeader.subCommand)
                            {
                                case 0x01:
                                    // file dump header
                                    if (dumpHeader.sysExHeader.deviceId != MIDI_DEVICE_ID || dumpHeader.deviceId != MIDI_DEVICE_ID)
                                        break;

                                    // Skips the device id and the 4 type and 4 length bytes.
                                    // Neither type nor length is checked.
                                    offset += 9;

                                    byte[] fileName = new byte[50];
                                    int fileNameLength = 0;
                                    // The name ends at the closing F7 or after 50 bytes. The F7
                                    // itself is passed by the increment at the end of the loop.
                                    for (; fileNameLength < fileName.Length && dumpHeader.fileName[fileNameLength] != 0xF7; fileNameLength++)
                                    {
                                        fileName[fileNameLength] = dumpHeader.fileName[fileNameLength];
                                    }
                                    offset += fileNameLength;

                                    // Each delegate gets its own copy, trimmed to the name length.
                                    foreach (MidiDeviceDelegate midiDeviceDelegate in delegateList)
                                    {
                                        byte[] receivedName = new byte[fileNameLength];
                                        Buffer.BlockCopy(fileName, 0, receivedName, 0, fileNameLength);
                                        midiDeviceDelegate.onDataReceived(receivedName);
                                    }
                                    break;

                                case 0x02:
                                    {
                                        // file dump data packet
                                        offset += 2;

                                        // checksum : XOR of the bytes after F0 up to the last encoded byte, which follows them
                                        int checkedSize = Math.Min(dumpData.size + 1, dumpData.data.Length - 1);
                                        byte checksum = (byte)(sysExHeader.realTime ^ sysExHeader.deviceId ^ sysExHeader.command ^ sysExHeader.subCommand ^ dumpData.packetNbr ^ dumpData.size);
                                        for (int i = 0; i < checkedSize; i++)
                                            checksum ^= dumpData.data[i];

                                        // A wrong packet number or a checksum mismatch only raises
                                        // nack, and no ack is sent for that packet.
                                        if (dumpData.packetNbr != currentPacketNbr || checksum != dumpData.data[checkedSize])
                                        {
                                            nackReceived = true;
                                            break;
                                        }

                                        // Advances in step with the sender's counter, wrapping at
                                        // 127.
                                        currentPacketNbr++;
                                        if (currentPacketNbr > 127)
                                            currentPacketNbr = 0;

                                        // decode the 7 bit groups : one byte of high bits followed by up to 7 bytes
                                        int groupSize = 0;
                                        int encodedPos = 0;
                                        int decodedPos = 0;
                                        int encodedSize = dumpData.size + 1;
                                        if (encodedSize > dumpData.data.Length)
                                            encodedSize = dumpData.data.Length;
                                        // Every 8 encoded bytes carry 7 data bytes. Example: 30
                                        // data bytes arrive as four full groups plus a 3-byte
                                        // group, 35 bytes in all, so size is 34 and decodedSize =
                                        // 34 * 7 / 8 + 1 = 30.
                                        int decodedSize = (encodedSize - 1) * 7 / 8 + 1;
                                        byte[] decoded = new byte[decodedSize];

                                        while (encodedPos < encodedSize)
                                        {
                                            // A group is at most 7 bytes, no more than remain to
                                            // decode, and no more than the encoded bytes left
                                            // after its high-bit byte.
                                            groupSize = decodedSize - decodedPos;
                                            if (groupSize > 7)
                                                groupSize = 7;
                                            if (groupSize > encodedSize - encodedPos - 1)
                                                groupSize = encodedSize - encodedPos - 1;

                                            byte highBits = dumpData.data[encodedPos];
                                            for (int i = 0; i < groupSize; i++)
                                            {
                                                decoded[decodedPos + i] = (byte)(dumpData.data[encodedPos + 1 + i] & 0x7F);
                                                // Bit 6 of the high-bit byte belongs to the first
                                                // byte of the group and bit 0 to the seventh.
                                                if ((highBits & (1 << (6 - i))) != 0)
                                                    decoded[decodedPos + i] += 0x80;
                                            }

                                            encodedPos += groupSize + 1;
                                            decodedPos += groupSize;
                                        }
                                        offset += encodedPos;

                                        // During readFile the bytes go into the caller buffer, and
                                        // bytes beyond its capacity are dropped. Otherwise every
                                        // delegate receives the decoded packet.
                                        if (dataReceived != null)
                                        {
                                            int copySize = decodedSize;
                                            if (copySize > dataReceived.Length - dataReceivedNbr)
                                                copySize = dataReceived.Length - dataReceivedNbr;
                                            if (copySize > 0)
                                            {
                                                Buffer.BlockCopy(decoded, 0, dataReceived, dataReceivedNbr, copySize);
                                                dataReceivedNbr += copySize;
                                            }
                                        }
                                        else
                                        {
                                            foreach (MidiDeviceDelegate midiDeviceDelegate in delegateList)
                                            {
                                                midiDeviceDelegate.onDataReceived(decoded);
                                            }
                                        }

                                        // checksum
                                        offset++;
                                        // The ack echoes the packet number just accepted. It is
                                        // sent even when the caller buffer could not take all of
                                        // the bytes.
                                        sendAck(dumpData.packetNbr);
                                        break;
                                    }
                            }
                            break;

                        case 0x7B:
                            // end of file
                            endOfFileReceived = true;
                            break;

                        case 0x7E:
                            // nack
                            nackReceived = true;
                            break;

                        // An ack counts only if it names the packet being waited for. Any other
                        // number is treated as a nack.
                        case 0x7F:
                            // ack
                            if (handshake.packetNbr != currentPacketNbr)
                                nackReceived = true;
                            else
                                ackReceived = true;
                            break;
                    }
                }

                // Moves past the last byte of a handled message, or one byte on when nothing
                // matched, and the scan resumes there.
                offset++;
                messagePtr = IntPtr.Add(bufferStart, offset);
            } while (offset < size);

            pinnedBuffer.Free();
        }

        /// <summary>
        /// XOR of every byte. sendData applies it to the bytes from 7E through the last encoded
        /// byte.
        /// </summary>
        private byte getChecksum(byte[] data)
        {
            byte checksum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                checksum ^= data[i];
            }
            return checksum;
        }

        /// <summary>
        /// Sends one complete sysex message and returns only once the driver is done with it. The
        /// bytes are copied to unmanaged memory and described by a MIDIHDR, which is also copied
        /// out. The header is then prepared, sent, and unprepared in a retry loop before both
        /// blocks are freed.
        /// </summary>
        private void sendSysex(byte[] data)
        {
            IntPtr headerPtr;
            uint headerSize = (uint)Marshal.SizeOf(typeof(Win32API.MIDIHDR));

            Win32API.MIDIHDR header = new Win32API.MIDIHDR();
            header.lpData = Marshal.AllocHGlobal(data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                Marshal.WriteByte(header.lpData, i, data[i]);
            }
            header.dwBufferLength = data.Length;
            header.dwBytesRecorded = data.Length;
            header.dwFlags = 0;

            try
            {
                headerPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Win32API.MIDIHDR)));
            }
            catch (Exception)
            {
                // Frees the data block already allocated before rethrowing.
                Marshal.FreeHGlobal(header.lpData);
                throw;
            }

            try
            {
                Marshal.StructureToPtr(header, headerPtr, false);
            }
            catch (Exception)
            {
                // Frees both blocks before rethrowing.
                Marshal.FreeHGlobal(header.lpData);
                Marshal.FreeHGlobal(headerPtr);
                throw;
            }

            Win32API.midiOutPrepareHeader(midiOutHandle, headerPtr, headerSize);
            Win32API.midiOutLongMsg(midiOutHandle, headerPtr, headerSize);
            // the driver may still be sending : the buffers are freed only once it is done with them
            while (Win32API.midiOutUnprepareHeader(midiOutHandle, headerPtr, headerSize) == Win32API.MMRESULT.MIDIERR_STILLPLAYING)
                Thread.Sleep(1);

            Marshal.FreeHGlobal(header.lpData);
            Marshal.FreeHGlobal(headerPtr);
        }

        /// <summary>
        /// Acknowledges a received data packet with F0 7E, the device id, 7F, the packet number and
        /// F7.
        /// </summary>
        private void sendAck(byte packetNumber)
        {
            byte[] message = new byte[6];
            message[0] = 0xF0;
            message[1] = 0x7E;
            message[2] = MIDI_DEVICE_ID;
            message[3] = 0x7F;
            message[4] = packetNumber;
            message[5] = 0xF7;
            sendSysex(message);
        }

        /// <summary>
        /// Requests a file and blocks until end of file or a nack, while onMidiReceived decodes the
        /// arriving packets straight into data. It returns the stored count in nbRead, or false
        /// with nbRead 0 on nack or timeout. The request carries subcommand 03, type "BIN " and the
        /// name, so the message is 11 bytes longer than the name.
        /// </summary>
        private bool readFile(byte[] filename, byte[] data, out int nbRead)
        {
            byte[] message = new byte[11 + filename.Length];
            message[0] = 0xF0;
            message[1] = 0x7E;
            message[2] = MIDI_DEVICE_ID;
            message[3] = 0x07;
            message[4] = 0x03;
            message[5] = 0x01;
            message[6] = (byte)'B';
            message[7] = (byte)'I';
            message[8] = (byte)'N';
            message[9] = (byte)' ';
            for (int i = 0; i < filename.Length; i++)
            {
                message[10 + i] = filename[i];
            }
            message[10 + filename.Length] = 0xF7;

            endOfFileReceived = false;
            nackReceived = false;
            currentPacketNbr = 0;
            // Set before sending so that packets answering the request already find the buffer.
            dataReceived = data;
            dataReceivedNbr = 0;

            sendSysex(message);

            DateTime startTime = DateTime.Now;
            while (!endOfFileReceived && !nackReceived)
            {
                TimeSpan elapsed = DateTime.Now - startTime;
                // A timeout of 0 or less never expires.
                if (timeout > 0 && elapsed.TotalMilliseconds >= timeout)
                {
                    nbRead = 0;
                    dataReceived = null;
                    return false;
                }
                Thread.Sleep(1);
            }

            if (nackReceived)
            {
                nbRead = 0;
                dataReceived = null;
                return false;
            }

            // dataReceived is cleared on every exit, so later packets go back to the delegates.
            nbRead = dataReceivedNbr;
            dataReceived = null;
            return true;
        }

        /// <summary>
        /// Sends the same request as readFile but returns as soon as the device acks packet 0, or
        /// nacks. The data that follows is not waited for here: with no buffer active, it is handed
        /// to the delegates packet by packet.
        /// </summary>
        private bool openFileForRead(byte[] filename)
        {
            byte[] message = new byte[11 + filename.Length];
            message[0] = 0xF0;
            message[1] = 0x7E;
            message[2] = MIDI_DEVICE_ID;
            message[3] = 0x07;
            message[4] = 0x03;
            message[5] = 0x01;
            message[6] = (byte)'B';
            message[7] = (byte)'I';
            message[8] = (byte)'N';
            message[9] = (byte)' ';
            for (int i = 0; i < filename.Length; i++)
            {
                message[10 + i] = filename[i];
            }
            message[10 + filename.Length] = 0xF7;

            endOfFileReceived = false;
            ackReceived = false;
            nackReceived = false;
            currentPacketNbr = 0;

            sendSysex(message);

            DateTime startTime = DateTime.Now;
            while (!ackReceived && !nackReceived)
            {
                TimeSpan elapsed = DateTime.Now - startTime;
                if (timeout > 0 && elapsed.TotalMilliseconds >= timeout)
                    return false;
                Thread.Sleep(1);
            }

            if (nackReceived)
                return false;

            return true;
        }

        /// <summary>
        /// Announces a file to be written with subcommand 01, type "BIN ", four zero length bytes,
        /// the name and F7, which makes 15 bytes plus the name. It then waits for the ack of packet
        /// 0.
        /// </summary>
        private bool openFileForWrite(byte[] filename)
        {
            byte[] message = new byte[15 + filename.Length];
            message[0] = 0xF0;
            message[1] = 0x7E;
            message[2] = MIDI_DEVICE_ID;
            message[3] = 0x07;
            message[4] = 0x01;
            message[5] = 0x01;
            message[6] = (byte)'B';
            message[7] = (byte)'I';
            message[8] = (byte)'N';
            message[9] = (byte)' ';
            message[10] = 0;
            message[11] = 0;
            message[12] = 0;
            message[13] = 0;
            for (int i = 0; i < filename.Length; i++)
            {
                message[14 + i] = filename[i];
            }
            message[14 + filename.Length] = 0xF7;

            // The header is acknowledged as packet 0, so the expected number is reset before
            // sending.
            currentPacketNbr = 0;
            ackReceived = false;
            nackReceived = false;

            sendSysex(message);

            DateTime startTime = DateTime.Now;
            while (!ackReceived && !nackReceived)
            {
                TimeSpan elapsed = DateTime.Now - startTime;
                if (timeout > 0 && elapsed.TotalMilliseconds >= timeout)
                    return false;
                Thread.Sleep(1);
            }

            if (nackReceived)
                return false;

            return true;
        }

        /// <summary>
        /// Sends the end-of-file message F0 7E id 7B 0 F7 and waits for no answer, so it always
        /// reports success.
        /// </summary>
        private bool close()
        {
            byte[] message = new byte[6];
            message[0] = 0xF0;
            message[1] = 0x7E;
            message[2] = MIDI_DEVICE_ID;
            message[3] = 0x7B;
            message[4] = 0;
            message[5] = 0xF7;
            sendSysex(message);
            return true;
        }

        /// <summary>
        /// Splits data into chunks of at most 30 bytes, one packet each, and waits for every
        /// packet's ack before sending the next. A nack or timeout aborts the transfer with false.
        /// Packet numbers start at 0 and wrap after 127.
        /// </summary>
        private bool sendData(byte[] data, int dataSize)
        {
            // 64 bytes is enough: 30 data bytes encode to 35 bytes, plus 9 bytes of framing, 44 in
            // all.
            byte[] packet = new byte[64];
            int sentSize = 0;
            byte packetNbr = 0;

            do
            {
                packet[0] = 0xF0;
                packet[1] = 0x7E;
                packet[2] = MIDI_DEVICE_ID;
                packet[3] = 0x07;
                packet[4] = 0x02;
                packet[5] = packetNbr;

                int chunkSize = dataSize - sentSize;
                if (chunkSize > 30)
                    chunkSize = 30;

                // encode in 7 bit groups : one byte of high bits followed by up to 7 bytes
                byte[] group = new byte[8];
                int encodedSize = 0;
                int encodedData = 0;
                int groupSize = 0;

                while (encodedData < chunkSize)
                {
                    groupSize = chunkSize - encodedData;
                    if (groupSize > 7)
                        groupSize = 7;

                    group[0] = 0;
                    for (int i = 0; i < groupSize; i++)
                    {
                        byte value = data[sentSize + encodedData + i];
                        // The top bit of the i-th byte goes to bit 6 - i of the group's first
                        // byte. Example: 0x93 first in a group sets 0x40 there and is sent as
                        // 0x13.
                        group[0] += (byte)(((value & 0x80) >> 7) << (6 - i));
                        group[1 + i] = (byte)(value & 0x7F);
                    }

                    Buffer.BlockCopy(group, 0, packet, 7 + encodedSize, 1 + groupSize);
                    encodedData += groupSize;
                    encodedSize += 1 + groupSize;
                }

                // The size byte holds the encoded length minus one, and the receiver adds the one
                // back.
                packet[6] = (byte)(encodedSize - 1);

                // Covers bytes 1 through 6 + encodedSize, from 7E to the last encoded byte. The
                // checksum follows them and F7 ends the packet.
                byte[] checksumData = new byte[7 + encodedSize - 1];
                Buffer.BlockCopy(packet, 1, checksumData, 0, checksumData.Length);
                packet[7 + encodedSize] = getChecksum(checksumData);
                packet[8 + encodedSize] = 0xF7;

                byte[] message = new byte[9 + encodedSize];
                Buffer.BlockCopy(packet, 0, message, 0, message.Length);

                currentPacketSize = chunkSize;
                // Lets the ack check in onMidiReceived match this packet's number.
                currentPacketNbr = packetNbr;
                ackReceived = false;
                nackReceived = false;

                sendSysex(message);

                DateTime startTime = DateTime.Now;
                while (!ackReceived && !nackReceived)
                {
                    TimeSpan elapsed = DateTime.Now - startTime;
                    if (timeout > 0 && elapsed.TotalMilliseconds >= timeout)
                        return false;
                    Thread.Sleep(1);
                }

                if (nackReceived)
                    return false;

                sentSize += chunkSize;
                packetNbr++;
                if (packetNbr > 127)
                    packetNbr = 0;
            } while (sentSize < dataSize);

            return true;
        }

        public bool sendDataTo(byte[] filename, byte[] data, int dataSize)
        {
            return sendDataTo(filename, data, dataSize, TIMEOUT);
        }

        /// <summary>
        /// Writes a file in three steps (open, send the packets, close) and stops at the first
        /// failure. With null data, only the header and the end-of-file message are sent.
        /// </summary>
        public bool sendDataTo(byte[] filename, byte[] data, int dataSize, int _timeout)
        {
            // This timeout applies to every wait in the transfer.
            timeout = _timeout;

            if (!openFileForWrite(filename))
                return false;

            if (data != null && !sendData(data, dataSize))
                return false;

            if (!close())
                return false;

            return true;
        }

        public bool receiveDataFrom(byte[] filename, byte[] data, out int nbRead)
        {
            return receiveDataFrom(filename, data, out nbRead, TIMEOUT);
        }

        /// <summary>
        /// Reads a whole file into data, as described at readFile.
        /// </summary>
        public bool receiveDataFrom(byte[] filename, byte[] data, out int nbRead, int _timeout)
        {
            timeout = _timeout;

            if (!readFile(filename, data, out nbRead))
                return false;

            return true;
        }

        public bool receiveDataFrom(byte[] filename)
        {
            return receiveDataFrom(filename, TIMEOUT);
        }

        /// <summary>
        /// Starts a streamed read whose packets go to the delegates. stopReceiving later sends the
        /// end-of-file message.
        /// </summary>
        public bool receiveDataFrom(byte[] filename, int _timeout)
        {
            timeout = _timeout;

            if (!openFileForRead(filename))
                return false;

            return true;
        }

        public bool stopReceiving()
        {
            return close();
        }

        /// <summary>
        /// Registering the same delegate twice has no effect.
        /// </summary>
        public void addDelegate(MidiDeviceDelegate midiDeviceDelegate)
        {
            if (delegateList.Contains(midiDeviceDelegate))
                return;

            delegateList.Add(midiDeviceDelegate);
        }

        public void removeDelegate(MidiDeviceDelegate midiDeviceDelegate)
        {
            delegateList.Remove(midiDeviceDelegate);
        }

        public MidiDevice()
        {
            dataReceived = null;
            delegateList = new List<MidiDeviceDelegate>();
        }

        /// <summary>
        /// Starts input on the opened input handle, and returns true only when midiInStart reports
        /// no error.
        /// </summary>
        public bool connect()
        {
            return Win32API.midiInStart(midiInHandle) == Win32API.MMRESULT.MMSYSERR_NOERROR;
        }

        /// <summary>
        /// These layouts are read from incoming bytes with Marshal.PtrToStructure, and their fields
        /// are all bytes, so there is no padding. A data packet is the 5 header bytes, the packet
        /// number and the size, followed by 57 bytes holding the encoded data, the checksum and F7.
        /// </summary>
        private struct FileDumpData
        {
            public SysExHeader sysExHeader;
            public byte packetNbr;
            public byte size;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 57)]
            public byte[] data;
        }

        /// <summary>
        /// For an ack or nack, type sits where SysExHeader has command, and packetNbr sits where it
        /// has subCommand.
        /// </summary>
        private struct FileDumpHandshake
        {
            public byte start;
            public byte realTime;
            public byte deviceId;
            public byte type;
            public byte packetNbr;
        }

        /// <summary>
        /// A file announcement: after the 5 header bytes come the device id, 4 type bytes, 4 length
        /// bytes and a name of up to 50 bytes ending at F7.
        /// </summary>
        private struct FileDumpHeader
        {
            public SysExHeader sysExHeader;
            public byte deviceId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public byte[] fileName;
        }

        /// <summary>
        /// The first five bytes of every message, in wire order: F0, 7E, device id, command,
        /// subcommand.
        /// </summary>
        private struct SysExHeader
        {
            public byte start;
            public byte realTime;
            public byte deviceId;
            public byte command;
            public byte subCommand;
        }
    }
}

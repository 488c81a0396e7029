// Stand-in for the controller plugged over USB MIDI: a device, not rebuilt. It answers the
// project's file-dump protocol from its own state through the Win32API stand-in: every write is
// ACKed packet by packet, reads answer from its fields, each packet sent once the host has ACKed
// the one before it, slots keep what SET1n wrote, IFO2n
// notifications follow CMD09, slot changes and SET1n, CMD01 reboots it (into its bootloader with
// {01}), firmware images are checked against the size and checksum announced before them, and
// full privileges (CMD11) are refused. Its hardware word carries the FLASHING limitation, which
// refuses module writes; only a test's own call may clear it. Nothing under src/ calls its members.
using System;
using System.Collections.Generic;
using System.Text;

namespace Midi
{
    public class SimulatedController
    {
        private const byte DEVICE_ID = 1;
        private const byte LIMITATION_FLASHING = 1;
        private const int SLOT_NBR = 3;

        /// <summary>
        /// A module standing on a slot, and the description last written to it.
        /// </summary>
        public class SlotModule
        {
            public int type;
            public int version;
            public int color;
            public int options;
            public byte[] serial;
            public byte[] data = new byte[0];
        }

        public volatile bool plugged = true;
        public volatile bool inBootloader = false;
        public uint version = 0x00010003;
        public ushort buildNbr = 81;
        public ushort sensorBuildNbr = 9034;
        public uint sensorVersion = 5;
        public uint sensorHardwareId = 2;
        public byte hardwareId = 1;
        public byte hardwareLimitations = LIMITATION_FLASHING;
        public byte[] serial = { 0x30, 0x11, 0x22, 0x05, 0x4D, 0x59, 0x37, 0x31, 0x44, 0x55, 0x66, 0x77 };
        public bool[] axisEnabled = { true, true, true };
        public bool sensorInBootloader = false;
        // the last images accepted by the bootloaders
        public byte[] firmware;
        public byte[] sensorFirmware;
        public SlotModule[] slots;

        // the write in progress: its name, the bytes received and the next packet number
        private string writeName;
        private List<byte> writeData = new List<byte>();
        private int nextPacketNbr;
        // the read in progress: what is left to send after the packet awaiting the host's ACK
        private byte[] readData;
        private int readSent;
        private int readPacketNbr;
        // what fwInfo and SET04 announced
        private byte[] firmwareInfo;
        private byte[] sensorFirmwareInfo;

        public SimulatedController()
        {
            // Strips, Rounds and Area, one-slot modules at version 3
            slots = new SlotModule[SLOT_NBR];
            slots[0] = newModule(9, 3, 1, 0, 1);
            slots[1] = newModule(10, 3, 1, 0, 2);
            slots[2] = newModule(1, 3, 1, 0, 3);
        }

        private static SlotModule newModule(int type, int version, int color, int options, byte serialNbr)
        {
            SlotModule module = new SlotModule();
            module.type = type;
            module.version = version;
            module.color = color;
            module.options = options;
            module.serial = new byte[] { 0x4D, 0x4F, 0x44, 0x00, 0x00, (byte)type, serialNbr };
            return module;
        }

        public void plug()
        {
            plugged = true;
        }

        public void unplug()
        {
            Win32API.disconnect(() => plugged = false);
        }

        public void putModule(int slotNbr, int type, int version, int color, int options)
        {
            lock (this)
            {
                slots[slotNbr - 1] = newModule(type, version, color, options, (byte)(slotNbr + 10));
                notifySlot(slotNbr);
            }
        }

        public void takeModule(int slotNbr)
        {
            lock (this)
            {
                slots[slotNbr - 1] = null;
                notifySlot(slotNbr);
            }
        }

        /// <summary>
        /// One host to controller message, as midiOutLongMsg gives it.
        /// </summary>
        internal void receive(byte[] message)
        {
            lock (this)
            {
                if (message.Length < 6 || message[0] != 0xF0 || message[1] != 0x7E || message[2] != DEVICE_ID)
                    return;

                if (message[3] == 0x07 && message[4] == 0x01 && message.Length >= 15)
                    openForWrite(Encoding.ASCII.GetString(message, 14, message.Length - 15));
                else if (message[3] == 0x07 && message[4] == 0x02)
                    receivePacket(message);
                else if (message[3] == 0x07 && message[4] == 0x03 && message.Length >= 11)
                    answerRead(Encoding.ASCII.GetString(message, 10, message.Length - 11));
                else if (message[3] == 0x7B)
                    endOfFile();
                else if (message[3] == 0x7F && readData != null && message[4] == readPacketNbr)
                    sendNextPacket();
            }
        }

        private void openForWrite(string name)
        {
            writeName = acceptsWrite(name) ? name : null;
            writeData.Clear();
            nextPacketNbr = 0;
            sendHandshake(writeName != null ? (byte)0x7F : (byte)0x7E, 0);
        }

        private bool acceptsWrite(string name)
        {
            if (inBootloader)
                return name == "fwInfo" || (name == "fwData" && firmwareInfo != null);

            switch (name)
            {
                case "CMD01":
                case "CMD03":
                case "CMD04":
                case "CMD05":
                case "CMD07":
                case "CMD09":
                    return true;
                case "SET04":
                    return sensorInBootloader;
                case "SET05":
                    return sensorInBootloader && sensorFirmwareInfo != null;
            }
            int slotNbr = slotOf(name, "SET1");
            return slotNbr > 0 && slots[slotNbr - 1] != null && (hardwareLimitations & LIMITATION_FLASHING) == 0;
        }

        private void receivePacket(byte[] message)
        {
            if (writeName == null || message.Length < 10)
                return;

            byte packetNbr = message[5];
            int encodedSize = message[6] + 1;
            byte checksum = 0;
            for (int i = 1; i < 7 + encodedSize && i < message.Length; i++)
                checksum ^= message[i];

            bool accepted = packetNbr == nextPacketNbr && message.Length == 9 + encodedSize && checksum == message[7 + encodedSize];
            if (accepted)
            {
                writeData.AddRange(decode(message, 7, encodedSize));
                if (writeName == "fwData")
                    accepted = imageMayFit(firmwareInfo, 0);
                else if (writeName == "SET05")
                    accepted = imageMayFit(sensorFirmwareInfo, 4);
            }

            if (!accepted)
            {
                // the host gives the transfer up on a NAK
                writeName = null;
                sendHandshake(0x7E, packetNbr);
                return;
            }
            nextPacketNbr = (nextPacketNbr + 1) & 0x7F;
            sendHandshake(0x7F, packetNbr);
        }

        /// <summary>
        /// An image is refused as soon as it outgrows the size announced at offset of info, or
        /// reaches it with another checksum (the 32-bit sum of its bytes).
        /// </summary>
        private bool imageMayFit(byte[] info, int offset)
        {
            int size = BitConverter.ToInt32(info, offset);
            if (writeData.Count < size)
                return true;
            return writeData.Count == size && sum(writeData) == BitConverter.ToUInt32(info, offset + 4);
        }

        private bool imageComplete(byte[] info, int offset)
        {
            return writeData.Count == BitConverter.ToInt32(info, offset) && imageMayFit(info, offset);
        }

        private static uint sum(List<byte> data)
        {
            uint total = 0;
            foreach (byte b in data)
                total += b;
            return total;
        }

        private void endOfFile()
        {
            string name = writeName;
            byte[] data = writeData.ToArray();
            writeName = null;
            if (name == null)
                return;

            switch (name)
            {
                case "CMD01":
                    if (data.Length == 1)
                        reboot(data[0] == 1);
                    return;
                case "CMD03":
                case "CMD04":
                case "CMD05":
                    if (data.Length == 1)
                        axisEnabled[name[4] - '3'] = data[0] != 0;
                    return;
                case "CMD07":
                    sensorInBootloader = true;
                    sensorFirmwareInfo = null;
                    return;
                case "CMD09":
                    for (int slotNbr = 1; slotNbr <= SLOT_NBR; slotNbr++)
                        notifySlot(slotNbr);
                    return;
                case "SET04":
                    sensorFirmwareInfo = data.Length == 12 ? data : null;
                    return;
                case "SET05":
                    if (imageComplete(sensorFirmwareInfo, 4))
                    {
                        sensorFirmware = data;
                        sensorInBootloader = false;
                    }
                    return;
                case "fwInfo":
                    firmwareInfo = data.Length == 8 ? data : null;
                    return;
                case "fwData":
                    if (imageComplete(firmwareInfo, 0))
                    {
                        firmware = data;
                        firmwareInfo = null;
                        reboot(false);
                    }
                    return;
            }

            // SET1n: the description is kept, and the slot shows what it now holds
            int slot = slotOf(name, "SET1");
            SlotModule module = slots[slot - 1];
            if (module == null)
                return;
            module.data = data;
            if (data.Length >= 10)
            {
                module.type = data[0];
                module.version = data[1];
                module.color = data[2];
                module.options = data[9];
            }
            notifySlot(slot);
        }

        private void reboot(bool intoBootloader)
        {
            Win32API.disconnect(() => inBootloader = intoBootloader);
        }

        private void answerRead(string name)
        {
            byte[] data = null;
            switch (name)
            {
                case "GET00":
                    data = BitConverter.GetBytes(version);
                    break;
                case "GET01":
                    data = BitConverter.GetBytes(buildNbr);
                    break;
                case "GET02":
                    data = BitConverter.GetBytes(sensorBuildNbr);
                    break;
                case "GET03":
                    data = serial;
                    break;
                case "GET06":
                    data = BitConverter.GetBytes(sensorHardwareId);
                    break;
                case "GET07":
                    data = BitConverter.GetBytes(sensorVersion);
                    break;
                case "GET08":
                    data = new byte[] { hardwareId, hardwareLimitations, 0, 0 };
                    break;
                default:
                    int slotNbr = slotOf(name, "GET1");
                    if (slotNbr > 0 && slots[slotNbr - 1] != null)
                        data = slots[slotNbr - 1].data;
                    slotNbr = slotOf(name, "GET3");
                    if (slotNbr > 0 && slots[slotNbr - 1] != null)
                        data = slots[slotNbr - 1].serial;
                    break;
            }

            if (data == null)
            {
                sendHandshake(0x7E, 0);
                return;
            }
            readData = data;
            readSent = 0;
            readPacketNbr = -1;
            sendNextPacket();
        }

        /// <summary>
        /// The next packet of the read in progress, or its end once all are sent.
        /// </summary>
        private void sendNextPacket()
        {
            if (readSent >= readData.Length)
            {
                readData = null;
                sendHandshake(0x7B, 0);
                return;
            }
            readPacketNbr = (readPacketNbr + 1) & 0x7F;
            int size = Math.Min(30, readData.Length - readSent);
            sendPacket((byte)readPacketNbr, readData, readSent, size);
            readSent += size;
        }

        /// <summary>
        /// The slot number of a name made of prefix and one digit of a slot, else 0.
        /// </summary>
        private static int slotOf(string name, string prefix)
        {
            if (name.Length != 5 || !name.StartsWith(prefix))
                return 0;
            int slotNbr = name[4] - '0';
            return slotNbr >= 1 && slotNbr <= SLOT_NBR ? slotNbr : 0;
        }

        /// <summary>
        /// IFO2n, as a file dump header: the module on slot n (type, version, color and options in
        /// two digits each), or nothing when the slot is empty.
        /// </summary>
        private void notifySlot(int slotNbr)
        {
            SlotModule module = slots[slotNbr - 1];
            string name = "IFO2" + slotNbr + "0";
            if (module != null)
                name += module.type.ToString("D2") + module.version.ToString("D2") + module.color.ToString("D2") + module.options.ToString("D2");

            List<byte> message = new List<byte> { 0xF0, 0x7E, DEVICE_ID, 0x07, 0x01, DEVICE_ID };
            message.AddRange(Encoding.ASCII.GetBytes("BIN "));
            message.AddRange(new byte[4]);
            message.AddRange(Encoding.ASCII.GetBytes(name));
            message.Add(0xF7);
            Win32API.send(message.ToArray());
        }

        private void sendHandshake(byte command, byte packetNbr)
        {
            Win32API.send(new byte[] { 0xF0, 0x7E, DEVICE_ID, command, packetNbr, 0xF7 });
        }

        /// <summary>
        /// A data packet in 7-bit groups: one byte of high bits, then up to 7 bytes with bit 7
        /// cleared; the checksum is the XOR from the byte after F0 to the last encoded byte.
        /// </summary>
        private void sendPacket(byte packetNbr, byte[] data, int offset, int size)
        {
            List<byte> encoded = new List<byte>();
            for (int group = 0; group < size; group += 7)
            {
                int highBitsIndex = encoded.Count;
                encoded.Add(0);
                for (int i = 0; i < 7 && group + i < size; i++)
                {
                    byte value = data[offset + group + i];
                    if ((value & 0x80) != 0)
                        encoded[highBitsIndex] |= (byte)(1 << (6 - i));
                    encoded.Add((byte)(value & 0x7F));
                }
            }

            List<byte> message = new List<byte> { 0xF0, 0x7E, DEVICE_ID, 0x07, 0x02, packetNbr, (byte)(encoded.Count - 1) };
            message.AddRange(encoded);
            byte checksum = 0;
            for (int i = 1; i < message.Count; i++)
                checksum ^= message[i];
            message.Add(checksum);
            message.Add(0xF7);
            Win32API.send(message.ToArray());
        }

        private static List<byte> decode(byte[] message, int offset, int encodedSize)
        {
            List<byte> decoded = new List<byte>();
            for (int group = 0; group < encodedSize; group += 8)
            {
                byte highBits = message[offset + group];
                for (int i = 0; i < 7 && group + 1 + i < encodedSize; i++)
                {
                    byte value = message[offset + group + 1 + i];
                    if ((highBits & (1 << (6 - i))) != 0)
                        value |= 0x80;
                    decoded.Add(value);
                }
            }
            return decoded;
        }
    }
}

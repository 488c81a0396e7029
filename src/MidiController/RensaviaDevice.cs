/*
 * Wraps a MidiDevice and talks to it through five-byte ASCII headers: "CMD", "GET" or "SET"
 * followed by a two-digit number taken from COMMANDS or PARAMS. Each header goes to sendDataTo
 * with a payload, or to receiveDataFrom with a reply buffer. Assigning device registers this
 * object as the MidiDevice's delegate, so incoming data reaches onDataReceived. That method turns
 * "IFO" slot-overview messages into module appear/disappear calls on every registered
 * RensaviaDeviceDelegate and hands all other data to onDataReceivedHandler. The firmware methods
 * parse a hex string with FirmwareUpgrade, marshal a size/checksum header struct to bytes and send
 * it, then send the image only if the header send succeeded.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MidiController
{
   public class RensaviaDevice : MidiDeviceDelegate
   {
      public string name { get; set; }

      // MidiDevice object
      private MidiDevice _device;
      /// <summary>
      /// device must be assigned before any request method runs, since each one dereferences it.
      /// The setter also subscribes this object to the new device, so assigning null throws.
      /// </summary>
      public MidiDevice device
      {
         get { return _device; }
         set { _device = value; _device.addDelegate(this); }
      }

      // Delegate list from clients
      private List<RensaviaDeviceDelegate> delegateList;

      // Callback
      public delegate void OnDataReceived(byte[] data);
      /// <summary>
      /// Raised for incoming data that does not start with the "IFO" prefix. It is skipped when
      /// nobody subscribed.
      /// </summary>
      public event OnDataReceived onDataReceivedHandler;

      /// <summary>
      /// Values are formatted with "D2" into the header, so COMMAND_RAW_MATRIX (6) is sent as
      /// "CMD06". Values count up from 1 with 10 skipped, so inserting or reordering members
      /// changes the codes on the wire.
      /// </summary>
      public enum COMMANDS
      {
         COMMAND_REBOOT = 1,
         COMMAND_EMERGENCY_REBOOT,
         COMMAND_AXIS_X,
         COMMAND_AXIS_Y,
         COMMAND_AXIS_Z,
         COMMAND_RAW_MATRIX,
         COMMAND_TP_BOOTLOADER,
         COMMAND_ABORT,
         COMMAND_UPDATE_LIST,
         COMMAND_FULL_PRIVILEGES = 11
      }

      /// <summary>
      /// Slot parameters come in three groups of six (11-16, 21-26, 31-36), addressed as group base
      /// + slotNbr - 1. For example, slot 3 of the overview group is 21 + 3 - 1 = 23, which is sent
      /// as "GET23".
      /// </summary>
      public enum PARAMS
      {
         PARAM_VERSION = 0,
         PARAM_BUILD_NBR = 1,
         PARAM_TP_BUILD_NBR = 2,
         PARAM_SERIAL_NBR = 3,
         PARAM_TP_FIRMWARE_HEADER = 4,
         PARAM_TP_FIRMWARE_DATA = 5,
         PARAM_TP_HARDWARE = 6,
         PARAM_TP_VERSION = 7,
         PARAM_HARDWARE = 8,
         PARAM_SLOT_1 = 11,
         PARAM_SLOT_2 = 12,
         PARAM_SLOT_3 = 13,
         PARAM_SLOT_4 = 14,
         PARAM_SLOT_5 = 15,
         PARAM_SLOT_6 = 16,
         PARAM_OVERVIEW_SLOT_1 = 21,
         PARAM_OVERVIEW_SLOT_2 = 22,
         PARAM_OVERVIEW_SLOT_3 = 23,
         PARAM_OVERVIEW_SLOT_4 = 24,
         PARAM_OVERVIEW_SLOT_5 = 25,
         PARAM_OVERVIEW_SLOT_6 = 26,
         PARAM_SERIAL_SLOT_1 = 31,
         PARAM_SERIAL_SLOT_2 = 32,
         PARAM_SERIAL_SLOT_3 = 33,
         PARAM_SERIAL_SLOT_4 = 34,
         PARAM_SERIAL_SLOT_5 = 35,
         PARAM_SERIAL_SLOT_6 = 36,
      }

      /// <summary>
      /// Marshalled with default sequential layout into 12 bytes: address, size, checksum, in that
      /// order and in machine byte order.
      /// </summary>
      private struct TP_FIRMWARE_INFO
      {
         public uint address;
         public int size;
         public uint checksum;
      }

      /// <summary>
      /// Four bytes, matching the 4-byte reply buffer that getHardwareId maps onto it: one id byte,
      /// one limitations byte and two reserved bytes.
      /// </summary>
      private struct BOOTLOADER_HARDWARE_INFO
      {
         public byte hardwareId;
         public byte hardwareLimitations;
         [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
         public byte[] reserved;
      }

      /// <summary>
      /// Marshalled into 8 bytes: size, then checksum.
      /// </summary>
      private struct RENSAVIA_FIRMWARE_INFO
      {
         public int size;
         public uint checksum;
      }

      // ------------------------------------------------------------------
      public void onDataReceived(byte[] data)
      {
         // The prefix check is case-insensitive and needs at least 5 bytes. An "IFO" message whose
         // number is not an overview slot is dropped and is not forwarded to
         // onDataReceivedHandler.
         if ( data.Length >= 5 && ((data[0] == 'I') || (data[0] == 'i')) && ((data[1] == 'F') || (data[1] == 'f')) &&
            ((data[2] == 'O') || (data[2] == 'o')) )
         {
            // Bytes 3 and 4 are read as ASCII digits. For "IFO23", (50-48)*10 + (51-48) = 23,
            // which is PARAM_OVERVIEW_SLOT_3.
            PARAMS p = (PARAMS)((data[3] - 48) * 10 + (data[4] - 48));
            if ((p >= PARAMS.PARAM_OVERVIEW_SLOT_1) && (p <= PARAMS.PARAM_OVERVIEW_SLOT_6))
            {
               // Enum subtraction gives an int, so 23 - 21 + 1 = 3, the 1-based slot number.
               int slot = p - PARAMS.PARAM_OVERVIEW_SLOT_1 + 1;
               if (data.Length >= 6)
               {
                  // Exactly 6 bytes means the slot was emptied and 14 bytes means a module
                  // arrived. Lengths 7 to 13 and above 14 produce no callback.
                  if (data.Length == 6)
                  {
                     // Callbacks must not call addDelegate or removeDelegate, because changing
                     // delegateList during this foreach throws InvalidOperationException.
                     foreach (RensaviaDeviceDelegate d in this.delegateList)
                     {
                        d.moduleDidDisappearOnSlot(slot, this);
                     }
                  }
                  else
                  {
                     if (data.Length == 14)
                     {
                        // Four two-digit ASCII decimals sit at offsets 6-13, so "07" becomes 7.
                        // Byte 5 is not read in either case.
                        int moduleId = (data[6] - 48) * 10 + (data[7] - 48);
                        int moduleChannel = (data[8] - 48) * 10 + (data[9] - 48);
                        int moduleParam = (data[10] - 48) * 10 + (data[11] - 48);
                        int moduleBackgroundColor = (data[12] - 48) * 10 + (data[13] - 48);
                        foreach (RensaviaDeviceDelegate d in this.delegateList)
                        {
                           d.moduleDidAppearOnSlot(slot, moduleId, moduleChannel, moduleParam, moduleBackgroundColor, this);
                        }
                     }
                  }
               }
            }
         }
         else
         {
            // The null check makes incoming data a no-op when there are no subscribers.
            if (onDataReceivedHandler != null)
            {
               onDataReceivedHandler(data);
            }
         }
      }

      // ------------------------------------------------------------------
      public void addDelegate(RensaviaDeviceDelegate rensaviaDeviceDelegate)
      {
         // Duplicates are skipped so that each delegate is notified once per message.
         if (!delegateList.Contains(rensaviaDeviceDelegate))
         {
            delegateList.Add(rensaviaDeviceDelegate);
         }
      }

      // ------------------------------------------------------------------
      public void removeDelegate(RensaviaDeviceDelegate rensaviaDeviceDelegate)
      {
         // Removing a delegate that is not registered does nothing.
         delegateList.Remove(rensaviaDeviceDelegate);
      }

      // ------------------------------------------------------------------
      public bool startRawMatrixReception()
      {
         // Start and stop share the header "CMD06". Only the payload byte differs: 1 here, and 0
         // from the zeroed array in stopRawMatrixReception.
         byte[] cmd = Encoding.UTF8.GetBytes("CMD" + ((int)COMMANDS.COMMAND_RAW_MATRIX).ToString("D2"));
         byte[] b = { 1 };
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      // ------------------------------------------------------------------
      public bool stopRawMatrixReception()
      {
         byte[] cmd = Encoding.UTF8.GetBytes("CMD" + ((int)COMMANDS.COMMAND_RAW_MATRIX).ToString("D2"));
         byte[] b = new byte[1];
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      // ------------------------------------------------------------------
      public bool setEnableX(bool enable)
      {
         // Sends "CMD03" with payload 1 to enable or 0 to disable. The Y and Z variants differ
         // only in the command number.
         byte[] cmd = Encoding.UTF8.GetBytes("CMD" + ((int)COMMANDS.COMMAND_AXIS_X).ToString("D2"));
         byte[] b = new byte[1];
         b[0] = (byte)(enable ? 1 : 0);
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      public bool setEnableY(bool enable)
      {
         // 4: SYSEX_CMD_ENABLE_AXIS_Y

         byte[] cmd = Encoding.UTF8.GetBytes("CMD" + ((int)COMMANDS.COMMAND_AXIS_Y).ToString("D2"));
         byte[] b = new byte[1];
         b[0] = (byte)(enable ? 1 : 0);
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      public bool setEnableZ(bool enable)
      {
         // Sends "CMD05" with a one-byte 1/0 payload.
         byte[] cmd = Encoding.UTF8.GetBytes("CMD" + ((int)COMMANDS.COMMAND_AXIS_Z).ToString("D2"));
         byte[] b = new byte[1];
         b[0] = (byte)(enable ? 1 : 0);
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      // ------------------------------------------------------------------
      public bool getRensaviaSerial(byte[] serialNumber)
      {
         // The caller's buffer must hold at least 12 bytes or nothing is sent. The header is
         // "GET03", and the received byte count is discarded.
         if (serialNumber.Length < 12)
         {
            return false;
         }
         int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_SERIAL_NBR).ToString("D2"));
         return this.device.receiveDataFrom(param, serialNumber, out byteRead);
      }

      public bool getModuleSerial(byte[] serialNumber, int slotNbr)
      {
         // The buffer must hold at least 7 bytes. slotNbr is 1-based and not range-checked: slot 1
         // gives "GET31", while values outside 1..6 produce numbers outside the serial-slot group.
         if (serialNumber.Length < 7)
         {
            return false;
         }
         int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_SERIAL_SLOT_1 + slotNbr - 1).ToString("D2"));
         return this.device.receiveDataFrom(param, serialNumber, out byteRead);
      }

      // ------------------------------------------------------------------
      public bool getRensaviaVersion(out uint version)
      {
         // version is decoded from the 4-byte buffer with BitConverter (machine byte order) even
         // when the receive fails, so callers should check the return value before trusting it.
         byte[] v = new byte[4]; int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_VERSION).ToString("D2"));
         bool success = this.device.receiveDataFrom(param, v, out byteRead);
         version = BitConverter.ToUInt32(v, 0);
         return success;
      }

      // ------------------------------------------------------------------
      public bool getTPVersion(out uint version)
      {
         byte[] v = new byte[4]; int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_TP_VERSION).ToString("D2"));
         bool success = this.device.receiveDataFrom(param, v, out byteRead);
         version = BitConverter.ToUInt32(v, 0);
         return success;
      }

      // ------------------------------------------------------------------
      public bool getTPHardwareId(out uint hardwareId)
      {
         byte[] v = new byte[4]; int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_TP_HARDWARE).ToString("D2"));
         bool success = this.device.receiveDataFrom(param, v, out byteRead);
         hardwareId = BitConverter.ToUInt32(v, 0);
         return success;
      }

      // ------------------------------------------------------------------
      public bool getHardwareId(out uint hardwareId)
      {
         BOOTLOADER_HARDWARE_INFO hardwareInfo;

         byte[] v = new byte[4]; int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_HARDWARE).ToString("D2"));
         bool success = this.device.receiveDataFrom(param, v, out byteRead);
         // Pinning keeps the buffer's address fixed while PtrToStructure reads its 4 bytes into
         // the struct, and Free releases the pin afterwards. Only the first byte becomes
         // hardwareId, widened to uint.
         GCHandle pinnedInfo = GCHandle.Alloc(v, GCHandleType.Pinned);
         hardwareInfo = (BOOTLOADER_HARDWARE_INFO)Marshal.PtrToStructure(pinnedInfo.AddrOfPinnedObject(), typeof(BOOTLOADER_HARDWARE_INFO));
         pinnedInfo.Free();
         hardwareId = hardwareInfo.hardwareId;
         return success;
      }

      /// <summary>
      /// Same request as the single-output overload, but it also returns the second byte as
      /// hardwareLimitations.
      /// </summary>
      public bool getHardwareId(out uint hardwareId, out uint hardwareLimitations)
      {
         BOOTLOADER_HARDWARE_INFO hardwareInfo;

         byte[] v = new byte[4];
         int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_HARDWARE).ToString("D2"));
         bool success = this.device.receiveDataFrom(param, v, out byteRead);
         GCHandle pinnedInfo = GCHandle.Alloc(v, GCHandleType.Pinned);
         hardwareInfo = (BOOTLOADER_HARDWARE_INFO)Marshal.PtrToStructure(pinnedInfo.AddrOfPinnedObject(), typeof(BOOTLOADER_HARDWARE_INFO));
         pinnedInfo.Free();
         hardwareId = hardwareInfo.hardwareId;
         hardwareLimitations = hardwareInfo.hardwareLimitations;
         return success;
      }

      // ------------------------------------------------------------------
      public bool getTPBuildNumber(out ushort buildNumber)
      {
         // The two reply bytes are decoded as a ushort in machine byte order, and the value is
         // assigned even if the receive failed.
         byte[] buildByte = new byte[2]; int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_TP_BUILD_NBR).ToString("D2"));
         bool success = this.device.receiveDataFrom(param, buildByte, out byteRead);
         buildNumber = BitConverter.ToUInt16(buildByte, 0);
         return success;
      }

      // ------------------------------------------------------------------
      public bool getRensaviaBuildNumber(out ushort buildNumber)
      {
         byte[] buildByte = new byte[2]; int byteRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_BUILD_NBR).ToString("D2"));
         bool success = this.device.receiveDataFrom(param, buildByte, out byteRead);
         buildNumber = BitConverter.ToUInt16(buildByte, 0);
         return success;
      }

      /// <summary>
      /// XOR of all bytes. For example, {0x12, 0x34} gives 0x12 ^ 0x34 = 0x26, and an empty array
      /// gives 0.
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

      // ------------------------------------------------------------------
      public bool requireFullPrivileges()
      {
         // The serial must be read first because the privilege request carries its XOR checksum.
         // If the read fails, "CMD11" is never sent.
         byte[] serialNumber = new byte[12];
         if (!this.getRensaviaSerial(serialNumber))
         {
            return false;
         }
         byte checksum = this.getChecksum(serialNumber);

         byte[] cmd = Encoding.ASCII.GetBytes("CMD" + ((int)COMMANDS.COMMAND_FULL_PRIVILEGES).ToString("D2"));
         byte[] b = { checksum };
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      /// <summary>
      /// Sends "CMD02" with payload 1.
      /// </summary>
      public bool emergencyReboot()
      {
         byte[] cmd = Encoding.ASCII.GetBytes("CMD" + ((int)COMMANDS.COMMAND_EMERGENCY_REBOOT).ToString("D2"));
         byte[] b = { 1 };
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      /// <summary>
      /// Uses the same "CMD01" as reboot and differs only in the payload byte: 1 here, 0 in reboot.
      /// </summary>
      public bool rebootBootloader()
      {
         byte[] cmd = Encoding.ASCII.GetBytes("CMD" + ((int)COMMANDS.COMMAND_REBOOT).ToString("D2"));
         byte[] b = { 1 };
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      public bool reboot()
      {
         byte[] cmd = Encoding.ASCII.GetBytes("CMD" + ((int)COMMANDS.COMMAND_REBOOT).ToString("D2"));
         byte[] b = new byte[1];
         return this.device.sendDataTo(cmd, b, b.Length);
      }

      // ------------------------------------------------------------------
      public bool setRensaviaFirmware(string firmware)
      {
         // Parse firmware .hex
         RENSAVIA_FIRMWARE_INFO fwInfo;
         // The hex text is UTF-8 encoded and parsed before anything is sent, so a parse failure
         // leaves the device untouched.
         byte[] buffer = Encoding.UTF8.GetBytes(firmware);
         FirmwareUpgrade fwUp = new FirmwareUpgrade();
         bool success = fwUp.loadHex(buffer);
         if (!success)
         {
            return false;
         }

         // Send presentation of firmware to Rensavia
         fwInfo.size = fwUp.firmwareSize;
         fwInfo.checksum = fwUp.checksum;

         // StructureToPtr copies the struct into unmanaged memory and Copy brings it back as
         // bytes, producing the 8-byte header. The unmanaged block is freed before the send.
         int size = Marshal.SizeOf(typeof(RENSAVIA_FIRMWARE_INFO));
         byte[] fwInfoBytes = new byte[size];
         IntPtr fwInfoPtr = Marshal.AllocHGlobal(size);
         Marshal.StructureToPtr(fwInfo, fwInfoPtr, true);
         Marshal.Copy(fwInfoPtr, fwInfoBytes, 0, size);
         Marshal.FreeHGlobal(fwInfoPtr);
         // These headers are plain ASCII tags and do not use the CMD/GET/SET numbered format.
         buffer = Encoding.ASCII.GetBytes("fwInfo");
         success = this.device.sendDataTo(buffer, fwInfoBytes, fwInfoBytes.Length);

         // Send firmware .hex file (only if information has been accepted by Rensavia)
         if (success)
         {
            // Only the first firmwareSize bytes of firmwareBuffer are sent.
            buffer = Encoding.ASCII.GetBytes("fwData");
            success = this.device.sendDataTo(buffer, fwUp.firmwareBuffer, fwUp.firmwareSize);
         }
         return success;
      }

      // ------------------------------------------------------------------
      public bool setRensaviaBootloader(string firmware)
      {
         // Parse .hex of bootloader
         RENSAVIA_FIRMWARE_INFO fwInfo;
         byte[] buffer = Encoding.UTF8.GetBytes(firmware);
         FirmwareUpgrade fwUp = new FirmwareUpgrade();
         // Uses the loadHex overload with a second argument of 0. firmwareOffset is then set to 0
         // after loading, and the header and data steps match setRensaviaFirmware.
         bool success = fwUp.loadHex(buffer, 0);
         if (!success)
         {
            return false;
         }
         fwUp.firmwareOffset = 0;

         // Send presentation of firmware to Rensavia
         fwInfo.size = fwUp.firmwareSize;
         fwInfo.checksum = fwUp.checksum;

         int size = Marshal.SizeOf(typeof(RENSAVIA_FIRMWARE_INFO));
         byte[] fwInfoBytes = new byte[size];
         IntPtr fwInfoPtr = Marshal.AllocHGlobal(size);
         Marshal.StructureToPtr(fwInfo, fwInfoPtr, true);
         Marshal.Copy(fwInfoPtr, fwInfoBytes, 0, size);
         Marshal.FreeHGlobal(fwInfoPtr);
         buffer = Encoding.ASCII.GetBytes("fwInfo");
         success = this.device.sendDataTo(buffer, fwInfoBytes, fwInfoBytes.Length);

         // Send bootloader .hex file (only if information has been accepted by Rensavia)
         if (success)
         {
            buffer = Encoding.ASCII.GetBytes("fwData");
            success = this.device.sendDataTo(buffer, fwUp.firmwareBuffer, fwUp.firmwareSize);
         }
         return success;
      }

      // ------------------------------------------------------------------
      public bool setTpFirmware(string firmware)
      {
         // Parse firmware .hex
         byte[] buffer = Encoding.UTF8.GetBytes(firmware);
         FirmwareUpgrade fwUp = new FirmwareUpgrade();
         bool success = fwUp.loadHex(buffer);
         if (!success)
         {
            return false;
         }

         // Put Rensavia in TouchPad bootloader mode
         string str = "CMD" + ((int)COMMANDS.COMMAND_TP_BOOTLOADER).ToString("D2");
         byte[] data = Encoding.ASCII.GetBytes(str);
         // The "CMD07" mode switch carries no payload (null, 0) and must succeed before the
         // 12-byte header, which includes the target address, is sent as "SET04". The image
         // follows as "SET05".
         success = this.device.sendDataTo(data, null, 0);
         if (!success)
         {
            return false;
         }

         // Send presentation of firmware to TouchPad
         TP_FIRMWARE_INFO fwInfo;
         fwInfo.address = fwUp.firmwareAddressTarget;
         fwInfo.size = fwUp.firmwareSize;
         fwInfo.checksum = fwUp.checksum;

         int size = Marshal.SizeOf(typeof(TP_FIRMWARE_INFO));
         byte[] fwInfoBytes = new byte[size];
         IntPtr fwInfoPtr = Marshal.AllocHGlobal(size);
         Marshal.StructureToPtr(fwInfo, fwInfoPtr, true);
         Marshal.Copy(fwInfoPtr, fwInfoBytes, 0, size);
         Marshal.FreeHGlobal(fwInfoPtr);

         str = "SET" + ((int)PARAMS.PARAM_TP_FIRMWARE_HEADER).ToString("D2");
         data = Encoding.ASCII.GetBytes(str);
         success = this.device.sendDataTo(data, fwInfoBytes, fwInfoBytes.Length);

         // Send firmware .hex file (only if information has been accepted by TouchPad)
         if (success)
         {
            str = "SET" + ((int)PARAMS.PARAM_TP_FIRMWARE_DATA).ToString("D2");
            data = Encoding.ASCII.GetBytes(str);
            success = this.device.sendDataTo(data, fwUp.firmwareBuffer, fwUp.firmwareSize);
         }
         return success;
      }

      // ------------------------------------------------------------------
      public bool writeModule(byte[] midiDescription, int slotNbr)
      {
         // Slot n maps to "SET1n" for slots 1-6, and the whole description array is sent.
         byte[] param = Encoding.UTF8.GetBytes("SET" + ((int)PARAMS.PARAM_SLOT_1 + slotNbr - 1).ToString("D2"));
         return this.device.sendDataTo(param, midiDescription, midiDescription.Length);
      }

      // ------------------------------------------------------------------
      public byte[] readModule(int slotNbr)
      {
         // The reply buffer is fixed at 888 bytes. The full array is returned even when fewer
         // bytes were read, and null is returned on failure or when zero bytes were read.
         byte[] midiDescription = new byte[888];
         int nbrBytesRead = 0;
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_SLOT_1 + slotNbr - 1).ToString("D2"));
         if (!this.device.receiveDataFrom(param, midiDescription, out nbrBytesRead) || nbrBytesRead == 0)
         {
            return null;
         }
         return midiDescription;
      }

      // ------------------------------------------------------------------
      public bool getModuleOverview(int slotNbr, ref byte[] moduleDescription)
      {
         int byteRead = 0;
         // The reply lands in the caller's buffer, whose size the caller chooses, and the ref
         // array itself is never replaced.
         byte[] param = Encoding.UTF8.GetBytes("GET" + ((int)PARAMS.PARAM_OVERVIEW_SLOT_1 + slotNbr - 1).ToString("D2"));
         return device.receiveDataFrom(param, moduleDescription, out byteRead);
      }

      // ------------------------------------------------------------------
      public void updateModuleList()
      {
         // Sends "CMD09" with no payload, and the send result is discarded.
         byte[] cmd = Encoding.UTF8.GetBytes("CMD" + ((int)COMMANDS.COMMAND_UPDATE_LIST).ToString("D2"));
         this.device.sendDataTo(cmd, null, 0);
      }

      /// <summary>
      /// Only the delegate list is created here, and device still has to be assigned before use.
      /// </summary>
      public RensaviaDevice()
      {
         delegateList = new List<RensaviaDeviceDelegate>();
      }
   }
}

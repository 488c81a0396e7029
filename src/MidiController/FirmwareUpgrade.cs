using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MidiController
{
   /// <summary>
   /// A firmware image read from Intel HEX text, as RensaviaDevice sends it: data, end-of-file,
   /// extended segment address and extended linear address records.
   /// </summary>
   public class FirmwareUpgrade
   {
      // The image from its start address, gaps between records filled with 0xFF.
      public byte[] firmwareBuffer;
      public int firmwareSize;
      public uint firmwareAddressTarget;
      // The 32-bit sum of the image bytes.
      public uint checksum;
      // The start address of the image.
      public int firmwareOffset;

      // ------------------------------------------------------------------
      public bool loadHex(byte[] hexText)
      {
         return loadHex(hexText, -1);
      }

      /// <summary>
      /// Places the image from startAddress, or from its lowest address when startAddress is
      /// negative. False for text that is not Intel HEX, a record whose own checksum is wrong, or
      /// data below startAddress.
      /// </summary>
      public bool loadHex(byte[] hexText, int startAddress)
      {
         List<KeyValuePair<uint, byte[]>> records = new List<KeyValuePair<uint, byte[]>>();
         uint baseAddress = 0;
         bool endOfFile = false;

         foreach (string text in Encoding.ASCII.GetString(hexText).Split('\n'))
         {
            string line = text.Trim();
            if (endOfFile)
               break;
            if (line.Length == 0)
               continue;
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
               return false;

            // byte count, address (2), record type, data, checksum
            byte[] record = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < record.Length; i++)
            {
               if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out record[i]))
                  return false;
               sum += record[i];
            }
            if (record.Length != record[0] + 5 || sum != 0)
               return false;

            byte[] data = new byte[record[0]];
            Array.Copy(record, 4, data, 0, data.Length);
            switch (record[3])
            {
               case 0x00:
                  records.Add(new KeyValuePair<uint, byte[]>(baseAddress + (uint)(record[1] << 8 | record[2]), data));
                  break;
               case 0x01:
                  endOfFile = true;
                  break;
               case 0x02:
                  if (data.Length != 2)
                     return false;
                  baseAddress = (uint)(data[0] << 8 | data[1]) << 4;
                  break;
               case 0x04:
                  if (data.Length != 2)
                     return false;
                  baseAddress = (uint)(data[0] << 8 | data[1]) << 16;
                  break;
               case 0x03:
               case 0x05:
                  // start address records: not part of the image
                  break;
               default:
                  return false;
            }
         }
         if (!endOfFile || records.Count == 0)
            return false;

         uint lowest = uint.MaxValue;
         uint end = 0;
         foreach (KeyValuePair<uint, byte[]> record in records)
         {
            lowest = Math.Min(lowest, record.Key);
            end = Math.Max(end, record.Key + (uint)record.Value.Length);
         }
         uint start = startAddress < 0 ? lowest : (uint)startAddress;
         if (lowest < start)
            return false;

         firmwareOffset = (int)start;
         firmwareAddressTarget = start;
         firmwareSize = (int)(end - start);
         firmwareBuffer = new byte[firmwareSize];
         for (int i = 0; i < firmwareSize; i++)
            firmwareBuffer[i] = 0xFF;
         foreach (KeyValuePair<uint, byte[]> record in records)
            Buffer.BlockCopy(record.Value, 0, firmwareBuffer, (int)(record.Key - start), record.Value.Length);

         checksum = 0;
         foreach (byte b in firmwareBuffer)
            checksum += b;
         return true;
      }
   }
}

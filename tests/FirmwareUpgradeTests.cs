/*
 * Loads Intel HEX text through FirmwareUpgrade.loadHex and checks the result. Records with a wrong
 * checksum or without the leading colon are rejected. Extended linear and extended segment address
 * records set the base of the image, gaps between records are filled with 0xFF, and checksum is
 * the sum of every image byte.
 */
using System.Text;
using MidiController;
using Xunit;

namespace editor.Tests
{
    public class FirmwareUpgradeTests
    {
        private static bool load(FirmwareUpgrade firmware, string hex)
        {
            return firmware.loadHex(Encoding.UTF8.GetBytes(hex));
        }

        [Fact]
        public void aRecordWithAWrongChecksumIsRejected()
        {
            FirmwareUpgrade firmware = new FirmwareUpgrade();
            Assert.True(load(firmware, ":0400000001020304F2\n:00000001FF\n"));
            // Same record with its checksum byte raised by one; the valid one is the two's
            // complement of 0x04+0x01+0x02+0x03+0x04 = 0x0E, i.e. 0xF2.
            Assert.False(load(new FirmwareUpgrade(), ":0400000001020304F3\n:00000001FF\n"));
            // Valid checksum but no leading colon.
            Assert.False(load(new FirmwareUpgrade(), "0400000001020304F2\n:00000001FF\n"));
        }

        [Fact]
        public void recordsArePlacedByTheirExtendedAddress()
        {
            // extended linear address 0x0800, data at 0x08000002 and 0x08000008
            FirmwareUpgrade firmware = new FirmwareUpgrade();
            Assert.True(load(firmware, ":020000040800F2\r\n:020002001122C9\r\n:0100080033C4\r\n:00000001FF\r\n"));
            Assert.Equal(0x08000002u, firmware.firmwareAddressTarget);
            // Size spans 0x08000002 through 0x08000008 inclusive: 8 - 2 + 1 = 7.
            Assert.Equal(7, firmware.firmwareSize);
            Assert.Equal(new byte[] { 0x11, 0x22, 0xFF, 0xFF, 0xFF, 0xFF, 0x33 }, firmware.firmwareBuffer);
            // The four 0xFF gap bytes count toward the checksum too.
            Assert.Equal(0x11u + 0x22 + 4 * 0xFF + 0x33, firmware.checksum);

            // extended segment address 0x1000: base 0x10000
            firmware = new FirmwareUpgrade();
            Assert.True(load(firmware, ":020000021000EC\n:0100040055A6\n:00000001FF\n"));
            // A segment of 0x1000 times 16 gives base 0x10000, plus the record offset 4.
            Assert.Equal(0x10004u, firmware.firmwareAddressTarget);

            // the two-argument form places the image from the address it is given
            firmware = new FirmwareUpgrade();
            Assert.True(firmware.loadHex(Encoding.UTF8.GetBytes(":0100040055A6\n:00000001FF\n"), 0));
            // With base 0 the four bytes before offset 4 are padded with 0xFF.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x55 }, firmware.firmwareBuffer);
        }
    }
}

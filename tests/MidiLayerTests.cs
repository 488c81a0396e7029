/*
 * Checks the MIDI layer against the simulated controller, with one ControllerSession per test that
 * Dispose returns to its starting state. The tests cover plug and unplug reports, module slot
 * changes, module reads and writes, serial, build, hardware id and version queries, and axis
 * enabling. They also cover flashing the main firmware through a bootloader reboot and flashing
 * the sensor firmware. Other cases check that refused, unanswered or malformed requests fail.
 */
using System;
using System.Text;
using MidiController;
using Xunit;

namespace editor.Tests
{
    /// <summary>
    /// The jobs of the MIDI layer, through RensaviaMonitor and RensaviaDevice as MainWindow and
    /// Device use them, against the stand-in controller.
    /// </summary>
    public class MidiLayerTests
    {
        [Fact]
        public void aPluggedControllerIsReported()
        {
            using (ControllerSession session = new ControllerSession())
            {
                Assert.NotNull(session.device.device);
                // The name tells the main firmware apart from the bootloader, which reports as
                // "Rensavia Bootloader".
                Assert.NotEqual("Rensavia Bootloader", session.device.name);
            }
        }

        [Fact]
        public void modulesOnSlotsAndTheirRemovalReachTheDelegate()
        {
            using (ControllerSession session = new ControllerSession())
            {
                // Reports the modules the simulated controller starts with, in slot order: types
                // 9, 10 and 1 on slots 1 to 3.
                session.device.updateModuleList();
                Assert.Equal("slot 1: type 9 version 3 color 1 options 0", session.nextSlotChange());
                Assert.Equal("slot 2: type 10 version 3 color 1 options 0", session.nextSlotChange());
                Assert.Equal("slot 3: type 1 version 3 color 1 options 0", session.nextSlotChange());

                // takeModule and putModule reach the delegate without another updateModuleList
                // call.
                ControllerSession.controller.takeModule(2);
                Assert.Equal("slot 2: empty", session.nextSlotChange());
                ControllerSession.controller.putModule(2, 10, 3, 4, 2);
                Assert.Equal("slot 2: type 10 version 3 color 4 options 2", session.nextSlotChange());
            }
        }

        [Fact]
        public void bytesWrittenToASlotAreReadBack()
        {
            using (ControllerSession session = new ControllerSession())
            {
                ControllerSession.controller.putModule(3, 1, 3, 1, 0);
                // The change from putModule is drained so the next one read comes from the write
                // below.
                session.nextSlotChange();
                // A null read is expected here, before the limitations are cleared.
                Assert.Null(session.device.readModule(3));

                ControllerSession.controller.hardwareLimitations = 0;
                byte[] description = new byte[75];
                for (int i = 0; i < description.Length; i++)
                    description[i] = (byte)(i * 7);
                // Bytes 0, 1, 2 and 9 are set so the change reads type 1, version 3, color 5,
                // options 2; the other bytes keep the multiples-of-7 pattern.
                description[0] = 1;
                description[1] = 3;
                description[2] = 5;
                description[9] = 2;
                Assert.True(session.device.writeModule(description, 3));
                Assert.Equal("slot 3: type 1 version 3 color 5 options 2", session.nextSlotChange());

                byte[] read = session.device.readModule(3);
                // A read returns 888 bytes: the 75 written, then zeros.
                Assert.Equal(888, read.Length);
                Assert.Equal(description, read[..description.Length]);
                Assert.All(read[description.Length..], b => Assert.Equal(0, b));
            }
        }

        [Fact]
        public void serialBuildsAndHardwareIdsAreRead()
        {
            using (ControllerSession session = new ControllerSession())
            {
                byte[] serial = new byte[12];
                Assert.True(session.device.getRensaviaSerial(serial));
                // The controller serial is 12 bytes; the module serial is 7 bytes, and slot 1 maps
                // to slots[0].
                Assert.Equal(ControllerSession.controller.serial, serial);

                byte[] moduleSerial = new byte[7];
                Assert.True(session.device.getModuleSerial(moduleSerial, 1));
                Assert.Equal(ControllerSession.controller.slots[0].serial, moduleSerial);

                ushort build;
                Assert.True(session.device.getRensaviaBuildNumber(out build));
                Assert.Equal(81, build);
                Assert.True(session.device.getTPBuildNumber(out build));
                Assert.Equal(9034, build);

                uint id, limitations, version;
                Assert.True(session.device.getHardwareId(out id, out limitations));
                Assert.Equal(1u, id);
                Assert.Equal(1u, limitations);
                Assert.True(session.device.getTPHardwareId(out id));
                Assert.Equal(2u, id);
                Assert.True(session.device.getTPVersion(out version));
                Assert.Equal(5u, version);
                Assert.True(session.device.getRensaviaVersion(out version));
                Assert.Equal(ControllerSession.controller.version, version);
            }
        }

        [Fact]
        public void anAxisIsSet()
        {
            using (ControllerSession session = new ControllerSession())
            {
                Assert.True(session.device.setEnableY(false));
                Assert.False(ControllerSession.controller.axisEnabled[1]);
                Assert.True(session.device.setEnableY(true));
                Assert.True(ControllerSession.controller.axisEnabled[1]);
            }
        }

        [Fact]
        public void theMainFirmwareIsFlashedThroughTheBootloader()
        {
            using (ControllerSession session = new ControllerSession())
            {
                // A reboot makes the old device unplug before the same controller reappears as the
                // bootloader.
                Assert.True(session.device.rebootBootloader());
                session.nextUnplugged();
                RensaviaDevice bootloader = session.nextPlugged();
                Assert.Equal("Rensavia Bootloader", bootloader.name);

                // Flashing from the bootloader reboots into the main firmware, so another unplug
                // and a plug of a non-bootloader device follow, and the stored image is 64 bytes.
                Assert.True(bootloader.setRensaviaFirmware(ControllerSession.embeddedFirmware("Firmware_Rensavia_build0081")));
                session.nextUnplugged();
                Assert.NotEqual("Rensavia Bootloader", session.nextPlugged().name);
                Assert.Equal(64, ControllerSession.controller.firmware.Length);
            }
        }

        [Fact]
        public void theSensorFirmwareIsFlashed()
        {
            using (ControllerSession session = new ControllerSession())
            {
                // Cleared first so the length check proves this flash wrote it; afterwards the
                // sensor must have left its bootloader.
                ControllerSession.controller.sensorFirmware = null;
                Assert.True(session.device.setTpFirmware(ControllerSession.embeddedFirmware("Firmware_Sensor_build9034")));
                Assert.Equal(64, ControllerSession.controller.sensorFirmware.Length);
                Assert.False(ControllerSession.controller.sensorInBootloader);
            }
        }

        [Fact]
        public void anUnplugIsReportedAndAReplugFound()
        {
            using (ControllerSession session = new ControllerSession())
            {
                ControllerSession.controller.unplug();
                // The unplug reports the very instance first reported at plug.
                Assert.Same(session.device, session.nextUnplugged());
                ControllerSession.controller.plug();
                session.nextPlugged();
            }
        }

        [Fact]
        public void refusedOrUnansweredTransfersFail()
        {
            using (ControllerSession session = new ControllerSession())
            {
                // the ACK of an earlier write does not open a refused read
                Assert.True(session.device.setEnableX(true));
                // GET99 is refused, and an ACK left over from setEnableX must not be taken as its
                // answer.
                Assert.False(session.device.device.receiveDataFrom(Encoding.ASCII.GetBytes("GET99")));

                // the FLASHING model refuses module writes, and full privileges are refused
                Assert.False(session.device.writeModule(new byte[20], 1));
                Assert.False(session.device.requireFullPrivileges());

                ControllerSession.controller.unplug();
                session.nextUnplugged();
                // Commands fail once the controller has been unplugged.
                Assert.False(session.device.setEnableX(true));

                // an unanswered write waits its whole timeout, counted in milliseconds
                DateTime start = DateTime.Now;
                // The timeout 1500 is in milliseconds; with no controller the call returns false
                // only after at least that long.
                Assert.False(session.device.device.sendDataTo(Encoding.ASCII.GetBytes("CMD03"), new byte[] { 1 }, 1, 1500));
                Assert.True((DateTime.Now - start).TotalMilliseconds >= 1500);
            }
        }

        [Fact]
        public void aBadHexFailsBothFirmwarePaths()
        {
            using (ControllerSession session = new ControllerSession())
            {
                Assert.False(session.device.setRensaviaFirmware("not a hex file"));
                // The hex has checksum F3 where F2 is valid, as in FirmwareUpgradeTests; a refused
                // image must not leave the sensor in its bootloader.
                Assert.False(session.device.setTpFirmware(":0400000001020304F3\n:00000001FF\n"));
                Assert.False(ControllerSession.controller.sensorInBootloader);
            }
        }
    }
}

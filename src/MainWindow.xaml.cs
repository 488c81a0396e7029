/*
 * Runs the main editor window. The constructor derives the privilege flags, loads the module
 * library XML from a per-user file or an embedded resource, creates two background workers for
 * firmware flashing, and without full privileges starts an auto-save timer. After the window
 * loads, a device monitor reports plug and unplug events. onDevicePlugged lists each device,
 * applies an OS workaround, then sends bootloaders and normal devices through firmware checks that
 * may start a flash. The upgradingRensaviaFirmware counter and the rensaviaFirmware and tpFirmware
 * strings are shared by onUpgrade, onDevicePlugged and the DoWork handlers, so a string must be
 * set before its worker starts. Selection callbacks from the device list and the library route the
 * chosen module to the canvas and settings panels, and axis enables are pushed to every device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using MidiController;
using System.Windows.Media;
using System.Windows.Input;
using System.Reflection;
using System.Text;
using editor;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Threading;

namespace editor
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ModuleDelegate, LibraryDelegate, DeviceListDelegate
    {
        /// <summary>
        /// Five rows of twelve bytes. In flashing mode, a device's 12-byte serial must equal one
        /// whole row or the device is rejected in onDevicePlugged. The row count there is
        /// Length/12, which is 60/12 = 5, so every row must stay exactly twelve bytes wide.
        /// </summary>
        private byte[,] LOCK_WITH_SERIAL_NUMBER = new byte[,]
        {
            { 0x34, 0xFF, 0xDA, 0x05, 0x4D, 0x59, 0x37, 0x31, 0x12, 0x60, 0x18, 0x51 },
            { 0x34, 0xFF, 0xDE, 0x05, 0x4D, 0x59, 0x37, 0x31, 0x38, 0x61, 0x18, 0x51 },
            { 0x34, 0xFF, 0xD9, 0x05, 0x4D, 0x59, 0x37, 0x31, 0x06, 0x63, 0x18, 0x51 },
            { 0x38, 0xFF, 0xDE, 0x05, 0x4D, 0x59, 0x37, 0x30, 0x11, 0x58, 0x25, 0x51 },
            { 0x34, 0xFF, 0xDB, 0x05, 0x4D, 0x59, 0x37, 0x31, 0x19, 0x87, 0x19, 0x51 },
        };

        /// <summary>
        /// The four characters after "build" are parsed as the embedded build number, so this name
        /// yields 81, which is compared with the build the device reports. The name also forms the
        /// resource path "editor.Firmwares." + name + ".hex".
        /// </summary>
        private const string RENSAVIA_FIRMWARE = "Firmware_Rensavia_build0081";
        /// <summary>
        /// Parsed the same way, this yields 9034. It is compared with getTPBuildNumber and shown in
        /// the confirmation for the Ctrl sensor upgrade.
        /// </summary>
        private const string TP_FIRMWARE = "Firmware_Sensor_build9034";

        /// <summary>
        /// Only the constructor reads these switches. It then copies them into the public fields,
        /// which the rest of the class uses.
        /// </summary>
        private bool FULL_PRIVILEGES = false;

        /// <summary>
        /// Forced to true by the constructor whenever FULL_PRIVILEGES ends up false.
        /// </summary>
        private bool AUTO_UPGRADE = false;

        /// <summary>
        /// When true, the constructor also turns on FULL_PRIVILEGES and selects the flashing
        /// factory library and view.
        /// </summary>
        private bool FLASHING_MODE = false;

        // current roaming modifiers
        public bool fullPrivileges;
        /// <summary>
        /// Copied from the constants once in the constructor, after the flashing and privilege
        /// rules are applied, and not changed afterwards in this class.
        /// </summary>
        public bool autoUpgrade;
        public bool flashingMode;

        /// <summary>
        /// Created in the constructor, started in onLoaded, and stopped last in OnClosing.
        /// </summary>
        private RensaviaMonitor rensaviaMonitor;

        /* The two buttons of a Wellador slider write in enableXYZ. =>
         * toggled on -> true
         * not toggled -> false
         */
        private bool enableX;
        /// <summary>
        /// All three start true in the constructor and are replaced from a bitmask in
        /// deviceListEnableAxis. They are sent to each normal device when it is plugged. OnClosing
        /// sets devices back to all enabled without changing these fields.
        /// </summary>
        private bool enableY;
        private bool enableZ;

        /// <summary>
        /// This counts devices expected to come back from the bootloader as normal devices after a
        /// main-firmware flash. While it is above zero, a bootloader that appears is flashed with
        /// rensaviaFirmware, which was already chosen. At zero, the firmware is chosen when the
        /// bootloader is plugged.
        /// </summary>
        private int upgradingRensaviaFirmware;

        /// <summary>
        /// Each worker's DoWork reads its own string field, rensaviaFirmware or tpFirmware, when it
        /// runs, not when it is queued.
        /// </summary>
        private BackgroundWorker rensaviaUpgradeWorker;
        private BackgroundWorker tpUpgradeWorker;
        private string rensaviaFirmware;
        private string tpFirmware;

        /// <summary>
        /// Created only when fullPrivileges is false, and OnClosing tests the same condition before
        /// stopping it. Its Elapsed event is raised on a thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer autoSaveTimer;

        /*******************/
        /* Firmware Upgrade */
        /*******************/

        /// <summary>
        /// Waits until the worker is free, running the UI thread's queue meanwhile: the worker's
        /// popup calls and the clearing of IsBusy are carried out there.
        /// </summary>
        private void waitUntilIdle(BackgroundWorker worker)
        {
            // IsBusy is read on the UI thread, so this loop blocks the window until the worker's
            // previous run has ended.
            while (worker.IsBusy == true)
            {
                // An empty action at Background priority returns only after queued work of higher
                // priority has run. Each pass therefore drains the Dispatcher queue, which lets
                // the worker's own Dispatcher.Invoke calls and its completion go through.
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }
        }

        private void rensaviaFirmwareUpgradeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs off the UI thread, so the popup is opened and closed through the
            // Dispatcher. rensaviaFirmware must be set before RunWorkerAsync is called, because it
            // is read here.
            RensaviaDevice device = e.Argument as RensaviaDevice;

            Dispatcher.Invoke(new Action(() =>
                {
                    upgradePopup.IsOpen = true;
                })
            );

            // Blocks this worker thread for the whole flash, and only the returned bool decides
            // which message follows.
            bool ret = device.setRensaviaFirmware(rensaviaFirmware);

            Dispatcher.Invoke(new Action(() =>
                {
                    upgradePopup.IsOpen = false;
                })
            );

            // These message boxes are shown directly from the worker thread, not through the
            // Dispatcher.
            if (ret)
            {
                MessageBox.Show("Upgrade successful", "Warning", MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show("Upgrade failure", "Warning", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same sequence as rensaviaFirmwareUpgradeWorker_DoWork, but flashes the sensor through
        /// setTpFirmware with tpFirmware, which must be set before RunWorkerAsync.
        /// </summary>
        private void tpFirmwareUpgradeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            RensaviaDevice device = e.Argument as RensaviaDevice;
            
                Dispatcher.Invoke(new Action(() =>
                {
                    upgradePopup.IsOpen = true;
                })
            );

            bool ret = device.setTpFirmware(tpFirmware);

            Dispatcher.Invoke(new Action(() =>
                {
                    upgradePopup.IsOpen = false;
                })
            );

            if (ret)
            {
                MessageBox.Show("Upgrade successful", "Warning", MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show("Upgrade failure", "Warning", MessageBoxButton.OK);
            }
        }


        /******/
        /* UI */
        /******/
        public MainWindow()
        {
            Color redColor = Color.FromArgb(255, 116, 236, 255);
            Color blueColor = Color.FromArgb(255, 26, 175, 255);
            // The order of the two tests matters. With flashing mode, FULL_PRIVILEGES becomes
            // true, so AUTO_UPGRADE stays false. With neither flag set, FULL_PRIVILEGES stays
            // false and AUTO_UPGRADE becomes true.
            if (FLASHING_MODE == true)
            {
                FULL_PRIVILEGES = true;
            }
            if (FULL_PRIVILEGES == false)
            {
                AUTO_UPGRADE = true;
            }
           
            fullPrivileges = FULL_PRIVILEGES;
            autoUpgrade = AUTO_UPGRADE;
            flashingMode = FLASHING_MODE;
            

            // The named controls (library, deviceList, canvas, the banners, the popups) exist only
            // after InitializeComponent, so every use of them below comes after this call.
            InitializeComponent();

            // The assembly build number is padded to four digits, so build 12 prints as "0012".
            System.Console.WriteLine("Welcome to Rensavia Editor build" + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString("D4"));

            // Device monitoring is started from onLoaded, not here, so plug events are handled
            // only once the window has loaded.
            Loaded += onLoaded;

            // The flashing view shares the same library control as the main window.
            flashingViewController.library = library;

            if (fullPrivileges == true)
            {
                fullPrivilegeBanner.Visibility = Visibility.Visible;
            }

            // Flashing mode hides the full-privilege banner that was just shown and shows the
            // flashing banner and view instead.
            if (flashingMode == true)
            {
                fullPrivilegeBanner.Visibility = Visibility.Collapsed;
                flashingModeBanner.Visibility = Visibility.Visible;
                flashingViewController.Visibility = Visibility.Visible;
            }

            enableX = true;
            enableY = true;
            enableZ = true;
            upgradingRensaviaFirmware = 0;

            // From here on, the library and device list report selection and axis changes back to
            // this window.
            library.libraryDelegate = this;
            deviceList.deviceListDelegate = this;


            //load library file
            string libFilepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Rensavia\\Editor\\";
            // Without full privileges, the per-user library.xml is used, and on first run it is
            // seeded from the embedded factory library. With full privileges, the embedded library
            // is always loaded, and the user file is neither read nor written here.
            string filename = libFilepath + "library.xml";

            string libDescription = null;
            if (fullPrivileges == false)
            {
                if (!File.Exists(filename))
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string Resourcename = "editor.factoryLibrary.xml";
                    
                    using (Stream stream = assembly.GetManifestResourceStream(Resourcename))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string r = reader.ReadToEnd();

                        if (!Directory.Exists(libFilepath))
                        {
                            Directory.CreateDirectory(libFilepath);
                        }
                        // The seeded copy is written before it is parsed, so later starts read
                        // this file instead of the resource.
                        File.WriteAllText(filename, r, Encoding.UTF8);

                        libDescription = r;
                    }
                }
                else
                {
                    libDescription = File.ReadAllText(filename, Encoding.UTF8);
                }
            }
            else
            {

                Assembly assemblyTemp = Assembly.GetExecutingAssembly();
                string ResourcenameTemp = "";
                // Flashing mode loads its own embedded library, and other full-privilege runs load
                // the normal factory library.
                if (flashingMode == true)
                {
                    ResourcenameTemp = "editor.flashingFactoryLibrary.xml";
                }
                else
                {
                    ResourcenameTemp = "editor.factoryLibrary.xml";
                }
                    
                
                using (Stream stream = assemblyTemp.GetManifestResourceStream(ResourcenameTemp))
                using (StreamReader reader = new StreamReader(stream))
                {
                    libDescription = reader.ReadToEnd();
                }
            }

            //load file
            if (libDescription != null)
            {
                // If the XML cannot be turned into an entry, nothing is loaded and no warning is
                // shown.
                XmlEntry desc = XmlEntry.getXmlEntryFromDescription(libDescription);

                if (desc != null)
                {
                    // When loading fails, library.xml is copied to a file named with the current
                    // year, month and day. An existing backup from the same day is overwritten.
                    if (!library.loadXmlDescription(desc))
                    {
                        string backupFilename = "library_backup_" + DateTime.Now.ToString("yyyy_MM_dd");
                        string backupFilepath = libFilepath + backupFilename;

                        File.Copy(filename, backupFilepath, true);
                        MessageBox.Show("Your previous library is not compatible with this editor. A copy has been made in the directory " + libFilepath, "Warning", MessageBoxButton.OK);
                    }
                }
            }

            // Outside flashing mode, the first library module is selected at startup. This goes
            // through librarySelectionDidChange and fills the canvas and settings panels.
            if (flashingMode != true)
            {
                library.selectFirstModule();
            }

            // A null firmware string means no main-firmware file has been chosen yet. onUpgrade or
            // onDevicePlugged must set it before the rensavia worker runs.
            rensaviaFirmware = null;

            rensaviaUpgradeWorker = new BackgroundWorker();
            // There is one worker per firmware kind. RunWorkerAsync throws while a worker is busy,
            // so every call site waits for IsBusy to clear, and devices are flashed one after
            // another (waitUntilIdle).
            rensaviaUpgradeWorker.WorkerSupportsCancellation = true;
            // Cancellation and progress are enabled, but neither DoWork handler checks for
            // cancellation or reports progress.
            rensaviaUpgradeWorker.WorkerReportsProgress = true;
            rensaviaUpgradeWorker.DoWork += new DoWorkEventHandler(rensaviaFirmwareUpgradeWorker_DoWork);

            tpFirmware = null;

            tpUpgradeWorker = new BackgroundWorker();
            tpUpgradeWorker.WorkerSupportsCancellation = true;
            tpUpgradeWorker.WorkerReportsProgress = true;
            tpUpgradeWorker.DoWork += new DoWorkEventHandler(tpFirmwareUpgradeWorker_DoWork);


            // Both handlers are attached before onLoaded calls start, so no plug event is missed
            // by the window.
            rensaviaMonitor = new RensaviaMonitor();
            rensaviaMonitor.onRensaviaDevicePluggedHandler += onDevicePlugged;
            rensaviaMonitor.onRensaviaDeviceUnpluggedHandler += onDeviceUnplugged;

            if (!fullPrivileges)
            {
                autoSaveTimer = new System.Timers.Timer();
                // 5 × 60 × 1000 = 300000 ms, and AutoReset makes it fire every five minutes until
                // OnClosing stops it.
                autoSaveTimer.Interval = (5 * 60) * 1000; //5 minutes
                autoSaveTimer.AutoReset = true;
                autoSaveTimer.Elapsed += onAutoSave;

                autoSaveTimer.Start();
            }
        }

        /// <summary>
        /// Moving the window does not move an open popup. Changing HorizontalOffset by +1 and then
        /// −1 leaves the value unchanged but makes the popup recompute its position next to the
        /// window.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            library.popup.HorizontalOffset += 1;
            library.popup.HorizontalOffset -= 1;
        }

        //callback
        public void onAbout()
        {
            // Holding Alt while About is triggered runs the manual upgrade instead of showing the
            // dialog.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                onUpgrade();
            }
            else
            {
                About about = new About();
                about.Show();
                // Prints the main and sensor build numbers of each connected device to the
                // console, each padded to four digits.
                foreach (RensaviaDevice device in deviceList.list)
                {
                    UInt16 rensaviaBuild = 0;
                    device.getRensaviaBuildNumber(out rensaviaBuild);
                    UInt16 tpBuild = 0;
                    device.getTPBuildNumber(out tpBuild);

                    Console.WriteLine("Rensavia build" + rensaviaBuild.ToString("D4"));
                    Console.WriteLine("Sensor build" + tpBuild.ToString("D4"));
                    Console.WriteLine("##############");
                }
            }
        }

        /// <summary>
        /// Does nothing without devices. With full privileges outside flashing mode, the user picks
        /// a .hex file. With Ctrl held it becomes the sensor firmware for each device in turn.
        /// Otherwise it becomes the main firmware and every device is rebooted into its bootloader.
        /// In any other mode only the Ctrl path exists, and it flashes the embedded sensor firmware
        /// after a confirmation.
        /// </summary>
        private void onUpgrade()
        {
            if (deviceList.list.Count == 0)
            {
                return;
            }
            if (fullPrivileges == true && flashingMode == false)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.DefaultExt = ".hex";
                    openFileDialog.Filter = "Sensor Firmware file (.hex)|*.hex";

                    bool? result = openFileDialog.ShowDialog();

                    if (result == true)
                    {
                        // The whole file is read and decoded as UTF-8 text, and the workers pass
                        // this string to the device.
                        System.IO.FileStream fileStream = System.IO.File.OpenRead(openFileDialog.FileName);

                        byte[] buffer = new byte[fileStream.Length];
                        fileStream.Read(buffer, 0, (int)fileStream.Length);
                        tpFirmware = Encoding.UTF8.GetString(buffer, 0, (int)fileStream.Length);
                        fileStream.Close();


                        foreach (RensaviaDevice device in deviceList.list)
                        {
                            UInt32 tempHardwareId;
                            // A failed hardware-id read still allows the flash. Among readable
                            // ids, only 1 and 2 are accepted here, while the embedded-firmware
                            // path below also accepts 3 and 4.
                            if (!device.getTPHardwareId(out tempHardwareId) || tempHardwareId == 1 || tempHardwareId == 2 )
                            {
                                // Each device waits for the previous device's flash to finish,
                                // because RunWorkerAsync cannot start a busy worker.
                                waitUntilIdle(tpUpgradeWorker);
                                tpUpgradeWorker.RunWorkerAsync(device);
                            }
                            else
                            {
                                MessageBox.Show("Unable to update the sensor of your Wellador with this editor", "Warning", MessageBoxButton.OK);
                            }
                        }
                    }
                    else
                    {
                        tpFirmware = null;
                        return;
                    }
                }
                else
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.DefaultExt = ".hex";
                    openFileDialog.Filter = "Wellador Firmware file (.hex)|*.hex";

                    bool? result = openFileDialog.ShowDialog();

                    if (result == true)
                    {
                        System.IO.FileStream fileStream = System.IO.File.OpenRead(openFileDialog.FileName);

                        byte[] buffer = new byte[fileStream.Length];
                        fileStream.Read(buffer, 0, (int)fileStream.Length);
                        rensaviaFirmware = Encoding.UTF8.GetString(buffer, 0, (int)fileStream.Length);
                        fileStream.Close();

                        // Setting the counter to the device count makes onDevicePlugged flash each
                        // returning bootloader with this file without asking. Each device that
                        // comes back as a normal device then uses up one count, so with two
                        // devices the counter goes from 2 to 1 to 0.
                        upgradingRensaviaFirmware = deviceList.list.Count;

                        foreach (RensaviaDevice device in deviceList.list)
                        {
                            // Each device drops off and reappears as "Rensavia Bootloader";
                            // onDevicePlugged then flashes it.
                            device.rebootBootloader();
                        }
                    }
                    else
                    {
                        rensaviaFirmware = null;
                        return;
                    }
                }
            }
            else
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    // IndexOf("build") + 5 skips the five letters, and the next four characters
                    // are parsed, which gives 9034 here.
                    int version = Int32.Parse(TP_FIRMWARE.Substring(TP_FIRMWARE.IndexOf("build") + 5, 4));
                    if (MessageBox.Show("Your are going to upgrade the Wellador sensor with build" + version.ToString("D4") + ". Are you sure?", "Warning", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    {
                        return;
                    }


                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // Embedded sensor firmware, loaded only after the user confirms.
                    string Resourcename = "editor.Firmwares." + TP_FIRMWARE + ".hex";

                    using (Stream stream = assembly.GetManifestResourceStream(Resourcename))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        tpFirmware = reader.ReadToEnd();
                    }

                    foreach (RensaviaDevice device in deviceList.list)
                    {
                        UInt32 tempHardwareId;
                        // Same id rule as the full-privilege path, widened to ids 1 to 4. Devices
                        // with any other readable id are skipped with a warning, and the loop goes
                        // on to the next device.
                        if (!device.getTPHardwareId(out tempHardwareId) || tempHardwareId == 1 || tempHardwareId == 2 || tempHardwareId == 3 || tempHardwareId == 4)
                        {
                            waitUntilIdle(tpUpgradeWorker);
                            tpUpgradeWorker.RunWorkerAsync(device);
                        }
                        else
                        {
                            MessageBox.Show("Unable to update the sensor of your Wellador with this editor", "Warning", MessageBoxButton.OK);
                        }
                    }
                }
            }
        }

        /*******************/
        /* Rensavia Management */
        /*******************/

        private void onDevicePlugged(RensaviaDevice _device)
        {
            // The device is listed before any check, and every failure path below removes it
            // again.
            deviceList.addDevice(_device);

            //workaround for windows 7 (need to push 40 NO_CMD to load device)
            if (Environment.OSVersion.Version.Major == 5 || Environment.OSVersion.Version.Major == 6)
            {
                // Applies only to OS versions 5.1 and 6.1. Forty "NO_CMD" packets are sent, each
                // with a 100 ms timeout. Then a request is retried up to 30 times with a
                // one-second timeout, and if none succeeds the device is removed and nothing else
                // is done.
                if (Environment.OSVersion.Version.Minor == 1)
                {
                    for (int i = 0; i < 40; ++i)
                    {
                        byte[] sendPacket = Encoding.UTF8.GetBytes("NO_CMD");
                        byte[] recvPacket = new byte[1];
                        _device.device.sendDataTo(sendPacket, recvPacket, recvPacket.Length, 100);
                    }

                    int maxRetry = 30;
                    bool ret;
                    int workaroundVersion = 0;
                    do
                    {
                        byte[] recvPacket = new byte[4];
                        int bytesRecv = 0;

                        // workaroundVersion is never changed, so every attempt sends "GET00".
                        byte[] sendPacket = Encoding.UTF8.GetBytes("GET" + workaroundVersion.ToString("D2"));

                        ret = _device.device.receiveDataFrom(sendPacket, recvPacket, out bytesRecv, 1000);
                        maxRetry--;
                    } while (!ret && maxRetry > 0);

                    if (!ret)
                    {
                        MessageBox.Show("An unexpected issue has occured. Please try to unplug and replug your Wellador", "Warning", MessageBoxButton.OK);
                        deviceList.removeDevice(_device);
                        return;
                    }
                }
            }
            //end of the workaround

            if (_device.name.Equals("Rensavia Bootloader"))
            {
                // At zero, no upgrade is pending, so the firmware is chosen here. Full privileges
                // without auto-upgrade ask for a file, and every other case loads the embedded
                // main firmware after a notice. The counter is then set to 1 for this device's
                // return.
                if (upgradingRensaviaFirmware == 0)
                {
                    if (fullPrivileges == true && autoUpgrade == false)
                    {
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.DefaultExt = ".hex";
                        openFileDialog.Filter = "Firmware file (.hex)|*.hex";

                        bool? result = openFileDialog.ShowDialog();

                        if (result == true)
                        {
                            System.IO.FileStream fileStream = System.IO.File.OpenRead(openFileDialog.FileName);

                            byte[] buffer = new byte[fileStream.Length];
                            fileStream.Read(buffer, 0, (int)fileStream.Length);
                            rensaviaFirmware = Encoding.UTF8.GetString(buffer, 0, (int)fileStream.Length);
                            fileStream.Close();

                            upgradingRensaviaFirmware = 1;
                        }
                        else
                        {
                            rensaviaFirmware = null;
                            // On cancel, the bootloader stays in the device list without being
                            // flashed.
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Your Wellador needs to be updated.", "Warning", MessageBoxButton.OK);

                        Assembly assembly = Assembly.GetExecutingAssembly();
                        string Resourcename = "editor.Firmwares." + RENSAVIA_FIRMWARE + ".hex";

                        using (Stream stream = assembly.GetManifestResourceStream(Resourcename))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            rensaviaFirmware = reader.ReadToEnd();
                            upgradingRensaviaFirmware = 1;
                        }
                    }
                }

                UInt32 hardwareId;
                UInt32 capabilities;
                // A failed read still starts the flash. Readable ids 1 to 4 are flashed, and any
                // other id removes the bootloader from the list.
                bool ret = _device.getHardwareId(out hardwareId, out capabilities);
                if (!ret || hardwareId == 1 || hardwareId == 2 || hardwareId == 3 || hardwareId == 4)
                {
                    // The flash runs on the worker. When it succeeds, the device comes back as a
                    // normal device and passes through this method again.
                    waitUntilIdle(rensaviaUpgradeWorker);
                    rensaviaUpgradeWorker.RunWorkerAsync(_device);
                }
                else
                {
                    MessageBox.Show("Unable to update your Wellador with this editor", "Warning", MessageBoxButton.OK);
                    deviceList.removeDevice(_device);
                }
            }
            else
            {
                // A normal device that appears while the counter is positive counts as one
                // returning from a flash. Its pending count is used up before the usual checks
                // below.
                if (upgradingRensaviaFirmware > 0)
                {
                    UInt16 tmpBuild = 0;
                    _device.getRensaviaBuildNumber(out tmpBuild);
                    upgradingRensaviaFirmware--;
                }

                UInt16 rensaviaBuild = 0;
                // This build read is the first check for a normal device, and a failure removes
                // it.
                bool ret = _device.getRensaviaBuildNumber(out rensaviaBuild);
                if (ret == false)
                {
                    MessageBox.Show("An unexpected issue has occured. Please try to unplug and replug your Wellador", "Warning", MessageBoxButton.OK);
                    deviceList.removeDevice(_device);
                    return;
                }

                // The embedded build is 81. A reported build of 0 never triggers the upgrade
                // prompt.
                int embeddedBuild = Int32.Parse(RENSAVIA_FIRMWARE.Substring(RENSAVIA_FIRMWARE.IndexOf("build") + 5, 4));

                // Only in auto-upgrade mode. Declining removes the device. Accepting sets the
                // counter to 1 and reboots the device into its bootloader, where the bootloader
                // branch above flashes the embedded firmware without asking again.
                if (autoUpgrade == true && rensaviaBuild != 0 && rensaviaBuild != embeddedBuild)
                {
                    if (MessageBox.Show("Your Wellador must be updated to be used with this editor. Do you want to update it now?", "Warning", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        Assembly assembly = Assembly.GetExecutingAssembly();
                        string Resourcename = "editor.Firmwares." + RENSAVIA_FIRMWARE + ".hex";

                        using (Stream stream = assembly.GetManifestResourceStream(Resourcename))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            rensaviaFirmware = reader.ReadToEnd();
                            upgradingRensaviaFirmware = 1;

                            _device.rebootBootloader();
                        }
                    }
                    else
                    {
                        deviceList.removeDevice(_device);
                    }
                }
                else
                {
                    // The serial must match one whole row. The inner loop compares all 12 bytes,
                    // and the outer loop stops at the first full match. With 60 bytes in the
                    // table, i runs from 0 to 4.
                    if (flashingMode == true && LOCK_WITH_SERIAL_NUMBER != null)
                    {
                        byte[] serialNumber = new byte[12];
                        ret = _device.getRensaviaSerial(serialNumber);
                        // A failed serial read removes the device silently, with no message.
                        if (ret == false || serialNumber.Length != 12)
                        {
                            deviceList.removeDevice(_device);
                            return;
                        }

                        bool validCard = false;
                        for(int i = 0; i < LOCK_WITH_SERIAL_NUMBER.Length/12; i++)
                        {
                            validCard = true;
                            for(int j = 0; j < 12; j++)
                            {
                                if (serialNumber[j] != LOCK_WITH_SERIAL_NUMBER[i, j])
                                {
                                    validCard = false;
                                }
                            }

                            if(validCard == true)
                            {
                                break;
                            }
                        }

                        if (validCard == false)
                        {
                            MessageBox.Show("You are not authorized to use this device with the Flashing Module Tool", "Error", MessageBoxButton.OK);
                            deviceList.removeDevice(_device);
                            return;
                        }
                    }

                    // Only in flashing mode is the flashing view registered to receive this
                    // device's module events.
                    if (flashingMode == true)
                    {
                        _device.addDelegate(flashingViewController);
                    }
                    // The module list and the current axis enables are sent before the sensor
                    // version is read.
                    _device.updateModuleList();
                    _device.setEnableX(enableX);
                    _device.setEnableY(enableY);
                    _device.setEnableZ(enableZ);

                    // getTPVersion is read up to three times for as long as it returns 0xFFFFFFFF.
                    // The loop condition tests only the value.
                    UInt32 result = 0;
                    int maxRetry = 3;
                    do
                    {
                        ret = _device.getTPVersion(out result);
                        maxRetry--;
                    } while (result == 0xFFFFFFFF && maxRetry > 0);

                    // Only a value still 0xFFFFFFFF after the three reads is an error; a valid third
                    // read goes on like an earlier one. The embedded sensor firmware is then
                    // reloaded.
                    if (result == 0xFFFFFFFF)
                    {
                        if (result == 0xFFFFFFFF)
                        {
                            MessageBox.Show("The sensor of your Wellador has an unexpected issue. We will try to reload its firmware. Once it's done, unplug and replug the device", "Warning", MessageBoxButton.OK);

                            Assembly assembly = Assembly.GetExecutingAssembly();
                            string Resourcename = "editor.Firmwares." + TP_FIRMWARE + ".hex";

                            using (Stream stream = assembly.GetManifestResourceStream(Resourcename))
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                tpFirmware = reader.ReadToEnd();

                                UInt32 hardwareId;
                                ret = _device.getTPHardwareId(out hardwareId);
                                // Only a failed read or ids 1 and 2 qualify for this recovery
                                // flash, and any other id removes the device.
                                if (!ret || hardwareId == 1 || hardwareId == 2)
                                {
                                    waitUntilIdle(tpUpgradeWorker);
                                    tpUpgradeWorker.RunWorkerAsync(_device);
                                }
                                else
                                {
                                    MessageBox.Show("Unable to update the sensor of your Wellador with this editor", "Warning", MessageBoxButton.OK);
                                    deviceList.removeDevice(_device);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("An unexpected issue has occured. Please try to unplug and replug your wellador", "Warning", MessageBoxButton.OK);
                            deviceList.removeDevice(_device);
                        }
                    }
                    else
                    {
                        // A version of 1 asks for a sensor update. Full privileges without
                        // auto-upgrade pick a file, and cancelling that dialog removes the device.
                        // Otherwise the embedded sensor firmware is used.
                        if (result == 1)
                        {
                            MessageBox.Show("The sensor of your Wellador needs to be updated.", "Warning", MessageBoxButton.OK);

                            UInt32 hardwareId;
                            ret = _device.getTPHardwareId(out hardwareId);
                            // A failed id read still leads to a flash, so the branch below is
                            // reached only for a readable id other than 1 and 2.
                            if (!ret || hardwareId == 1 || hardwareId == 2)
                            {
                                if (fullPrivileges == true && autoUpgrade == false)
                                {
                                    OpenFileDialog openFileDialog = new OpenFileDialog();
                                    openFileDialog.DefaultExt = ".hex";
                                    openFileDialog.Filter = "Firmware file (.hex)|*.hex";

                                    bool? dialogResult = openFileDialog.ShowDialog();

                                    if (dialogResult == true)
                                    {
                                        System.IO.FileStream fileStream = System.IO.File.OpenRead(openFileDialog.FileName);

                                        byte[] buffer = new byte[fileStream.Length];
                                        fileStream.Read(buffer, 0, (int)fileStream.Length);
                                        tpFirmware = Encoding.UTF8.GetString(buffer, 0, (int)fileStream.Length);
                                        fileStream.Close();
                                    }
                                    else
                                    {
                                        tpFirmware = null;
                                        deviceList.removeDevice(_device);
                                        return;
                                    }
                                }
                                else
                                {

                                    Assembly assembly = Assembly.GetExecutingAssembly();
                                    string Resourcename = "editor.Firmwares." + TP_FIRMWARE + ".hex";

                                    using (Stream stream = assembly.GetManifestResourceStream(Resourcename))
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        tpFirmware = reader.ReadToEnd();
                                    }
                                }
                                waitUntilIdle(tpUpgradeWorker);
                                tpUpgradeWorker.RunWorkerAsync(_device);
                            }
                            else
                            {
                                // An id of 0xFFFFFFFF gets the replug message, and any other
                                // rejected id gets the unsupported message. Both remove the
                                // device.
                                if (hardwareId == 0xFFFFFFFF)
                                {
                                    MessageBox.Show("An unexpected issue has occured. Please try to unplug and replug your Wellador", "Warning", MessageBoxButton.OK);
                                }
                                else
                                {
                                    MessageBox.Show("Unable to update the sensor of your Wellador with this editor", "Warning", MessageBoxButton.OK);
                                }
                                deviceList.removeDevice(_device);
                            }
                        }
                        else
                        {
                            // For any other version, in auto-upgrade mode the sensor build is
                            // compared with the embedded 9034. Build 0 is skipped, and a declined
                            // prompt removes the device. Without auto-upgrade, no further check is
                            // made.
                            UInt16 tpBuild = 0;
                            ret = _device.getTPBuildNumber(out tpBuild);
                            if (ret == false)
                            {
                                MessageBox.Show("An unexpected issue has occured. Please try to unplug and replug your Wellador", "Warning", MessageBoxButton.OK);
                                deviceList.removeDevice(_device);
                                return;
                            }

                            int version = Int32.Parse(TP_FIRMWARE.Substring(TP_FIRMWARE.IndexOf("build") + 5, 4));

                            if (autoUpgrade == true && tpBuild != 0 && tpBuild != version)
                            {
                                if (MessageBox.Show("The sensor of your Wellador must be updated to be used with this editor. Do you want to update it now?", "Warning", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                {
                                    Assembly assembly = Assembly.GetExecutingAssembly();
                                    string Resourcename = "editor.Firmwares." + TP_FIRMWARE + ".hex";

                                    using (Stream stream = assembly.GetManifestResourceStream(Resourcename))
                                    using (StreamReader reader = new StreamReader(stream))
                                    {
                                        tpFirmware = reader.ReadToEnd();

                                        waitUntilIdle(tpUpgradeWorker);
                                        tpUpgradeWorker.RunWorkerAsync(_device);
                                    }
                                }
                                else
                                {
                                    deviceList.removeDevice(_device);
                                }
                            }
                        }
                    }
                }
            }  
        }

        /// <summary>
        /// Only removes the device from the list. The pending-upgrade counter and the worker states
        /// are left unchanged.
        /// </summary>
        private void onDeviceUnplugged(RensaviaDevice _device)
        {
            deviceList.removeDevice(_device);
        }

        /********************/
        /* Device / Modules */
        /********************/

        public void deviceListEnableAxis(int axis)
        {
            // Bit 1 (0x02) controls X, bit 2 (0x04) controls Y and bit 3 (0x08) controls Z, and
            // bit 0 is not read. For example, axis 0x0A enables X and Z and disables Y. The result
            // is pushed to every listed device and kept for devices plugged later.
            const int XBIT = 0x02;
            const int YBIT = 0x04;
            const int ZBIT = 0x08;

            if ((axis & XBIT) != 0)
            {
                enableX = true;
            }
            else
            {
                enableX = false;
            }

            if ((axis & YBIT) != 0)
            {
                enableY = true;
            }
            else
            {
                enableY = false;
            }

            if ((axis & ZBIT) != 0)
            {
                enableZ = true;
            }
            else
            {
                enableZ = false;
            }

            foreach (RensaviaDevice device in deviceList.list)
            {
                device.setEnableX(enableX);
                device.setEnableY(enableY);
                device.setEnableZ(enableZ);
            }
        }

        /// <summary>
        /// Selecting a module on a device clears the library selection and every other device's
        /// selection. It also points the module's callbacks at this window. A null module clears
        /// the module settings, the canvas and, through moduleSelectionDidChange, the element
        /// settings.
        /// </summary>
        public void deviceListSelectionDidChange(Module module, Device device)
        {
            if (module != null)
            {


                deviceList.unselectAllExcept(device);
                library.unselectAll();

                module.moduleDelegate = this;
                moduleSettingsViewController.settings = module.settings;

                module.locked = true;   //force parameter first
            }
            else
            {
                moduleSettingsViewController.settings = null;
            }

            canvas.module = module;

            moduleSelectionDidChange(module);
        }

        /// <summary>
        /// Library selection clears the device selection and passes fullPrivileges to the module,
        /// whereas device selection locks the module instead.
        /// </summary>
        public void librarySelectionDidChange(Module module)
        {
            if (module != null)
            {
                deviceList.unselectAll();

                module.moduleDelegate = this;
                moduleSettingsViewController.settings = module.settings;

                module.setFullPrivileges(fullPrivileges);
            }
            else
            {
                moduleSettingsViewController.settings = null;
            }

            canvas.module = module;

            moduleSelectionDidChange(module);
        }

        /// <summary>
        /// Reassigning the same module to the canvas is how property changes reach the display.
        /// </summary>
        public void modulePropertiesDidChange(Module module)
        {
            canvas.module = module;
        }

        /// <summary>
        /// The element settings follow module.currentElement, and a null module or a null element
        /// clears them.
        /// </summary>
        public void moduleSelectionDidChange(Module module)
        {
            if (module != null && module.currentElement != null)
            {
                elementSettingsViewController.settings = module.currentElement.settings;
            }
            else
            {
                elementSettingsViewController.settings = null;
            }
        }

        /// <summary>
        /// One last save runs before closing, but only in the mode where the timer exists. Stopping
        /// the timer first prevents a timed save from running at the same time.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!fullPrivileges)
            {
                autoSaveTimer.Stop();
                onAutoSave(null, null);
            }

            // Every device is left with all three axes enabled, whatever the user had set.
            foreach (RensaviaDevice device in deviceList.list)
            {
                device.setEnableX(true);
                device.setEnableY(true);
                device.setEnableZ(true);
            }

            // The monitor is stopped only after the devices are told, since stopping closes their
            // MIDI ports.
            rensaviaMonitor.stop();

            base.OnClosing(e);
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer and directly from OnClosing with null
        /// arguments. It rewrites library.xml in full with the current library description and
        /// creates the folder first if needed.
        /// </summary>
        private void onAutoSave(Object sender, System.Timers.ElapsedEventArgs e)
        {
            //compute library description
            string libDescription = library.getDescription().getStringDescription();

            //save
            string libFilepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Rensavia\\Editor\\";
            string filename = libFilepath + "library.xml";

            if (!Directory.Exists(libFilepath))
            {
                Directory.CreateDirectory(libFilepath);
            }

            File.WriteAllText(filename, libDescription, Encoding.UTF8);
        }

        /// <summary>
        /// The device monitor starts here, so plug events arrive only after the window has loaded.
        /// </summary>
        private void onLoaded(Object sender, RoutedEventArgs e)
        {
            rensaviaMonitor.start();
        }
    }
}

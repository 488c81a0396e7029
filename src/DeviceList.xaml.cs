/*
 * Hosts one Device view per connected device in stackPanel and passes axis choices to
 * deviceListDelegate. addDevice and removeDevice do the view work synchronously on the UI
 * dispatcher and then update the public list. Each view is kept in deviceList as a dictionary with
 * "Name" and "Device" entries. The unselect methods walk these entries to clear slot selections
 * across devices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using MidiController;

namespace editor
{
    public partial class DeviceList : UserControl
    {
        /// <summary>
        /// Each entry holds "Name", the device name when it was added, and "Device", its view;
        /// lookups cast the "Device" value.
        /// </summary>
        private List<Dictionary<String, Object>> deviceList;

        /// <summary>
        /// Devices passed to addDevice and not yet removed, kept apart from deviceList.
        /// </summary>
        public List<RensaviaDevice> list;

        public DeviceListDelegate deviceListDelegate;

        /// <summary>
        /// Maps the pressed button to a bit mask: all axes 2|4|8 = 14, X 2, Y 4, Z 8, and any other
        /// sender 0. All three labels are reset to white first, so only the chosen single axis
        /// stays red.
        /// </summary>
        private void onClick(Object sender, RoutedEventArgs e)
        {
            int limit = 0;

            xOnlyLabel.Foreground = Brushes.White;
            yOnlyLabel.Foreground = Brushes.White;
            zOnlyLabel.Foreground = Brushes.White;


            if (sender == allAxisButton)
            {
                limit = 2 | 4 | 8;
            }
            else if (sender == xAxisButton)
            {
                xOnlyLabel.Foreground = Brushes.Red;
                limit = 2;
            }
            else if (sender == yAxisButton)
            {
                yOnlyLabel.Foreground = Brushes.Red;
                limit = 4;
            }
            else if (sender == zAxisButton)
            {
                zOnlyLabel.Foreground = Brushes.Red;
                limit = 8;
            }

            if (deviceListDelegate != null)
            {
                deviceListDelegate.deviceListEnableAxis(limit);
            }

        }


        private delegate void AddRemoveDevice(RensaviaDevice _device);
        /// <summary>
        /// Runs on the UI thread. If the hardware id query fails, a warning is shown and no view is
        /// built. A set FLASHING bit swaps the ImagePro badge for ImagePlay.
        /// </summary>
        private void addDeviceCaller(RensaviaDevice _device)
        {
            UInt32 hardwareId;
            UInt32 limitations;
            if (!_device.getHardwareId(out hardwareId, out limitations))
            {
                MessageBox.Show("Unable to retrieve hardware informations from Joué.", "Warning", MessageBoxButton.OK);
                return;
            }

            Device device = new Device();

            if ((limitations & (UInt32)Device.HARDWARE_LIMITATIONS.HARDWARE_LIMITATION_FLASHING) != 0)//no flashing
            {
                device.ImagePlay.Visibility = Visibility.Visible;
                device.ImagePro.Visibility = Visibility.Hidden;
            }

            device.hardwareLimitations = (Device.HARDWARE_LIMITATIONS)limitations;
            device.deviceDelegate = deviceListDelegate;
            // Assigned after hardwareLimitations and deviceDelegate; this setter registers the
            // view for slot callbacks.
            device.rensaviaDevice = _device;
            device.Height = stackPanel.ActualHeight;
            // Keeps a 200:115 aspect ratio, so a panel 115 pixels high gives a view 200 pixels
            // wide.
            device.Width = device.Height * 200.0 / 115.0;
            stackPanel.Children.Add(device);
            Dictionary<String, Object> dict = new Dictionary<string, object>();
            dict["Name"] = _device.name;
            dict["Device"] = device;
            deviceList.Add(dict);
        }

        /// <summary>
        /// Matches by reference and returns right after removing, because changing deviceList
        /// during the foreach would make the next iteration throw. An unknown device changes
        /// nothing.
        /// </summary>
        private void removeDeviceCaller(RensaviaDevice _device)
        {
            foreach(Dictionary<String, Object> dict in deviceList)
            {
                Device d = (Device)dict["Device"];
                if(d.rensaviaDevice == _device)
                {
                    stackPanel.Children.Remove(d);
                    deviceList.Remove(dict);
                    return;
                }
            }
        }

        /// <summary>
        /// Clears slot selections on every device view except the one given.
        /// </summary>
        public void unselectAllExcept(Device device)
        {
            foreach (Dictionary<String, Object> dict in deviceList)
            {
                Device d = (Device)dict["Device"];
                if (d != device)
                {
                   d.unselectAll();
                }
            }
        }

        public void unselectAll()
        {
            foreach (Dictionary<String, Object> dict in deviceList)
            {
                Device d = (Device)dict["Device"];
                d.unselectAll();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until addDeviceCaller has run on the UI thread. list is
        /// appended afterwards, even when addDeviceCaller returned early.
        /// </summary>
        public void addDevice(RensaviaDevice rensaviaDevice)
        {
            this.Dispatcher.Invoke(new AddRemoveDevice(addDeviceCaller), rensaviaDevice);
            list.Add(rensaviaDevice);
        }

        public void removeDevice(RensaviaDevice rensaviaDevice)
        {
            this.Dispatcher.Invoke(new AddRemoveDevice(removeDeviceCaller), rensaviaDevice);
            list.Remove(rensaviaDevice);
        }

        public DeviceList()
        {
            InitializeComponent();
            list = new List<RensaviaDevice>();

            deviceList = new List<Dictionary<string, Object>>();
            allAxisButton.IsChecked = true;
        }

        /// <summary>
        /// Does nothing when this control is not inside a MainWindow.
        /// </summary>
        private void onAbout(Object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.onAbout();
            }
        }
    }
}

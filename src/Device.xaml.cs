/*
 * Shows one connected device as six slot views and keeps them in step with the hardware. The
 * device object reports modules appearing and disappearing through delegate callbacks. Each
 * callback is queued onto the UI dispatcher, where addModuleCaller builds a Module or an Unknown.
 * addModule then places it in the view chosen by module.slotNbr and its offset, after emptying
 * whatever view held that hardware slot. The views of span 1, 2 and 3 overlap, so with full
 * privileges, placing or removing a wider module hides or restores the single-span views under it.
 * Selection is kept in slotSelected and reported to deviceDelegate as the selected slot's module,
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MidiController;

namespace editor
{
    public partial class Device : UserControl, RensaviaDeviceDelegate
    {
        private Label label;
        private RensaviaDevice _rensaviaDevice;
        /// <summary>
        /// Copied from the device when a non-null rensaviaDevice is assigned.
        /// </summary>
        public String name { get; set; }

        #region rensavia

        /// <summary>
        /// Assigning a non-null device copies its name and registers this view as its delegate, so
        /// moduleDidAppearOnSlot and moduleDidDisappearOnSlot start arriving here. Assigning null
        /// only clears the field: name is kept and no removal call is made on the earlier device.
        /// </summary>
        public RensaviaDevice rensaviaDevice
        {
            get { return _rensaviaDevice; }
            set
            {
                _rensaviaDevice = value;
                if(_rensaviaDevice != null)
                {
                    name = rensaviaDevice.name;
                    rensaviaDevice.addDelegate(this);
                }
            }
        }

        #endregion

        #region mouse events

        /// <summary>
        /// With Alt held, reads a 12-byte serial from the device and shows it as dash-separated hex
        /// pairs through BitConverter.ToString. A failed read shows nothing, and a click without
        /// Alt does nothing.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                byte[] serial = new byte[12];
                if(rensaviaDevice.getRensaviaSerial(serial))
                {
                    MessageBox.Show("Device serial number:\n" + BitConverter.ToString(serial), "Info", MessageBoxButton.OK);
                }
            }
        }

        #endregion


        /// <summary>
        /// Bit flags from the hardware's limitations word. DeviceList casts the raw value straight
        /// into hardwareLimitations, so bits outside these members are kept. DeviceSlot tests
        /// HARDWARE_LIMITATION_FLASHING before writing to a slot.
        /// </summary>
        public enum HARDWARE_LIMITATIONS { HARDWARE_LIMITATION_FLASHING = 1, HARDWARE_LIMITATION_ACCESSORIES = 2, HARDWARE_LIMITATION_RESERVED = 0x80 };
        public HARDWARE_LIMITATIONS hardwareLimitations;
        /// <summary>
        /// Receives selection changes; DeviceList sets it before rensaviaDevice.
        /// </summary>
        public DeviceListDelegate deviceDelegate;
        public DeviceList deviceList;
        
        /// <summary>
        /// Hardware slot number of the selected view, or 0 when nothing is selected. Empty views
        /// also carry slotNbr 0.
        /// </summary>
        private int slotSelected;
        /// <summary>
        /// The six views, built in the constructor and walked by the selection loops.
        /// </summary>
        private List<DeviceSlot> slotList;

        /// <summary>
        /// Clears the highlight on every view and marks nothing selected. DeviceList calls this on
        /// the other devices, and DeviceSlot calls it when a module fails to load.
        /// </summary>
        public void unselectAll()
        {
            foreach (DeviceSlot slot in slotList)
            {
                slot.selected = false;
            }
            slotSelected = 0;
        }

        /// <summary>
        /// A null slot leaves slot selections as they are and only tells the delegate nothing is
        /// selected. A slot deselects its siblings, becomes slotSelected and passes its module on.
        /// The delegate is told in both cases.
        /// </summary>
        public void onSlotSelected(DeviceSlot deviceSlot)
        {
            Module module = null;

            if (deviceSlot != null)
            {
                foreach (DeviceSlot slot in slotList)
                {
                    if (slot != deviceSlot)
                    {
                        slot.selected = false;
                    }
                }

                module = deviceSlot.module;
                slotSelected = deviceSlot.slotNbr;
            }

            if(deviceDelegate != null)
            {
                deviceDelegate.deviceListSelectionDidChange(module, this);
            }
        }
        
        /// <summary>
        /// Signature used to queue addModuleCaller through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void AddModuleCaller(int slotNbr, int type, int version, int color, int options);
        /// <summary>
        /// Runs on the UI thread. Only versions above 1 go to Module.AllocateModule. A version of 0
        /// or 1, or an allocation that returns null, yields an Unknown that keeps type, version and
        /// options, so every reported module reaches addModule.
        /// </summary>
        private void addModuleCaller(int slotNbr, int type, int version, int color, int options)
        {
            Module module = null;

            if (version > 1)
            {
                module = (Module)Module.AllocateModule((Module.MODULES)type, version, options);
            }


            if (module == null)
            {
                module = new Unknown(type, version, options);
            }

            if (module == null)
            {
                return;
            }

            // The colour comes from the hardware report, not from allocation.
            module.color = color;

            addModule(module, slotNbr);
        }

        /// <summary>
        /// Picks the view from the module's slotNbr and the index tagPosition = slot -
        /// module.tagPosition. For slot 3 and module.tagPosition 1 the index is 2, which picks
        /// slot3_1 for a span-1 module. The same index is out of range for span 2 (two views) and
        /// span 3 (one view). An out-of-range index, or any other slotNbr, returns false without
        /// touching a view.
        /// </summary>
        private bool addModule(Module module, int slot)
        {
            DeviceSlot deviceSlot = null;

            int tagPosition = slot - module.tagPosition;

            if (module.slotNbr == 1)
            {
                DeviceSlot[] slots = { slot1_1, slot2_1, slot3_1 };

                if (tagPosition < 3 && tagPosition >= 0)
                {
                    deviceSlot = slots[tagPosition];
                }
            }
            else if (module.slotNbr == 2)
            {
                DeviceSlot[] slots = { slot1_2, slot2_2 };

                if (tagPosition < 2 && tagPosition >= 0)
                {
                    deviceSlot = slots[tagPosition];
                }
            }
            else if (module.slotNbr == 3)
            {
                DeviceSlot[] slots = { slot1_3 };

                if (tagPosition < 1 && tagPosition >= 0)
                {
                    deviceSlot = slots[tagPosition];
                }
            }

            if (deviceSlot == null)
            {
                return false;
            }

            // Must run before deviceSlot.slotNbr is set: removal matches views by slotNbr and would
            // otherwise clear the module just placed. It also empties whichever view held this
            // slot before.
            removeModuleFromSlot(slot);

            // From here the view answers to this hardware slot number; both removal and selection
            // look it up by this value.
            deviceSlot.slotNbr = slot;
            deviceSlot.Visibility = Visibility.Visible;
            // Setting module renders its image and marks it as not yet read from the hardware.
            deviceSlot.module = module;
            
            // With full privileges the single-span views stay visible as drop targets, so a wider
            // module must hide the views it covers. slot1_2 covers 1_1 and 2_1, slot2_2 covers 2_1
            // and 3_1, and slot1_3 covers all three.
            if(((MainWindow)Application.Current.MainWindow).fullPrivileges)
            {
                if (deviceSlot == slot1_2)
                {
                    slot1_1.Visibility = Visibility.Hidden;
                    slot2_1.Visibility = Visibility.Hidden;
                }
                else if (deviceSlot == slot2_2)
                {
                    slot2_1.Visibility = Visibility.Hidden;
                    slot3_1.Visibility = Visibility.Hidden;
                }
                else if (deviceSlot == slot1_3)
                {
                    slot1_1.Visibility = Visibility.Hidden;
                    slot2_1.Visibility = Visibility.Hidden;
                    slot3_1.Visibility = Visibility.Hidden;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Signature used to queue removeModuleFromSlot through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void RemoveModuleCaller(int slotNbr);
        /// <summary>
        /// If the slot being removed is the selected one, the selection is dropped first and the
        /// delegate is told null. Every view whose slotNbr equals slot is then handled. Single-span
        /// views are hidden only without full privileges, since with them they stay as empty
        /// targets. Wider views are always hidden, and with full privileges the single views they
        /// covered are shown again. The last matching view loses its module, slot number and
        /// highlight; if no view matches, nothing else changes.
        /// </summary>
        private void removeModuleFromSlot(int slot)
        {
            DeviceSlot deviceSlot = null;

            if (slot == slotSelected)
            {
                unselectAll();
                if(deviceDelegate != null)
                {
                    deviceDelegate.deviceListSelectionDidChange(null, this);
                }
                slotSelected = 0;
            }

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

            if (slot1_1.slotNbr == slot)
            {
                if(!mainWindow.fullPrivileges)
                {
                    slot1_1.Visibility = Visibility.Hidden;
                }
                deviceSlot = slot1_1;
            }
            if (slot2_1.slotNbr == slot)
            {
                if (!mainWindow.fullPrivileges)
                {
                    slot2_1.Visibility = Visibility.Hidden;
                }
                deviceSlot = slot2_1;
            }
            if (slot3_1.slotNbr == slot)
            {
                if (!mainWindow.fullPrivileges)
                {
                    slot3_1.Visibility = Visibility.Hidden;
                }
                deviceSlot = slot3_1;
            }

            if (slot1_2.slotNbr == slot)
            {
                slot1_2.Visibility = Visibility.Hidden;
                if(mainWindow.fullPrivileges)
                {
                    slot1_1.Visibility = Visibility.Visible;
                    slot2_1.Visibility = Visibility.Visible;
                }
                deviceSlot = slot1_2;
            }
            if (slot2_2.slotNbr == slot)
            {
                slot2_2.Visibility = Visibility.Hidden;
                if(mainWindow.fullPrivileges)
                {
                    slot2_1.Visibility = Visibility.Visible;
                    slot3_1.Visibility = Visibility.Visible;
                }
                deviceSlot = slot2_2;
            }

            if (slot1_3.slotNbr == slot)
            {
                slot1_3.Visibility = Visibility.Hidden;
                if(mainWindow.fullPrivileges)
                {
                    slot1_1.Visibility = Visibility.Visible;
                    slot2_1.Visibility = Visibility.Visible;
                    slot3_1.Visibility = Visibility.Visible;
                }
                deviceSlot = slot1_3;
            }

            if (deviceSlot == null)
            {
                return;
            }

            deviceSlot.module = null;
            // 0 marks the view as empty, the same value the constructor starts with.
            deviceSlot.slotNbr = 0;
            deviceSlot.selected = false;
        }

        /// <summary>
        /// Delegate callback. BeginInvoke queues the work on the UI thread and returns at once.
        /// Adds and removes posted at the same priority run in the order they were posted.
        /// </summary>
        public void moduleDidAppearOnSlot(int slotNbr, int type, int version, int color, int options, RensaviaDevice device)
        {
            Dispatcher.BeginInvoke(new AddModuleCaller(addModuleCaller), slotNbr, type, version, color, options);
        }

        /// <summary>
        /// Queued the same way as moduleDidAppearOnSlot, so a removal posted after an add runs
        /// after it.
        /// </summary>
        public void moduleDidDisappearOnSlot(int slotNbr, RensaviaDevice device)
        {
            Dispatcher.BeginInvoke(new RemoveModuleCaller(removeModuleFromSlot), slotNbr);
        }

        /// <summary>
        /// Every view starts empty (slotNbr 0) and hidden, with a back-reference to this control.
        /// slotPosition holds each view's span: 1 for the _1 views, 2 for the _2 views and 3 for
        /// slot1_3.
        /// </summary>
        public Device()
        {
            InitializeComponent();

            this.slot1_1.slotNbr = 0;
            this.slot1_1.slotPosition = 1;
            this.slot1_2.slotNbr = 0;
            this.slot1_2.slotPosition = 2;
            this.slot1_3.slotNbr = 0;
            this.slot1_3.slotPosition = 3;
            this.slot2_1.slotNbr = 0;
            this.slot2_1.slotPosition = 1;
            this.slot2_2.slotNbr = 0;
            this.slot2_2.slotPosition = 2;
            this.slot3_1.slotNbr = 0;
            this.slot3_1.slotPosition = 1;

            slotList = new List<DeviceSlot> { slot1_1, slot1_2, slot1_3, slot2_1, slot2_2, slot3_1 };

            foreach (DeviceSlot slot in slotList)
            {
                slot.Visibility = Visibility.Hidden;
                slot.device = this;
            }
            LoadingIndicator1_1.Visibility = Visibility.Hidden;
            LoadingIndicator1_2.Visibility = Visibility.Hidden;
            LoadingIndicator1_3.Visibility = Visibility.Hidden;
            LoadingIndicator2_1.Visibility = Visibility.Hidden;
            LoadingIndicator2_2.Visibility = Visibility.Hidden;
            LoadingIndicator3_1.Visibility = Visibility.Hidden;

            // With full privileges the three single-span views show from the start so empty slots
            // can take drops. Without them, DeviceSlot.OnDragEnter refuses empty slots.
            if (((MainWindow)Application.Current.MainWindow).fullPrivileges)
            {
                slot1_1.Visibility = Visibility.Visible;
                slot2_1.Visibility = Visibility.Visible;
                slot3_1.Visibility = Visibility.Visible;
            }

            label = new Label();
            label.Content = "init";
            // Makes this control the binding source for its own properties, such as name.
            this.DataContext = this;
            this.Loaded += (object sender, RoutedEventArgs e) => { };
        }
    }//class
}//namespace

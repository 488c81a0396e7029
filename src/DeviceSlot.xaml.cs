/*
 * Shows one device slot: an image of its module, under an ActiveViewContainer that draws the
 * border and reports selection. The first selection after a module is set reads the module's data
 * from the hardware on a BackgroundWorker. That data is loaded into the module on the UI thread,
 * and the slot is then reported to its Device; Alt-selecting shows the module serial instead. A
 * dropped module description is checked in OnDragEnter against privileges, type and version. It is
 * then written to the hardware slot on a BackgroundWorker while a loading indicator on the Device
 * is shown. The owning Device sets slotNbr, slotPosition and device.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using MidiController;
using System.Runtime.InteropServices;

namespace editor
{
    public class DeviceSlot : UserControl
    {
        private Grid grid;

        /// <summary>
        /// Draws the border and raises onSelectionChanged; selected and enabled forward to it.
        /// </summary>
        private ActiveViewContainer activeViewContainer;
        private Image imageView;
        /// <summary>
        /// Module accepted by the current drag, or null. OnDragEnter sets it, and OnDragOver and
        /// OnDrop read it.
        /// </summary>
        private Module draggingModule;

        /// <summary>
        /// Backing dependency property for module.
        /// </summary>
        public static readonly DependencyProperty _module = DependencyProperty.Register("module", typeof(Module), typeof(DeviceSlot));
        /// <summary>
        /// Win32 key state, used to detect Alt when selection changes. Any nonzero result counts,
        /// which includes the low bit set when the key was pressed since an earlier call.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// Every set clears isModuleLoaded, so the next selection reads the module again from the
        /// hardware. The image is rendered module.slotNbr parent-heights wide: in a grid 100 high,
        /// a span-2 module renders at 200 by 100. The parent must be a Grid.
        /// </summary>
        public Module module
        {
            get
            {
                return (Module)GetValue(_module);
            }
            set
            {
                SetValue(_module, value);
                isModuleLoaded = false;
                if (value != null)
                {
                    Module module = value;

                    imageView.Source = module.getImageSource(new Rect(0, 0, (((Grid)Parent).ActualHeight) * module.slotNbr, ((Grid)Parent).ActualHeight));
                }
                else
                {
                    imageView.Source = null;
                }
            }
        }

        
        #region selection

        /// <summary>
        /// Forwards to activeViewContainer, which the constructor creates before assigning this.
        /// </summary>
        public bool enabled
        {
            get { return activeViewContainer.enabled;}
            set { activeViewContainer.enabled = value;}
        }

        /// <summary>
        /// Called by the container when its selection flips. With Alt held, shows the module
        /// serial. Otherwise the Device is first told that nothing is selected. If the selection
        /// turned on, the slot either starts a hardware read (the first time since module was set)
        /// or is reported at once.
        /// </summary>
        private void onSelectionChanged(ActiveViewContainer activeViewContainer, bool state)
        {
            if(DeviceSlot.GetAsyncKeyState(KeyInterop.VirtualKeyFromKey(Key.LeftAlt)) != 0 || DeviceSlot.GetAsyncKeyState(KeyInterop.VirtualKeyFromKey(Key.RightAlt)) != 0)
            {
                byte[] serial = new byte[7];
                // A failed read shows nothing.
                if(device.rensaviaDevice.getModuleSerial(serial, slotNbr))
                {
                    MessageBox.Show("Module serial number:\n" + BitConverter.ToString(serial), "Info", MessageBoxButton.OK);
                }

                // Drops the highlight again, so an Alt-click never leaves the slot selected.
                selected = false;
            }
            else
            {
                device.onSlotSelected(null);
                if (state)
                {
                    if (isModuleLoaded == false)
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler(readModuleFromSlot);
                        // The slot number is passed by value, so the worker reads the slot this
                        // view held when it was clicked.
                        bw.RunWorkerAsync(slotNbr);
                    }
                    else
                    {
                        device.onSlotSelected(this);
                    }
                }
            }
        }

        public bool selected
        {
            get { return activeViewContainer.selected; }
            set {activeViewContainer.selected = value; }
        }
        #endregion

        public static readonly DependencyProperty _moduleViewContainer = DependencyProperty.Register("moduleViewContainer", typeof(Grid), typeof(DeviceSlot));
        public Grid moduleViewContainer
        {
            get
            {
                return (Grid)GetValue(_moduleViewContainer);
            }
            set
            {
                SetValue(_moduleViewContainer, value);
            }
        }

        /// <summary>
        /// Hardware slot number this view shows, or 0 when empty; set by Device.addModule.
        /// </summary>
        public int slotNbr;
        /// <summary>
        /// Span of this view: 1, 2 or 3. Together with slotNbr it picks the loading indicator, so
        /// slotNbr 2 and slotPosition 1 pick LoadingIndicator2_1.
        /// </summary>
        public int slotPosition;


        /// <summary>
        /// Worker-thread body started by OnDrop with the module description bytes; null data does
        /// nothing. UI elements and Application.Current.MainWindow are only touched inside
        /// Dispatcher.Invoke, because they belong to the UI thread.
        /// </summary>
        private void writeModule(object sender, DoWorkEventArgs e)
        {
            byte[] data = (byte[])e.Argument;
            if(data == null)
            {
                return;
            }

            // Taken before the full-privileges branch: moduleDidDisappearOnSlot can reset this
            // view's slotNbr to 0, and the write and the final hide step must still use the
            // original slot.
            int slotTarget = slotNbr;

            MainWindow mainWindow = null;

            // Shows the indicator named by slotNbr and then slotPosition. A pair outside the six
            // listed shows none.
            Dispatcher.Invoke(() =>
            {
                mainWindow = (MainWindow)Application.Current.MainWindow;

                if (slotPosition == 1 && slotNbr == 1)
                {
                    device.LoadingIndicator1_1.Visibility = Visibility.Visible;
                }
                else if (slotPosition == 2 && slotNbr == 1)
                {
                    device.LoadingIndicator1_2.Visibility = Visibility.Visible;
                }
                else if (slotPosition == 3 && slotNbr == 1)
                {
                device.LoadingIndicator1_3.Visibility = Visibility.Visible;
                }
                else if (slotPosition == 1 && slotNbr == 2)
                {
                    device.LoadingIndicator2_1.Visibility = Visibility.Visible;
                }
                else if (slotPosition == 2 && slotNbr == 2)
                {
                    device.LoadingIndicator2_2.Visibility = Visibility.Visible;
                }
                else if (slotPosition == 1 && slotNbr == 3)
                {
                    device.LoadingIndicator3_1.Visibility = Visibility.Visible;
                }
            });


            // With full privileges, the current module is queued for removal from this slot and
            // the device is asked for full privileges before the write. Without them, a device
            // with the FLASHING limitation bit gets its indicator hidden, a warning and no write.
            if(mainWindow.fullPrivileges)
            {
                device.moduleDidDisappearOnSlot(slotNbr, device.rensaviaDevice);
                device.rensaviaDevice.requireFullPrivileges();
            }
            else
            {
                if ((device.hardwareLimitations & Device.HARDWARE_LIMITATIONS.HARDWARE_LIMITATION_FLASHING) != 0)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (slotPosition == 1 && slotNbr == 1)
                        {
                            device.LoadingIndicator1_1.Visibility = Visibility.Hidden;
                        }
                        else if (slotPosition == 2 && slotNbr == 1)
                        {
                            device.LoadingIndicator1_2.Visibility = Visibility.Hidden;
                        }
                        else if (slotPosition == 3 && slotNbr == 1)
                        {
                            device.LoadingIndicator1_3.Visibility = Visibility.Hidden;
                        }
                        else if (slotPosition == 1 && slotNbr == 2)
                        {
                            device.LoadingIndicator2_1.Visibility = Visibility.Hidden;
                        }
                        else if (slotPosition == 2 && slotNbr == 2)
                        {
                            device.LoadingIndicator2_2.Visibility = Visibility.Hidden;
                        }
                        else if (slotPosition == 1 && slotNbr == 3)
                        {
                            device.LoadingIndicator3_1.Visibility = Visibility.Hidden;
                        }
                    });
                    MessageBox.Show("You are not authorized to program pads with your Joué. Please upgrade to Joué Pro", "Warning", MessageBoxButton.OK);
                    return;
                }
            }



            // Runs on the worker thread, outside the dispatcher; the device version read that
            // follows is not used further here.
            device.rensaviaDevice.writeModule(data, slotTarget);

            uint version;
            device.rensaviaDevice.getRensaviaVersion(out version);

            Dispatcher.Invoke(() =>
            {
                if (slotPosition == 1 && slotTarget == 1)
                {
                    device.LoadingIndicator1_1.Visibility = Visibility.Hidden;
                }
                else if (slotPosition == 2 && slotTarget == 1)
                {
                    device.LoadingIndicator1_2.Visibility = Visibility.Hidden;
                }
                else if (slotPosition == 3 && slotTarget == 1)
                {
                    device.LoadingIndicator1_3.Visibility = Visibility.Hidden;
                }
                else if (slotPosition == 1 && slotTarget == 2)
                {
                    device.LoadingIndicator2_1.Visibility = Visibility.Hidden;
                }
                else if (slotPosition == 2 && slotTarget == 2)
                {
                    device.LoadingIndicator2_2.Visibility = Visibility.Hidden;
                }
                else if (slotPosition == 1 && slotTarget == 3)
                {
                    device.LoadingIndicator3_1.Visibility = Visibility.Hidden;
                }
            });
        }


        #region drop&drag
        /// <summary>
        /// Move is offered only while OnDragEnter has accepted a module; otherwise the drag shows
        /// no drop.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);


            if (draggingModule != null)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Drag data must be in the "Module" format and hold an XmlEntry. With full privileges any
        /// module is accepted. Without them an empty slot refuses, and a filled one accepts only a
        /// valid module of the same type and version; for an Unknown (type 0) the dropped type must
        /// equal its originalType. A refused module, or data in another format, leaves
        /// draggingModule null.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

            draggingModule = null;
            if (e.Data.GetDataPresent("Module"))
            {
                if(module == null)
                {
                    if(mainWindow.fullPrivileges == false)
                    {
                        draggingModule = null;
                        e.Handled = true;
                        return;
                    }
                }

                // Without full privileges, module is non-null at this point because the empty case
                // returned above. A module type of 0 is then treated as an Unknown and cast to it.
                Module draggedModule = (Module)Module.AllocateModule((XmlEntry)e.Data.GetData("Module"));

                if(mainWindow.fullPrivileges == false)
                {
                    if(module.type == 0)
                    {
                        Unknown unknown = (Unknown)module;
                        if (draggedModule.invalid)
                        {
                            draggedModule = null;
                        }
                        else if(unknown.originalType != draggedModule.type)
                        {
                            draggedModule = null;
                        }
                    }
                    else if (draggedModule.invalid)
                    {
                        draggedModule = null;
                    }
                    else if (module.type != draggedModule.type)
                    {
                        draggedModule = null;
                    }
                    else if (module.version != draggedModule.version)
                    {
                        draggedModule = null;
                    }
                }
                draggingModule = draggedModule;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Relies on OnDragEnter having accepted a module. Without full privileges, the dragged
        /// module takes the slot's current colour only while getMidiDescription runs. The
        /// description is built before RunWorkerAsync starts, so restoring the colour afterwards
        /// does not change the bytes written. For example, a slot colour of 5 and a dragged colour
        /// of 2 write colour 5 and leave the dragged module at 2.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            
            int color = draggingModule.color;

            if (mainWindow.fullPrivileges == false)
            {
                draggingModule.color = module.color;
            }

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(writeModule);
            bw.RunWorkerAsync(draggingModule.getMidiDescription());


            draggingModule.color = color;
            
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// True once readModuleFromSlot got data, and set from that worker thread. Cleared when
        /// module is set or when loading fails.
        /// </summary>
        Boolean isModuleLoaded;

        public Device device;

        /// <summary>
        /// Signature used to post onRead to the dispatcher.
        /// </summary>
        private delegate void OnReadCaller(byte[] midiDescription);


        /// <summary>
        /// UI-thread half of the read. loadMidiData returning 0 counts as failure: a warning is
        /// shown, every slot on the device is unselected, and the next selection reads again.
        /// Otherwise the slot is reported as selected.
        /// </summary>
        private void onRead(byte[] midiDescription)
        {
            if (midiDescription != null && module.loadMidiData(midiDescription, 0) == 0)
            {
                MessageBox.Show("Unable to read the module", "Warning", MessageBoxButton.OK);
                device.unselectAll();

                isModuleLoaded = false;
            }
            else
            {
                device.onSlotSelected(this);
            }
        }

        /// <summary>
        /// Worker-thread half of the read. A null result leaves isModuleLoaded false and posts
        /// nothing, so the slot is not reported and the earlier null notification stands.
        /// </summary>
        private void readModuleFromSlot(object sender, DoWorkEventArgs e)
        {
            int slotTarget = (int)e.Argument;

            byte[] midiDesc = device.rensaviaDevice.readModule(slotTarget);

            if (midiDesc != null)
            {
                isModuleLoaded = true;
                this.Dispatcher.BeginInvoke(new OnReadCaller(onRead), midiDesc);
            }
        }

        /// <summary>
        /// The image takes no hit tests, and the container above it handles input. borderSize 2
        /// insets the image by 2 and the container by the integer 2/2 = 1. enabled is set last
        /// because it forwards to the container.
        /// </summary>
        public DeviceSlot()
        {
            grid = new Grid();
            this.Content = grid;
            this.AllowDrop = true;

            int borderSize = 2;

            imageView = new Image();
            imageView.IsHitTestVisible = false;
            imageView.Margin = new Thickness(borderSize, borderSize, borderSize, borderSize);
            grid.Children.Add(imageView);

            Color selectingColor = Color.FromArgb(255, 106, 212, 230);

            Color color = Color.FromArgb(255, 38, 175, 255);

            activeViewContainer = new ActiveViewContainer();
            activeViewContainer.selectingColor = selectingColor;
            activeViewContainer.borderColor = color;
            activeViewContainer.borderSize = borderSize;
            activeViewContainer.Margin = new Thickness(borderSize / 2, borderSize / 2, borderSize / 2, borderSize / 2);
            activeViewContainer.radius = 4;
            activeViewContainer.HorizontalAlignment = HorizontalAlignment.Stretch;
            activeViewContainer.VerticalAlignment = VerticalAlignment.Stretch;
            activeViewContainer.onSelectionChanged += onSelectionChanged;
            grid.Children.Add(activeViewContainer);

            enabled = true;
        }

    }//class
}//namespace

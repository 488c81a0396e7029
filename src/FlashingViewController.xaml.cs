/*
 * Drives a flashing workflow for three device slots, numbered 1 to 3 and stored at index slot
 * minus 1. The appear callback is queued onto the UI thread. There, a module with an unseen serial
 * gets the selected preset written to it. When the same serial appears again, the module is
 * checked against the preset's type and version, logged to a CSV file and counted. The disappear
 * callback warns about a slot that was never confirmed or had an error, then clears it, and both
 * paths share the per-slot arrays under one mutex.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MidiController;

namespace editor
{
    public partial class FlashingViewController : UserControl, RensaviaDeviceDelegate
    {
		public Library library;

		/// <summary>
		/// Per-slot flags, indexed by slot number minus 1; an error flag set at any stage makes the
		/// next removal from that slot show a warning.
		/// </summary>
		bool[] moduleError;
		bool[] moduleFlashed;
		/// <summary>
		/// Serial last seen in each slot as hex text; null means the slot is waiting for a new
		/// module.
		/// </summary>
		string[] moduleSerials;
		/// <summary>
		/// Opened only in flashing mode and null otherwise, which onClosing checks before closing
		/// it.
		/// </summary>
		StreamWriter streamWriter;
		System.Threading.Mutex mutex;

		public FlashingViewController()
		{
			InitializeComponent();

			mutex = new System.Threading.Mutex();
			// Hooked on Loaded because the hosting window is looked up then; closing that window
			// closes the CSV log.
			Loaded += (object s, RoutedEventArgs e) =>
			{
				Window.GetWindow(this).Closing += (object s1, System.ComponentModel.CancelEventArgs e1) =>
				{
					onClosing();
				};
			};

			flashingCountTextbox.Text = "0";
			serialTextbox.Text = "";
			// Red marks an idle or in-progress slot; green is set only after a reappearing module
			// passes the type and version check.
			statusView.color = Color.FromArgb(0xFF, 0xFF, 0, 0);
			statusView.radius = 5;

			moduleFlashed = new bool[3];
			for (var i=0; i<3; ++i) {
				moduleFlashed [i] = false;
			}

			moduleError = new bool[3];
			for (var i=0; i<3; ++i) {
				moduleError [i] = false;
			}

			moduleSerials = new string[3];
			for (var i = 0; i < 3; ++i)
			{
				moduleSerials[i] = null;
			}

			MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
			if (mainWindow.flashingMode)
			{
				// The log directory under the user's Documents folder is created on first use.
				string basePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Rensavia\FlashingTool\";
				if (!System.IO.Directory.Exists(basePath))
				{
					System.IO.Directory.CreateDirectory(basePath);
				}

				string path = basePath + "modules.csv";

				// Opened for append, so each session adds rows to the same modules.csv.
				streamWriter = new StreamWriter(path, true);
			}
		}

		private delegate void FlashModuleCaller(byte[] midiDescription, int slotNbr, RensaviaDevice device);

		private delegate void OnModuleDidAppearCaller(int slotNbr, int type, int version, int color, int options, RensaviaDevice device);

		private void onModuleDidAppear(int slotNbr, int type, int version, int color, int options, RensaviaDevice device)
		{
			MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
			LibraryEntry entry = library.currentSelection();

			if (!mainWindow.flashingMode)
			{
				return;
			}

			Module module = null;
			// Checked before the mutex is taken, so this early return needs no release; the slot
			// is marked failed so its removal warns.
			if (entry == null || !entry.GetType().IsSubclassOf(typeof(Module)))
			{
				MessageBox.Show("Please select a preset before. Replace the module again", "Warning", MessageBoxButton.OK);
				moduleError[slotNbr - 1] = true;
				return;
			} else
			{
				module = (Module)entry;
			}

			// Runs on the UI thread, while moduleDidDisappearOnSlot holds the same mutex as it
			// reads and resets the slot arrays.
			mutex.WaitOne();

			bool result;
			byte[] serial = new byte[7];
			result = device.getModuleSerial(serial, slotNbr);
			if (result)
			{
				string serialString = BitConverter.ToString(serial);
				// A matching recorded serial means the module has come back after being written,
				// so this is the verification pass; for slot 2 the comparison uses
				// moduleSerials[1].
				if (serialString.Equals(moduleSerials[slotNbr - 1]))
				{
					if (module.type == type && module.version == version)
					{
						// Semicolon-separated row in the order
						// timestamp;serial;type;color;version, so color comes before version.
						string curStat = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + ";" + moduleSerials[slotNbr - 1] + ";" + type.ToString() + ";" + color.ToString() + ";" + version.ToString();
			    		streamWriter.WriteLine(curStat);

						flashingCountTextbox.Text = Utils.stringFromInteger(Utils.integerFromString(flashingCountTextbox.Text) + 1);

						moduleFlashed[slotNbr - 1] = true;
						serialTextbox.Text = moduleSerials[slotNbr - 1];

						statusView.color = Color.FromArgb(0xFF, 0, 0xFF, 0);
					}
					else {
						// A reappearing module whose type or version differs from the selected
						// preset counts as failed.
						moduleError[slotNbr - 1] = true;
					}
				} else
				{
					// Flash new Serial
					moduleSerials[slotNbr - 1] = serialString;
					moduleError[slotNbr - 1] = false;
					moduleFlashed[slotNbr - 1] = false;

					serialTextbox.Text = "";

					statusView.color = Color.FromArgb(0xFF, 0xFF, 0, 0);

					// The write is attempted only if the privilege request succeeds; otherwise
					// result stays false and is handled below.
					byte[] midiDescription = module.getMidiDescription();

					// Now try to flash
					result = device.requireFullPrivileges();
					if (result)
                    {
						result = device.writeModule(midiDescription, slotNbr);
					}

				}
			}

			// A failed serial read, privilege request or write ends here; a failed serial read
			// leaves the recorded serial unchanged, so the next appearance is not treated as
			// verification.
			if (!result)
			{
				moduleError[slotNbr - 1] = true;
			}

			mutex.ReleaseMutex();
        }

		private delegate void OnModuleDidDisappearCaller(int slotNbr, RensaviaDevice device);

        public void moduleDidAppearOnSlot(int slotNbr, int type, int version, int color, int options, RensaviaDevice device)
        {
			// Forwarded without waiting, because onModuleDidAppear touches controls and must run
			// on the UI thread.
			this.Dispatcher.BeginInvoke(new OnModuleDidAppearCaller(onModuleDidAppear), new object[] { slotNbr, type, version, color, options, device });
        }

		public void moduleDidDisappearOnSlot(int slotNbr, RensaviaDevice device)
		{

			// Runs on the caller's thread and takes the mutex before inspecting or clearing the
			// slot.
			mutex.WaitOne();

			// Queued, not waited for: the UI thread may be waiting on the mutex held here.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					serialTextbox.Text = "";
					statusView.color = Color.FromArgb(0xFF, 0xFF, 0, 0);
				}
			));

			// Warns when the slot was never confirmed or was marked failed; the state is then
			// cleared so the next module starts fresh.
			if (!moduleFlashed[slotNbr - 1] || moduleError[slotNbr - 1])
			{
				MessageBox.Show("An error as occured, please try again", "Warning", MessageBoxButton.OK);
			}

			moduleSerials[slotNbr - 1] = null;
			moduleFlashed[slotNbr - 1] = false;
			moduleError[slotNbr - 1] = false;

			mutex.ReleaseMutex();
		}

		private void onClosing()
		{
			if (streamWriter != null)
			{
				streamWriter.Close();
			}
		}

		/// <summary>
		/// Resets only the displayed counter; rows already written to the CSV log stay.
		/// </summary>
		private void onCountReset(object sender, RoutedEventArgs e)
		{
			flashingCountTextbox.Text = "0";
		}


	}
}

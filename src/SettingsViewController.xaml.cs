/*
 * Binds a view to a Settings object and passes user edits back to it. The control is its own
 * DataContext, so the XAML reads the settings property, and raising "settings" in update makes the
 * bindings re-read. Each control handler casts the control's Tag to the Setting it shows and calls
 * Settings.settingDidChange.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace editor
{
    /**
     * Interaction logic for SettingsViewController.xaml
     */
    public partial class SettingsViewController : UserControl, INotifyPropertyChanged
    {
        public List<Setting> settingsList { get; set; }

        private Settings _settings;
        /// <summary>
        /// Assigning attaches this view to the Settings, so that its update calls reach this
        /// control.
        /// </summary>
        public Settings settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
                if (_settings != null)
                {
                    _settings.settingsViewController = this;
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("settings"));
                }
            }
        }


        public void update()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("settings"));
            }
        }

        public void settingDidChange(Setting setting)
        {
        }

        /// <summary>
        /// Once the user clicks, the box stops offering the indeterminate state that an empty Value
        /// shows.
        /// </summary>
        private void onChecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;
            checkbox.IsThreeState = false;
            settings.settingDidChange((Setting)checkbox.Tag);
        }

        private void onClick(object sender, RoutedEventArgs e)
        {
            var btn = (System.Windows.Controls.Primitives.ToggleButton)sender;
            settings.settingDidChange((Setting)btn.Tag);
        }

        private void onTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            settings.settingDidChange((Setting)textBox.Tag);
        }

        /// <summary>
        /// The slider is taken from OriginalSource rather than sender, because the handler is
        /// registered on this control.
        /// </summary>
        private void onSliderValueChanged(object sender, RoutedEventArgs e)
        {
            Slider slider = (Slider)e.OriginalSource;
            settings.settingDidChange((Setting)slider.Tag);
        }

        /// <summary>
        /// Selection changes made while the drop-down is closed are not reported.
        /// </summary>
        private void onSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.IsDropDownOpen)
            {
                settings.settingDidChange((Setting)comboBox.Tag);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public SettingsViewController()
        {
            InitializeComponent();
            this.DataContext = this;
            // The sliders sit in the tree's item template, so their bubbling event is caught here;
            // the slider is its original source.
            AddHandler(Slider._onSliderValueChanged, new RoutedEventHandler(onSliderValueChanged));
        }
    }
}

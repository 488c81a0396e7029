/*
 * Displays the assigned module's library name, and shows a lock label while the module is
 * read-only.
 */
using System.Windows;
using System.Windows.Controls;

namespace editor
{
    /// <summary>
    /// Interaction logic for ModuleInfoView.xaml
    /// </summary>
    public partial class ModuleInfoView : UserControl
    {
        private Module _module = null;
        public Module module
        {
            get
            {
                return _module;
            }
            set
            {
                _module = value;
                // Assigning null keeps the labels from the previous module.
                if (_module != null)
                {
                    labelModule.Content = _module.libraryName;
                    labelLocked.Visibility = module.readOnly ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }
        public ModuleInfoView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace editor
{
    /// <summary>
    /// Interaction logic for UpgradeWindow.xaml
    /// </summary>
    public partial class UpgradeWindow : UserControl
    {
        /// <summary>
        /// Holds a status label and a progress bar ranging 0 to 100.
        /// </summary>
        public UpgradeWindow()
        {
            InitializeComponent();
        }
    }
}

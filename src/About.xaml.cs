/*
 * Shows an about window that reads the major and minor version and the build number from the
 * running assembly and exposes them as properties for the window's bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace editor
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public string Version
        {
            get
            {
                return "Joué Editor v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString();
            }
        }

        public string BuildNbr
        {
            get
            {
                // D4 pads the build to four digits, so build 37 shows as "(build0037)".
                return "(build" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString("D4") + ")";
            }
        }

        public About()
        {
            InitializeComponent();

            // Data bindings without an explicit source then resolve against Version and BuildNbr.
            DataContext = this;
        }
    }
}

using System;

namespace editor
{
    /// <summary>
    /// The start: the application runs the main window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run(new MainWindow());
        }
    }
}

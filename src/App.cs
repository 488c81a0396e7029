/*
 * Declares the WPF application class, which adds nothing to Application.
 */
using System.Windows;

namespace editor
{
    public class App : Application
    {
    }
}

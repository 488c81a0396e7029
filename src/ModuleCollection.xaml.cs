using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Input;

namespace editor
{
    /// <summary>
    /// Logique d'interaction pour ModuleCollection.xaml
    /// </summary>
    public partial class ModuleCollection : UserControl
    {
        //
        //   PROPERTIES
        //
        public static readonly DependencyProperty _library = DependencyProperty.Register("library", typeof(Library), typeof(ModuleCollection), null);
        /// <summary>
        /// Catalogue shown in the list: one template instance per module type, each built with
        /// version 3 and options 0 and given its default colour.
        /// </summary>
        public List<Module> moduleList { get; set; }
        public Library library
        {
            get { return (Library)GetValue(_library); }
            set { SetValue(_library, value); }
        }
        /// <summary>
        /// Set by onSelectionChanged and used as the template that onAdd copies; stays null until a
        /// row is selected.
        /// </summary>
        private Module selectedModule;


        //
        //   INIT AND LOAD
        //
        public ModuleCollection()
        {
            InitializeComponent();

            // Each visibility change resets the selection to the first entry, so the detail pane
            // is filled as soon as the control appears.
            IsVisibleChanged += ModuleCollection_IsVisibleChanged;

            moduleList = new List<Module>();

            // Version 3 is the second entry in the version tables of Area and Bubbles, so these
            // templates use their second layout column.
            Module test0 = (Module)Module.AllocateModule(Module.MODULES.MODULE_PADS, 3, 0);
            test0.color = test0.defaultColor;
            moduleList.Add(test0);

            Module test1 = (Module)Module.AllocateModule(Module.MODULES.MODULE_AREA, 3, 0);
            test1.color = test1.defaultColor;
            moduleList.Add(test1);

            Module test2 = (Module)Module.AllocateModule(Module.MODULES.MODULE_STRIPS, 3, 0);
            test2.color = test2.defaultColor;
            moduleList.Add(test2);

            Module test3 = (Module)Module.AllocateModule(Module.MODULES.MODULE_SYNTH, 3, 0);
            test3.color = test3.defaultColor;
            moduleList.Add(test3);

            Module test4 = (Module)Module.AllocateModule(Module.MODULES.MODULE_ROUNDS, 3, 0);
            test4.color = test4.defaultColor;
            moduleList.Add(test4);

            Module test5 = (Module)Module.AllocateModule(Module.MODULES.MODULE_FRETBOARD, 3, 0);
            test5.color = test5.defaultColor;
            moduleList.Add(test5);

            Module test6 = (Module)Module.AllocateModule(Module.MODULES.MODULE_BUBBLES, 3, 0);
            test6.color = test6.defaultColor;
            moduleList.Add(test6);

            Module test7 = (Module)Module.AllocateModule(Module.MODULES.MODULE_SCALER, 3, 0);
            test7.color = test7.defaultColor;
            moduleList.Add(test7);

            Module test8 = (Module)Module.AllocateModule(Module.MODULES.MODULE_GRAND_SYNTH, 3, 0);
            test8.color = test8.defaultColor;
            moduleList.Add(test8);

            Module test9 = (Module)Module.AllocateModule(Module.MODULES.MODULE_GRAND_FRETBOARD, 3, 0);
            test9.color = test9.defaultColor;
            moduleList.Add(test9);

            Module test10 = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_KEYS, 3, 0);
            test10.color = test10.defaultColor;
            moduleList.Add(test10);

            Module test11 = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_SCALER, 3, 0);
            test11.color = test11.defaultColor;
            moduleList.Add(test11);

            Module test12 = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_FRETBOARD, 3, 0);
            test12.color = test12.defaultColor;
            moduleList.Add(test12);

            Module test13 = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_PADS, 3, 0);
            test13.color = test13.defaultColor;
            moduleList.Add(test13);

            Module test14 = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_AUDIO, 3, 0);
            test14.color = test14.defaultColor;
            moduleList.Add(test14);


            // The anonymous object exposes moduleList under that name, which is what the
            // ListView's ItemsSource binding looks up.
            DataContext = new
            {
                moduleList
            };
        }
        private void ModuleCollection_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting SelectedIndex raises onSelectionChanged, which fills the title, summary and
            // thumbnail.
            listView.SelectedIndex = 0;
        }
        private void onSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null if the selection is cleared; the pane and selectedModule then
            // keep the last row.
            if (listView.SelectedItem == null)
            {
                return;
            }
            selectedModule = (Module)listView.SelectedItem;
            moduleTitle.Content = selectedModule.title;
            moduleSummary.Text = selectedModule.summary;
            // The thumbnail keeps the 80-unit image height and grows in width with the slot count:
            // a 1-slot module gives an 80 by 80 rect, a 2-slot module 160 by 80.
            moduleThumbnail.Source = selectedModule.getImageSource(new Rect(0, 0, moduleThumbnail.Height * selectedModule.slotNbr, moduleThumbnail.Height));
        }
        private void onAdd(object sender, RoutedEventArgs e)
        {
            // Without a library bound through the dependency property, Add does nothing.
            if (library != null)
            {
                // A new module is built from the selected template, so the catalogue entry is
                // never handed to the library itself.
                Module module = (Module)Module.AllocateModule(selectedModule);
                library.addEntry(module);
            }
        }
        private void onItemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // A double-click adds the selected module the same way the Add button does.
            onAdd(sender, e);
        }
    }
}

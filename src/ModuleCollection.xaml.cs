/*
 * Backs a picker that lists one sample of each module type and adds a chosen one to a library. The
 * constructor fills moduleList with fifteen modules built at version 3 with no options and their
 * default colours, and exposes the list to the XAML through the DataContext. Choosing a row shows
 * that module's title, summary and rendered thumbnail. The add button or a double-click allocates
 * a module from the selected sample and passes it to library, which is a bound dependency
 * property; nothing happens while it is unset.
 */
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
        public List<Module> moduleList { get; set; }
        public Library library
        {
            get { return (Library)GetValue(_library); }
            set { SetValue(_library, value); }
        }
        /// <summary>
        /// Set only by onSelectionChanged; onAdd uses it as the source for the new module.
        /// </summary>
        private Module selectedModule;


        //
        //   INIT AND LOAD
        //
        public ModuleCollection()
        {
            InitializeComponent();

            IsVisibleChanged += ModuleCollection_IsVisibleChanged;

            moduleList = new List<Module>();

            // For Area and Bubbles, version 3 resolves to the second entry of their version
            // tables. The order of the calls here is the order of the rows.
            Module pads = (Module)Module.AllocateModule(Module.MODULES.MODULE_PADS, 3, 0);
            pads.color = pads.defaultColor;
            moduleList.Add(pads);

            Module area = (Module)Module.AllocateModule(Module.MODULES.MODULE_AREA, 3, 0);
            area.color = area.defaultColor;
            moduleList.Add(area);

            Module strips = (Module)Module.AllocateModule(Module.MODULES.MODULE_STRIPS, 3, 0);
            strips.color = strips.defaultColor;
            moduleList.Add(strips);

            Module synth = (Module)Module.AllocateModule(Module.MODULES.MODULE_SYNTH, 3, 0);
            synth.color = synth.defaultColor;
            moduleList.Add(synth);

            Module rounds = (Module)Module.AllocateModule(Module.MODULES.MODULE_ROUNDS, 3, 0);
            rounds.color = rounds.defaultColor;
            moduleList.Add(rounds);

            Module fretboard = (Module)Module.AllocateModule(Module.MODULES.MODULE_FRETBOARD, 3, 0);
            fretboard.color = fretboard.defaultColor;
            moduleList.Add(fretboard);

            Module bubbles = (Module)Module.AllocateModule(Module.MODULES.MODULE_BUBBLES, 3, 0);
            bubbles.color = bubbles.defaultColor;
            moduleList.Add(bubbles);

            Module scaler = (Module)Module.AllocateModule(Module.MODULES.MODULE_SCALER, 3, 0);
            scaler.color = scaler.defaultColor;
            moduleList.Add(scaler);

            Module grandSynth = (Module)Module.AllocateModule(Module.MODULES.MODULE_GRAND_SYNTH, 3, 0);
            grandSynth.color = grandSynth.defaultColor;
            moduleList.Add(grandSynth);

            Module grandFretboard = (Module)Module.AllocateModule(Module.MODULES.MODULE_GRAND_FRETBOARD, 3, 0);
            grandFretboard.color = grandFretboard.defaultColor;
            moduleList.Add(grandFretboard);

            Module popKeys = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_KEYS, 3, 0);
            popKeys.color = popKeys.defaultColor;
            moduleList.Add(popKeys);

            Module popScaler = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_SCALER, 3, 0);
            popScaler.color = popScaler.defaultColor;
            moduleList.Add(popScaler);

            Module popFretboard = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_FRETBOARD, 3, 0);
            popFretboard.color = popFretboard.defaultColor;
            moduleList.Add(popFretboard);

            Module popPads = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_PADS, 3, 0);
            popPads.color = popPads.defaultColor;
            moduleList.Add(popPads);

            Module popAudio = (Module)Module.AllocateModule(Module.MODULES.MODULE_POP_AUDIO, 3, 0);
            popAudio.color = popAudio.defaultColor;
            moduleList.Add(popAudio);


            // An anonymous object is used so bindings can refer to moduleList by name.
            DataContext = new
            {
                moduleList
            };
        }
        private void ModuleCollection_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility change, both showing and hiding, so the first module is
            // selected each time the control appears.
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
            // Thumbnail width is the image height times the slot count; a one-slot module at
            // height 100 renders as 100 by 100.
            moduleThumbnail.Source = selectedModule.getImageSource(new Rect(0, 0, moduleThumbnail.Height * selectedModule.slotNbr, moduleThumbnail.Height));
        }
        private void onAdd(object sender, RoutedEventArgs e)
        {
            if (library != null)
            {
                // Allocates from the selected sample and adds the result to the library; with no
                // library bound, nothing is created.
                Module module = (Module)Module.AllocateModule(selectedModule);
                library.addEntry(module);
            }
        }
        private void onItemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // A double-click does exactly what the add button does.
            onAdd(sender, e);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace editor.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void theFactoryLibraryHoldsAPresetOfEachCatalogueType()
        {
            string description;
            using (Stream stream = typeof(XmlEntry).Assembly.GetManifestResourceStream("editor.factoryLibrary.xml"))
            using (StreamReader reader = new StreamReader(stream))
            {
                description = reader.ReadToEnd();
            }

            // read as MainWindow reads library.xml, and as Folder and Module take it apart
            XmlEntry root = XmlEntry.getXmlEntryFromDescription(description);
            Assert.Equal(XmlEntry.XML_TYPE.XML_TYPE_FOLDER, root.type);
            XmlEntry entries = root.children.Single(c => c.name.ToLower() == "entries");
            Assert.All(entries.children, e => Assert.Equal(XmlEntry.XML_TYPE.XML_TYPE_MODULE, e.type));

            // the types ModuleCollection offers
            int[] catalogue = { 5, 1, 9, 12, 10, 6, 3, 14, 17, 7, 22, 23, 24, 25, 27 };
            List<int> types = entries.children.Select(e => int.Parse(e.getValueForEntry("Type"))).ToList();
            Assert.Equal(catalogue.OrderBy(t => t), types.OrderBy(t => t));
            Assert.All(entries.children, e => Assert.Equal("3", e.getValueForEntry("Version")));
        }

        [Fact]
        public void aComboBoxFollowsAValueSetByCode()
        {
            SettingCellCombobox combobox = new SettingCellCombobox("Mode", "Mode", new[] { "Fretted", "Fretless" }, new[] { "0", "1" }, "0");
            List<string> changed = new List<string>();
            combobox.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            combobox.value = "1";
            Assert.Contains("selectedValue", changed);
            Assert.Equal("Fretless", combobox.selectedValue);
        }
    }
}

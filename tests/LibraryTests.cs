/*
 * Tests the XML library reader and the setting cells built from it. The embedded factory library
 * must parse into a folder whose Entries child holds only modules, one for each catalogue type,
 * all at version 3. XmlEntry.getXmlEntryFromDescription is checked on nested tags on one line and
 * on tags closed without a space before the slash. A combobox must follow a value set by code, and
 * Setting.AllocateSetting must build a combobox or a category cell from a description.
 */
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
            // Single fails unless exactly one child is named entries, compared without regard to
            // case.
            XmlEntry entries = root.children.Single(c => c.name.ToLower() == "entries");
            Assert.All(entries.children, e => Assert.Equal(XmlEntry.XML_TYPE.XML_TYPE_MODULE, e.type));

            // the types ModuleCollection offers
            int[] catalogue = { 5, 1, 9, 12, 10, 6, 3, 14, 17, 7, 22, 23, 24, 25, 27 };
            List<int> types = entries.children.Select(e => int.Parse(e.getValueForEntry("Type"))).ToList();
            // Both sides are sorted, so order is free, but a missing, extra or duplicated type
            // fails the comparison.
            Assert.Equal(catalogue.OrderBy(t => t), types.OrderBy(t => t));
            Assert.All(entries.children, e => Assert.Equal("3", e.getValueForEntry("Version")));
        }

        [Fact]
        public void aComboBoxFollowsAValueSetByCode()
        {
            SettingCellCombobox combobox = new SettingCellCombobox("Mode", "Mode", new[] { "Fretted", "Fretless" }, new[] { "0", "1" }, "0");
            List<string> changed = new List<string>();
            combobox.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Setting value must raise PropertyChanged for selectedValue and map "1" to the field
            // at the same index, "Fretless".
            combobox.value = "1";
            Assert.Contains("selectedValue", changed);
            Assert.Equal("Fretless", combobox.selectedValue);
        }

        [Fact]
        public void twoTagsOnOneLineAreReadAsParentAndChild()
        {
            // The empty inner Array must not swallow the String after it, so Type still resolves
            // on the root.
            XmlEntry root = XmlEntry.getXmlEntryFromDescription("<Array name=\"Entries\"><Array name=\"Empty\"></Array><String name=\"Type\" value=\"5\" /></Array>");
            Assert.Equal("Entries", root.name);
            Assert.Equal("5", root.getValueForEntry("Type"));
        }

        [Fact]
        public void aTagClosedWithoutASpaceBeforeTheSlashIsRead()
        {
            XmlEntry root = XmlEntry.getXmlEntryFromDescription("<Array name=\"Entries\">\n<String/>\n</Array>");
            Assert.Single(root.children);
        }

        [Fact]
        public void aComboBoxLoadedFromItsDescriptionShowsItsChoice()
        {
            XmlEntry description = XmlEntry.getXmlEntryFromDescription("<Setting>\n<String name=\"Type\" value=\"2\" />\n<String name=\"Name\" value=\"Mode\" />\n<String name=\"Value\" value=\"1\" />\n"
                + "<Array name=\"Fields\">\n<String value=\"Fretted\" />\n<String value=\"Fretless\" />\n</Array>\n<Array name=\"Values\">\n<String value=\"0\" />\n<String value=\"1\" />\n</Array>\n</Setting>");
            // A Type of 2 must give a combobox, and Value 1 matches the second entry of Values, so
            // the second field is shown.
            SettingCellCombobox combobox = (SettingCellCombobox)Setting.AllocateSetting(description);
            Assert.Equal("Fretless", combobox.selectedValue);
        }

        [Fact]
        public void aCategoryIsLoadedFromItsDescription()
        {
            XmlEntry description = XmlEntry.getXmlEntryFromDescription("<Setting>\n<String name=\"Type\" value=\"8\" />\n<String name=\"Name\" value=\"Advanced\" />\n<String name=\"Value\" value=\"1\" />\n</Setting>");
            // A Type of 8 must give a category cell.
            Assert.IsType<SettingCellCategory>(Setting.AllocateSetting(description));
        }
    }
}

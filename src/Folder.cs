/*
 * Models a folder node in the preset library tree, holding a mix of Module and nested Folder
 * entries. Selection and expansion flags raise PropertyChanged so bound views can follow them.
 * getDescription writes a folder out as an XmlEntry with its expanded state and the recursive
 * descriptions of its entries. The XmlEntry constructor rebuilds that tree and links each child
 * back through libraryParentFolder, and containsFolder walks the same tree to test nesting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;

namespace editor
{
    public class Folder : LibraryEntry, INotifyPropertyChanged
    {
        public object tag
        {
            get { return this; }
        }

        private bool _isSelected;

        /// <summary>
        /// Setting raises PropertyChanged even when the value does not change.
        /// </summary>
        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;

                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("isSelected"));
            }
        }
        private bool _isExpanded;

        public bool isExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;

                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("isExpanded"));
            }
        }

        /// <summary>
        /// Holds Module subclasses and Folder instances; getDescription relies on this by treating
        /// every non-Module entry as a Folder.
        /// </summary>
        public ObservableCollection<object> entries { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Searches by reference through this folder and every descendant folder; for A containing
        /// B containing C, A.containsFolder(C) recurses through B and returns true, while
        /// C.containsFolder(A) returns false.
        /// </summary>
        public bool containsFolder(Folder folder)
        {
            if (folder == this)
                return true;

            foreach (var subFolder in entries)
            {
                // Exact type match, so entries whose type is a subclass of Folder are not searched
                // into.
                if (subFolder.GetType() == typeof(Folder))
                {
                    if (subFolder == folder)
                    {
                        return true;
                    }
                    else if (((Folder)subFolder).containsFolder(folder))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public XmlEntry getDescription()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            dict["DictionaryType"] = ((int)XmlEntry.XML_TYPE.XML_TYPE_FOLDER).ToString();

            dict["IsExpanded"] = Utils.stringFromBoolean(isExpanded);

            List<object> array = new List<object>();

            foreach (object subEntry in entries)
            {
                if (subEntry.GetType().IsSubclassOf(typeof(Module)))
                {
                    Module c = (Module)subEntry;
                    array.Add(c.getDescription());
                }
                else
                {
                    // An entry that is neither a Module subclass nor a Folder makes this cast
                    // throw.
                    Folder f = (Folder)subEntry;
                    array.Add(f.getDescription());
                }
            }

            dict["Entries"] = array;

            // The dictionary is wrapped under the folder's libraryName, which the XmlEntry
            // constructor reads back as its name.
            return XmlEntry.getXmlEntryForObject(dict, libraryName);
        }

        /// <summary>
        /// Chains to the name constructor first so entries exists before children are added; a
        /// description of any other type yields an empty folder carrying only that name.
        /// </summary>
        public Folder(XmlEntry xmlDescription) : this(xmlDescription.name)
        {
            if (xmlDescription.type != XmlEntry.XML_TYPE.XML_TYPE_FOLDER)
            {
                return;
            }

            foreach (XmlEntry child in xmlDescription.children)
            {
                if (child.type == XmlEntry.XML_TYPE.XML_TYPE_ARRAY)
                {
                    // Only an array named Entries, compared case-insensitively, supplies children;
                    // other arrays are ignored.
                    if (child.name.Equals("Entries", System.StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (XmlEntry entry in child.children)
                        {
                            if (entry.type == XmlEntry.XML_TYPE.XML_TYPE_FOLDER)
                            {
                                // Nested folders are rebuilt recursively; any other entry goes to
                                // Module.AllocateModule and is dropped if that returns null.
                                Folder newFolder = new Folder(entry);
                                this.entries.Add(newFolder);
                                // The back-reference lets each child reach its containing folder.
                                newFolder.libraryParentFolder = this;
                            }
                            else
                            {
                                Module newModule = (Module)Module.AllocateModule(entry);
                                if (newModule != null)
                                {
                                    this.entries.Add(newModule);
                                    newModule.libraryParentFolder = this;
                                }
                            }
                        }
                    }
                } else if (child.name != null)
                {
                    if (child.name.Equals("IsExpanded", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Restores the expanded state that getDescription saved under IsExpanded.
                        isExpanded = Utils.boolFromString(child.value);
                    }
                }
            }
        }

        /// <summary>
        /// Starts with an empty entries collection and both flags false.
        /// </summary>
        public Folder(string _name)
        {
            this.libraryName = _name;
            this.entries = new ObservableCollection<object>();
        }
    }
}

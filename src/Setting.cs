/*
 * Models one editable option as a string-keyed dictionary (Name, Title, Type, Value and, for some
 * kinds, Fields, Values and limits), arranged as a tree whose children can depend on the parent's
 * current value. Typed properties read and write the shared "Value" entry, then raise
 * PropertyChanged and rebuild itemSource, the visible child list that bindings show. A setting is
 * built either by a typed subclass constructor or from an XmlEntry. In the XML case,
 * AllocateSetting reads the Type entry to pick the subclass, whose constructor copies string
 * entries and recursively allocates Children. getDescription turns the tree back into XmlEntry
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace editor
{
    /// <summary>
    /// All of a setting's state lives in dictionary. A child's "ParentValue" entry, written by
    /// addSetting, names the parent value under which the child is shown, or "ALL" to show it
    /// always.
    /// </summary>
    public class Setting : INotifyPropertyChanged
    {
        /// <summary>
        /// The ids are numbered from 1. The constructors store the id as a number string under
        /// "Type", and AllocateSetting parses it back.
        /// </summary>
        public enum SETTING_TYPES { SETTING_TYPE_CHECKBOX = 1, SETTING_TYPE_COMBOBOX, SETTING_TYPE_TEXTFIELD, SETTING_TYPE_SLIDER, SETTING_TYPE_DOUBLESLIDER, SETTING_TYPE_BUTTON, SETTING_TYPE_TOGGLE_BUTTON, SETTING_TYPE_CATEGORY }

        /// <summary>
        /// This is the owning collection. addSetting copies the parent's reference into each child,
        /// and update() forwards through it.
        /// </summary>
        public Settings settings;
        public Dictionary<string, Object> dictionary { get; set; }
        public int type = 0;
        /// <summary>
        /// Hidden settings are left out of itemSource, Settings.settingsListVisible and every
        /// getDescription, so they are neither listed nor saved.
        /// </summary>
        public bool hidden = false;
        /// <summary>
        /// When set, this forces isEnabled to false whatever readOnly holds.
        /// </summary>
        public bool disabled = false;

        private bool _readOnly = false;
        private bool _invalid = false;

        /// <summary>
        /// Gives a tri-state view of Value: "" maps to null (indeterminate), and any other text is
        /// decided by Utils.boolFromString. The setter writes "", "1" or "0", so children keyed on
        /// "1" or "0" appear or disappear as the box changes.
        /// </summary>
        public bool? isChecked
        {
            get
            {
                if (dictionary["Value"].Equals("")) return null;
                return Utils.boolFromString((string)dictionary["Value"]);
            }
            set
            {
                if (value == null)
                {
                    dictionary["Value"] = "";

                }
                else if (value == true)
                {
                    dictionary["Value"] = "1";
                }
                else
                {
                    dictionary["Value"] = "0";
                }
                updateProperties();
                updateChildren();
            }
        }

        /// <summary>
        /// Returns -1 for an empty Value, which Settings.checkOriginInRange treats as unset. The
        /// setter stores the number as a string.
        /// </summary>
        public int intValue
        {
            get
            {
                if (dictionary["Value"].Equals("")) return -1;
                return (int)Utils.integerFromString((string)dictionary["Value"]);
            }
            set
            {
                dictionary["Value"] = Utils.stringFromInteger(value);
                updateProperties();
                updateChildren();
            }
        }

        /// <summary>
        /// Range settings store Value as "min;max". An empty Value reads as -10000 here and as
        /// 10000 in maxValue. The setter first fills in "-10000;10000" so that the other end
        /// survives. Example: with Value "-50;200", minValue = 0 gives "0;200". Only "minValue" is
        /// announced, and children are not refreshed.
        /// </summary>
        public double minValue
        {
            get
            {
                string s = (string)dictionary["Value"];
                if (s.Equals("")) return -10000;
                string[] values = s.Split(';');
                return Utils.integerFromString(values[0]);
            }
            set
            {
                string s = (string)dictionary["Value"];
                if (s.Equals("")) s = "-10000;10000";
                string[] values = s.Split(';');
                double max = Utils.integerFromString(values[1]);

                dictionary["Value"] = Utils.stringFromInteger(value) + ";" + Utils.stringFromInteger(max);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("minValue"));
                }
            }
        }

        /// <summary>
        /// This mirrors minValue on the second field. Example: with Value "", setting maxValue to
        /// 300 builds "-10000;300".
        /// </summary>
        public double maxValue
        {
            get
            {
                string s = (string)dictionary["Value"];
                if (s.Equals("")) return 10000;
                string[] values = s.Split(';');
                return Utils.integerFromString(values[1]);
            }
            set
            {
                string s = (string)dictionary["Value"];
                if (s.Equals("")) s = "-10000;10000";
                string[] values = s.Split(';');
                double min = Utils.integerFromString(values[0]);

                dictionary["Value"] = Utils.stringFromInteger(min) + ";" + Utils.stringFromInteger(value);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("maxValue"));
                }
            }
        }

        /// <summary>
        /// Holds the raw Value as stored, a string for every built-in kind. The setter refreshes
        /// children before notifying listeners, so itemSource already matches when bindings
        /// re-read.
        /// </summary>
        public Object value
        {
            get
            {
                return dictionary["Value"];
            }
            set
            {
                dictionary["Value"] = value;
                updateChildren();
                updateProperties();
            }
        }

        /// <summary>
        /// disabled outranks readOnly; the result is true only when both are false.
        /// </summary>
        public bool isEnabled
        {
            get
            {
                if (disabled) return false;

                return !readOnly;
            }
        }
        /// <summary>
        /// Setting this pushes the same flag down the whole subtree, because each child's setter
        /// recurses in turn. It then announces both isEnabled and readOnly.
        /// </summary>
        public bool readOnly
        {
            get
            {
                return _readOnly;

            }
            set
            {
                _readOnly = value;
                foreach (Setting setting in children)
                {
                    setting.readOnly = readOnly;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("isEnabled"));
                    PropertyChanged(this, new PropertyChangedEventArgs("readOnly"));
                }
            }
        }

        /// <summary>
        /// The value is stored and announced under the name "invalid" for bindings.
        /// </summary>
        public bool invalid
        {
            get
            {
                return _invalid;
            }
            set
            {
                _invalid = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("invalid"));
                }
            }
        }

        /// <summary>
        /// Returns the instance itself and ignores writes. The view controller's handlers cast a
        /// control's Tag back to Setting.
        /// </summary>
        public object tag
        {
            get
            {
                return this;
            }
            set
            {
            }
        }

        /// <summary>
        /// Holds every child, including hidden ones and ones whose ParentValue does not match.
        /// itemSource holds the subset that is shown.
        /// </summary>
        protected List<Setting> children { get; set; }

        public ObservableCollection<Setting> itemSource { get; set; }

        /// <summary>
        /// Rebuilds itemSource from scratch. A child is listed when its ParentValue is "ALL" or
        /// equals the current Value, and it is not hidden. Example: a combo box whose Value is "2"
        /// lists children tagged "ALL" or "2" and drops one tagged "3". Every child needs a
        /// "ParentValue" entry, which addSetting always writes.
        /// </summary>
        public void updateChildren()
        {

            itemSource.Clear();

            foreach (Setting setting in children)
            {
                if (setting.dictionary["ParentValue"].Equals("ALL") || setting.dictionary["ParentValue"].Equals(value))
                {
                    if (setting.hidden == false) itemSource.Add(setting);
                }
            }
        }

        /// <summary>
        /// Announces every value-derived property at once, since they all read the same Value
        /// entry. "selectedValue" exists only on SettingCellCombobox.
        /// </summary>
        public void updateProperties()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("selectedValue"));
                PropertyChanged(this, new PropertyChangedEventArgs("isChecked"));
                PropertyChanged(this, new PropertyChangedEventArgs("intValue"));
                PropertyChanged(this, new PropertyChangedEventArgs("minValue"));
                PropertyChanged(this, new PropertyChangedEventArgs("maxValue"));
                PropertyChanged(this, new PropertyChangedEventArgs("dictionary"));
            }
        }

        /// <summary>
        /// Requires settings to be set; it asks the owning Settings to refresh its view.
        /// </summary>
        public void update()
        {
            settings.update();
        }

        /// <summary>
        /// Searches depth-first: this node first, then each child subtree in order, matching Name
        /// case-insensitively. The first hit wins, and hidden settings are included. Every node
        /// must have a string Name entry.
        /// </summary>
        public Setting getSettingWithName(string name)
        {
            Setting ret = null;
            if (((string)dictionary["Name"]).Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                return this;
            }

            foreach (Setting child in children)
            {
                ret = child.getSettingWithName(name);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Attaches the child to this setting's owner, records the parent value it depends on, and
        /// rebuilds itemSource so that the child appears at once if it matches.
        /// </summary>
        public void addSetting(Setting setting, string value)
        {
            setting.settings = settings;
            setting.dictionary["ParentValue"] = value;
            children.Add(setting);
            updateChildren();
        }

        /// <summary>
        /// Children added this way are shown whatever the parent's Value is.
        /// </summary>
        public void addSetting(Setting setting)
        {
            addSetting(setting, "ALL");
        }

        /// <summary>
        /// Both slider ids map to SettingCellSlider, so a double slider read from XML becomes a
        /// SettingCellSlider. Any other id, including the toggle button, gives null.
        /// </summary>
        static private Type classFromType(SETTING_TYPES typeId)
        {
            if (typeId == SETTING_TYPES.SETTING_TYPE_CHECKBOX) return typeof(SettingCellCheckbox);
            if (typeId == SETTING_TYPES.SETTING_TYPE_TEXTFIELD) return typeof(SettingCellEditbox);
            if (typeId == SETTING_TYPES.SETTING_TYPE_COMBOBOX) return typeof(SettingCellCombobox);
            if (typeId == SETTING_TYPES.SETTING_TYPE_SLIDER) return typeof(SettingCellSlider);
            if (typeId == SETTING_TYPES.SETTING_TYPE_DOUBLESLIDER) return typeof(SettingCellSlider);
            if (typeId == SETTING_TYPES.SETTING_TYPE_BUTTON) return typeof(SettingCellButton);
            if (typeId == SETTING_TYPES.SETTING_TYPE_CATEGORY) return typeof(SettingCellCategory);
            return null;
        }

        /// <summary>
        /// Works on a shallow copy, so the live dictionary never gains the DictionaryType and
        /// Children keys. Non-hidden children are described recursively into a list; when there are
        /// no children at all, the Children key is left out. The entry is named after Name.
        /// </summary>
        public XmlEntry getDescription()
        {
            Dictionary<string, Object> _dictionary = new Dictionary<string, object>(this.dictionary);
            _dictionary["DictionaryType"] = ((int)XmlEntry.XML_TYPE.XML_TYPE_SETTING).ToString();
            if (children.Count > 0)
            {
                List<Object> childrenDictionary = new List<Object>();
                foreach (Setting child in children)
                {
                    if (child.hidden == false) childrenDictionary.Add(child.getDescription());
                }
                _dictionary["Children"] = childrenDictionary;
            }
            return XmlEntry.getXmlEntryForObject(_dictionary, (string)_dictionary["Name"]);
        }

        /// <summary>
        /// Returns null for a non-setting entry or for one without a "Type" child, matched
        /// case-insensitively. Otherwise the Type value is parsed with int.Parse, which throws on
        /// non-numeric text, and the mapped subclass is built through its XmlEntry constructor.
        /// </summary>
        static public Object AllocateSetting(XmlEntry xmlSettingDescription)
        {
            if (xmlSettingDescription.type != XmlEntry.XML_TYPE.XML_TYPE_SETTING)
            {
                return null;
            }

            foreach (XmlEntry xmlDictionaryEntry in xmlSettingDescription.children)
            {
                if (xmlDictionaryEntry.name != null && xmlDictionaryEntry.name.Equals("Type", StringComparison.OrdinalIgnoreCase))
                {
                    return Activator.CreateInstance(classFromType((SETTING_TYPES)int.Parse(xmlDictionaryEntry.value)), new Object[] { xmlSettingDescription });
                }
            }
            return null;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the collections exist before entries are
        /// added. A non-setting entry leaves an empty setting. String entries are copied as they
        /// are, and a duplicate name makes Dictionary.Add throw.
        /// </summary>
        public Setting(XmlEntry xmlDescription) : this()
        {
            if (xmlDescription.type != XmlEntry.XML_TYPE.XML_TYPE_SETTING)
            {
                return;
            }

            foreach (XmlEntry xmlDictionaryEntry in xmlDescription.children)
            {
                if (xmlDictionaryEntry.type == XmlEntry.XML_TYPE.XML_TYPE_STRING)
                {
                    // ParentValue is skipped here because the parent's addSetting writes it when
                    // this setting is attached.
                    if (!xmlDictionaryEntry.name.Equals("ParentValue", StringComparison.OrdinalIgnoreCase))
                    {
                        dictionary.Add(xmlDictionaryEntry.name, xmlDictionaryEntry.value);
                    }
                }
                else if (xmlDictionaryEntry.type == XmlEntry.XML_TYPE.XML_TYPE_ARRAY)
                {
                    if (xmlDictionaryEntry.name != null && xmlDictionaryEntry.name.Equals("Children", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each child description is scanned for a ParentValue string. When one is
                        // found, the child is allocated and attached under that value.
                        foreach (XmlEntry childXmlDescription in xmlDictionaryEntry.children)
                        {
                            Setting childSetting = null;
                            foreach (XmlEntry childDictionaryEntry in childXmlDescription.children)
                            {
                                if (childDictionaryEntry.type == XmlEntry.XML_TYPE.XML_TYPE_STRING)
                                {
                                    if (childDictionaryEntry.name != null && childDictionaryEntry.name.Equals("ParentValue", StringComparison.OrdinalIgnoreCase))
                                    {
                                        childSetting = (Setting)AllocateSetting(childXmlDescription);
                                        if (childSetting != null)
                                        {
                                            addSetting(childSetting, childDictionaryEntry.value);
                                        }
                                    }
                                }
                            }
                            // A child without a ParentValue entry is attached under "ALL". A child
                            // that AllocateSetting cannot build is dropped.
                            if (childSetting == null)
                            {
                                childSetting = (Setting)AllocateSetting(childXmlDescription);
                                if (childSetting != null)
                                {
                                    addSetting(childSetting);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other array becomes a string[] of the entry values, as the combo box
                        // reads its Fields and Values.
                        List<string> items = new List<string>();
                        foreach (XmlEntry xmlDictionaryArrayEntry in xmlDictionaryEntry.children)
                        {
                            items.Add(xmlDictionaryArrayEntry.value);
                        }
                        dictionary.Add(xmlDictionaryEntry.name, items.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the empty collections that every other member relies on. dictionary starts
        /// empty, so Name and Value must be added before the typed properties are read.
        /// </summary>
        public Setting()
        {
            itemSource = new ObservableCollection<Setting>();
            hidden = false;
            children = new List<Setting>();
            dictionary = new Dictionary<string, Object>();
        }
    }

    public class SettingCellCheckbox : Setting
    {
        public SettingCellCheckbox(XmlEntry xmlDescription) : base(xmlDescription)
        {

        }
        /// <summary>
        /// defaultValue is stored as a number string, the same form that isChecked's setter writes.
        /// </summary>
        public SettingCellCheckbox(string name, string title, int defaultValue) : base()
        {
            dictionary["Type"] = Utils.stringFromInteger((double)SETTING_TYPES.SETTING_TYPE_CHECKBOX);
            dictionary["Name"] = name;
            dictionary["Title"] = title;
            dictionary["Value"] = Utils.stringFromInteger(defaultValue);

        }
    }

    public class SettingCellButton : Setting
    {
        bool toggleMode = false;
        public SettingCellButton(XmlEntry xmlDescription) : base(xmlDescription)
        {

        }
        /// <summary>
        /// Value starts at "0". The toggle mode is kept only in the toggleMode field, not in the
        /// dictionary, so getDescription does not save it.
        /// </summary>
        public SettingCellButton(string name, string title, bool _toggleMode) : base()
        {
            dictionary["Type"] = Utils.stringFromInteger((double)SETTING_TYPES.SETTING_TYPE_BUTTON);
            dictionary["Name"] = name;
            dictionary["Title"] = title;
            dictionary["Value"] = "0";
            toggleMode = _toggleMode;
        }
    }

    public class SettingCellEditbox : Setting
    {
        public SettingCellEditbox(XmlEntry xmlDescription) : base(xmlDescription)
        {

        }
        /// <summary>
        /// The text is kept verbatim in Value.
        /// </summary>
        public SettingCellEditbox(string name, string title, string defaultValue) : base()
        {
            dictionary["Type"] = Utils.stringFromInteger((double)SETTING_TYPES.SETTING_TYPE_TEXTFIELD);
            dictionary["Name"] = name;
            dictionary["Title"] = title;
            dictionary["Value"] = defaultValue;

        }
    }

    public class SettingCellCombobox : Setting
    {
        /// <summary>
        /// Fields holds the labels shown and Values the stored codes, matched by index. The getter
        /// returns the label whose code equals Value. If Value is empty or matches no code, it
        /// prepends a "-" placeholder to Fields, announces the change and returns "-". A later read
        /// finds the placeholder and does not add it again. Example: Fields ["Low","High"], Values
        /// ["0","1"] and Value "" give Fields ["-","Low","High"] and the result "-".
        /// </summary>
        public object selectedValue
        {
            get
            {
                string currentValue = (string)dictionary["Value"];
                string[] values = (string[])dictionary["Values"];
                string[] fields = (string[])dictionary["Fields"];

                if (!currentValue.Equals(""))
                {
                    for (int i = 0; i < values.Count(); ++i)
                    {
                        if (values[i].Equals(currentValue))
                        {
                            return fields[i];
                        }
                    }
                }

                if (!fields[0].Equals("-"))
                {
                    string[] newFields = new string[fields.Count() + 1];
                    for (int i = 0; i < fields.Count(); ++i)
                    {
                        newFields[i + 1] = fields[i];
                    }
                    newFields[0] = "-";
                    dictionary["Fields"] = newFields;

                    updateProperties();
                }
                return "-";
            }
            // Removes the placeholder first so that label indexes line up with Values again, then
            // stores the code of the chosen label. Continuing the example, choosing "High" gives
            // Fields ["Low","High"] and Value "1". Choosing "-" or an unknown label sets Value to
            // "".
            set
            {
                string[] values = (string[])dictionary["Values"];
                string[] fields = (string[])dictionary["Fields"];

                if (!((string)value).Equals("-"))
                {
                    if (fields[0].Equals("-"))
                    {
                        string[] newFields = new string[fields.Count() - 1];
                        for (int i = 0; i < newFields.Count(); ++i)
                        {
                            newFields[i] = fields[i + 1];
                        }
                        fields = newFields;
                        dictionary["Fields"] = newFields;
                        updateProperties();
                    }

                    for (int i = 0; i < fields.Count(); ++i)
                    {
                        if (fields[i].Equals(value))
                        {
                            this.value = values[i];
                            return;
                        }
                    }
                }

                this.value = "";
            }
        }

        public SettingCellCombobox(XmlEntry xmlDescription) : base(xmlDescription)
        {

        }
        /// <summary>
        /// Value is set through the value property, which also rebuilds itemSource, only when
        /// defaultValue is one of values. Otherwise it stays "" and selectedValue shows "-".
        /// </summary>
        public SettingCellCombobox(string name, string title, string[] fields, string[] values, string defaultValue) : base()
        {
            dictionary["Type"] = Utils.stringFromInteger((double)SETTING_TYPES.SETTING_TYPE_COMBOBOX);
            dictionary["Name"] = name;
            dictionary["Title"] = title;
            dictionary["Fields"] = fields;
            dictionary["Values"] = values;
            dictionary["Value"] = "";
            for (int i = 0; i < values.Count(); ++i)
            {
                if (values.ElementAt(i).Equals(defaultValue))
                {
                    this.value = defaultValue;
                    break;
                }
            }

        }
    }

    public class SettingCellCategory : Setting
    {

        public SettingCellCategory(XmlEntry xmlDescription) : base(xmlDescription)
        {

        }

        /// <summary>
        /// Value is fixed at "1", so children tagged "1" or "ALL" are listed under the category.
        /// </summary>
        public SettingCellCategory(string name, string title) : base()
        {
            dictionary["Type"] = Utils.stringFromInteger((double)SETTING_TYPES.SETTING_TYPE_CATEGORY);
            dictionary["Name"] = name;
            dictionary["Title"] = title;
            dictionary["Value"] = "1";
        }
    }

    public class SettingCellSlider : Setting
    {

        public SettingCellSlider(XmlEntry xmlDescription) : base(xmlDescription)
        {

        }
        /// <summary>
        /// The lower end and LimitMin are fixed at -10000, the same number minValue returns for an
        /// empty Value, so only the upper end is chosen here.
        /// </summary>
        public SettingCellSlider(string name, string title, int limitMax, double defaultMax) : base()
        {
            dictionary["Type"] = Utils.stringFromInteger((double)SETTING_TYPES.SETTING_TYPE_SLIDER);
            dictionary["Name"] = name;
            dictionary["Title"] = title;
            dictionary["LimitMin"] = "-10000";
            dictionary["LimitMax"] = Utils.stringFromInteger(limitMax);
            dictionary["Value"] = "-10000;" + Utils.stringFromInteger(defaultMax);

        }
    }

    public class SettingCellDoubleSlider : Setting
    {

        public SettingCellDoubleSlider(XmlEntry xmlDescription) : base(xmlDescription)
        {

        }
        /// <summary>
        /// Both ends of the range are given here, and Value becomes "defaultMin;defaultMax", read
        /// back through minValue and maxValue.
        /// </summary>
        public SettingCellDoubleSlider(string name, string title, int limitMin, int limitMax, double defaultMin, double defaultMax) : base()
        {
            dictionary["Type"] = Utils.stringFromInteger((double)SETTING_TYPES.SETTING_TYPE_DOUBLESLIDER);
            dictionary["Name"] = name;
            dictionary["Title"] = title;
            dictionary["LimitMin"] = Utils.stringFromInteger(limitMin);
            dictionary["LimitMax"] = Utils.stringFromInteger(limitMax);
            dictionary["Value"] = Utils.stringFromInteger(defaultMin) + ";" + Utils.stringFromInteger(defaultMax);

        }

    }
}

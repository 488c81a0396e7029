/*
 * Holds the top-level settings of one owner and reaches nested ones by name through
 * Setting.getSettingWithName. Typed getters and setters wrap that lookup and report a missing name
 * with false or a 0 result. Changes reported by the view controller's handlers pass through
 * settingDidChange to the delegate and then back to the view controller. getDescription saves the
 * non-hidden tree as a "SettingsList" array. loadFromXmlDescription writes stored values back into
 * settings, which must already exist by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;

namespace editor
{
    public class Settings
    {
        public SettingsDelegate settingsDelegate = null;
        public List<Setting> settingsList { get; set; }

        /// <summary>
        /// A new list is built on each read and covers the top level only; hidden nested settings
        /// are filtered by each Setting's itemSource instead.
        /// </summary>
        public List<Setting> settingsListVisible
        {
            get
            {
                List<Setting> visible = new List<Setting>();
                foreach (Setting s in settingsList)
                {
                    if (s.hidden == false)
                    {
                        visible.Add(s);
                    }
                }
                return visible;
            }
        }

        public Object owner;

        public SettingsViewController settingsViewController = null;
        
        private bool _readOnly = false;
        /// <summary>
        /// Also stores the flag as 1 or 0 in a setting named ReadOnly, when one exists. The
        /// top-level Expert setting is never changed. The ReadOnly setting is itself made read-only
        /// only while locked is true. Every other top-level setting passes the flag down its
        /// subtree.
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
                setIntValueOfSetting("ReadOnly", _readOnly ? 1 : 0);

                foreach (Setting setting in settingsList)
                {
                    if (!setting.dictionary["Name"].Equals("Expert"))
                    {
                        if (!setting.dictionary["Name"].Equals("ReadOnly") || locked)
                        {
                            setting.readOnly = _readOnly;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The check runs only when the origin is set (not -1) and both range ends differ from
        /// their unset values, -10000 and 10000; otherwise the result is true. Example: range
        /// "-50;200" with origin 250 gives false, and with origin 100 gives true, while range
        /// "-10000;200" skips the check. A missing origin reads as 0, and a missing range as 0 to
        /// 0.
        /// </summary>
        public bool checkOriginInRange(string originId, string rangeId)
        {
            int rangeMin = (int)getMinValueOfSetting(rangeId);
            int rangeMax = (int)getMaxValueOfSetting(rangeId);

            int origin = getIntValueOfSetting(originId);

            if (origin != -1 && rangeMin != -10000 && rangeMax != 10000)
            {
                if (origin < rangeMin || origin > rangeMax)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces both lists without notifying anyone, and returns false when no setting has that
        /// name.
        /// </summary>
        public bool setValuesOfSetting(string name, List<Object> values, List<Object> descriptions)
        {
            Setting setting = getSettingWithName(name);
            if (setting == null)
            {
                return false;
            }
            setting.dictionary["Fields"] = descriptions;
            setting.dictionary["Values"] = values;
            return true;
        }

        /// <summary>
        /// The readOnly setter consults this to decide whether the ReadOnly setting itself is
        /// locked too.
        /// </summary>
        public bool locked;

        public string settingsName = "";

        /// <summary>
        /// Does nothing until a view controller has attached itself through its settings property.
        /// </summary>
        public void update()
        {
            if (settingsViewController != null)
            {
                settingsViewController.update();
            }
        }

        /// <summary>
        /// The delegate hears of the change before the view controller.
        /// </summary>
        public void settingDidChange(Setting setting)
        {
            if (settingsDelegate != null)
            {
                settingsDelegate.settingDidChange(setting);
            }

            if (settingsViewController != null)
            {
                settingsViewController.settingDidChange(setting);
            }
        }

        /// <summary>
        /// Searches each top-level tree in list order and returns the first case-insensitive match,
        /// hidden settings included.
        /// </summary>
        public Setting getSettingWithName(string name)
        {
            Setting ret = null;
            foreach (Setting setting in settingsList)
            {
                ret = setting.getSettingWithName(name);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }
        /// <summary>
        /// Sets the back-reference that Setting.update uses and that later addSetting calls on this
        /// setting copy into its children.
        /// </summary>
        public void addSetting(Setting setting)
        {
            settingsList.Add(setting);
            setting.settings = this;
        }
        /// <summary>
        /// If settingBefore is not in the list, IndexOf gives -1 and the new setting goes first.
        /// </summary>
        public void addSettingAfter(Setting setting, Setting settingBefore)
        {
            int index = settingsList.IndexOf(settingBefore);
            settingsList.Insert(index + 1, setting);
            setting.settings = this;
        }
        /// <summary>
        /// settingAfter must be in the list, because IndexOf's -1 makes Insert throw.
        /// </summary>
        public void addSettingBefore(Setting setting, Setting settingAfter)
        {
            int index = settingsList.IndexOf(settingAfter);
            settingsList.Insert(index, setting);
            setting.settings = this;
        }
        /// <summary>
        /// Goes through Setting.intValue, so the value is stored as a string and the setting's
        /// listeners and children are updated.
        /// </summary>
        public bool setIntValueOfSetting(string name, int value)
        {
            Setting setting = getSettingWithName(name);
            if (setting == null)
            {
                return false;
            }
            setting.intValue = value;
            return true;
        }

        /// <summary>
        /// A result of 0 means the name was not found, while -1 comes from a found setting with an
        /// empty Value.
        /// </summary>
        public int getIntValueOfSetting(string name)
        {
            Setting setting = getSettingWithName(name);
            if (setting != null)
            {
                return setting.intValue;
            }
            return 0;
        }

        public bool setMinValueOfSetting(string name, double value)
        {
            Setting setting = getSettingWithName(name);
            if (setting == null)
            {
                return false;
            }
            setting.minValue = value;
            return true;
        }

        /// <summary>
        /// Returns 0 for a missing name, and -10000 for a found setting whose Value is empty.
        /// </summary>
        public double getMinValueOfSetting(string name)
        {
            Setting setting = getSettingWithName(name);
            if (setting != null)
            {
                return setting.minValue;
            }
            return 0;
        }

        public bool setMaxValueOfSetting(string name, double value)
        {
            Setting setting = getSettingWithName(name);
            if (setting == null)
            {
                return false;
            }
            setting.maxValue = value;
            return true;
        }

        /// <summary>
        /// Returns 0 for a missing name, and 10000 for a found setting whose Value is empty.
        /// </summary>
        public double getMaxValueOfSetting(string name)
        {
            Setting setting = getSettingWithName(name);
            if (setting != null)
            {
                return setting.maxValue;
            }
            return 0;
        }

        public bool setValueOfSetting(string name, Object value)
        {
            Setting setting = getSettingWithName(name);
            if (setting == null)
            {
                return false;
            }
            setting.value = value;
            return true;
        }

        /// <summary>
        /// A missing name yields a boxed 0 rather than null.
        /// </summary>
        public Object getValueOfSetting(string name)
        {
            Setting setting = getSettingWithName(name);
            if (setting != null)
            {
                return setting.value;
            }
            return 0;
        }

        /// <summary>
        /// Works like the list overload but takes arrays and returns nothing; an unknown name is
        /// ignored.
        /// </summary>
        public void setValuesOfSetting(string name, string[] values, string[] descriptions)
        {
            Setting setting = getSettingWithName(name);
            if (setting != null)
            {
                setting.dictionary["Fields"] = descriptions;
                setting.dictionary["Values"] = values;
            }
        }

        /// <summary>
        /// Includes only non-hidden top-level settings, each with its non-hidden subtree.
        /// </summary>
        public XmlEntry getDescription()
        {
            List<Object> items = new List<Object>();
            foreach (Setting setting in settingsList)
            {
                if (setting.hidden == false) items.Add(setting.getDescription());
            }

            return XmlEntry.getXmlEntryForObject(items, "SettingsList");
        }

        /// <summary>
        /// Entries that are not settings are skipped. Each setting entry's value is written by
        /// name, and each of its children is loaded as a nested array. The first failure returns
        /// false, with earlier values already written. Every nested call that succeeds also calls
        /// settingsDidLoad, so the delegate can hear it more than once per load.
        /// </summary>
        public bool loadFromXmlDescription(XmlEntry xmlDescription)
        {
            if (xmlDescription.type != XmlEntry.XML_TYPE.XML_TYPE_ARRAY)
            {
                return false;
            }

            foreach (XmlEntry xmlSettingDescription in xmlDescription.children)
            {
                if (xmlSettingDescription.type == XmlEntry.XML_TYPE.XML_TYPE_SETTING)
                {
                    if (!setValueOfSetting(xmlSettingDescription.name, xmlSettingDescription.value))
                    {
                        return false;
                    }

                    foreach (XmlEntry xmlDataDescription in xmlSettingDescription.children)
                    {
                        if (!loadFromXmlDescription(xmlDataDescription))
                        {
                            return false;
                        }
                    }
                }
            }

            if (settingsDelegate != null)
            {
                settingsDelegate.settingsDidLoad();
            }
            return true;
        }

        /// <summary>
        /// settingsDelegate and settingsViewController stay null until assigned.
        /// </summary>
        public Settings()
        {
            settingsList = new List<Setting>();
        }
    }
}

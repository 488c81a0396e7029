/*
 * Wraps one editable element value together with an enable flag. Assigning through value, or
 * through defaultValue and values on the array variant, sets enable, so every option a module's
 * setup writes counts as enabled. The parameterless constructors write the backing fields directly
 * and leave enable false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace editor
{
    public class ElementIntOption
    {
        public bool enable;
        private int _value;
        public int value
        {
            get { return _value; }
            set
            {
                _value = value;
                enable = true;
            }
        }

        /// <summary>
        /// Goes through the setter, so enable is true even when the value is 0.
        /// </summary>
        public ElementIntOption(int value)
        {
            this.value = value;
        }
        public ElementIntOption()
        {
            // Writes the field rather than the property, so a default-built option stays disabled
            // until something assigns value.
            _value = 0;
            enable = false;
        }
    }

    public class ElementStringOption
    {
        public bool enable;
        private string _value;
        public string value
        {
            get { return _value; }
            set
            {
                _value = value;
                enable = true;
            }
        }

        /// <summary>
        /// Like the int variant, assigning through the property here marks the option enabled.
        /// </summary>
        public ElementStringOption(string value)
        {
            this.value = value;
        }
        public ElementStringOption()
        {
            _value = "";
            enable = false;
        }
    }

    public class ElementSettingOption
    {
        public bool enable;
        private Setting _value;
        public Setting value
        {
            get { return _value; }
            set
            {
                _value = value;
                enable = true;
            }
        }

        public ElementSettingOption(Setting value)
        {
            this.value = value;
        }
        public ElementSettingOption()
        {
            _value = null;
            enable = false;
        }
    }

    public class ElementArrayOption
    {
        public bool enable;
        private object _defaultValue;
        private List<object> _values;
        public object defaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                enable = true;
            }
        }
        public List<object> values
        {
            get { return _values; }
            set
            {
                _values = value;
                enable = true;
            }
        }

        /// <summary>
        /// Both arguments go through their setters, so this constructor always yields an enabled
        /// option.
        /// </summary>
        public ElementArrayOption(List<object> values, object defaultValue)
        {
            this.values = values;
            this.defaultValue = defaultValue;
        }
        public ElementArrayOption()
        {
            // Starts with an empty list and leaves the option disabled.
            _values = new List<object>();
            _defaultValue = "";
            enable = false;
        }
    }
}

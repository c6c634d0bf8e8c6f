/*
 * Plain holder for one property as shown in a property list. It keeps the property's reflected
 * name and type, the label, grouping and help text shown for it, its value, the flags that govern
 * editing, a sort position and an optional converter. Setters store their argument as given, with
 * no validation or change notification. Value is never checked against the stored value type.
 */
using System;
using System.ComponentModel;

namespace PropertyItems
{
    internal class PropertyItem
    {
        public string GetPropertyName()
        {
            return this.propertyName;
        }

        public void SetPropertyName(string value)
        {
            this.propertyName = value;
        }

        public string GetCategory()
        {
            return this.category;
        }

        public void SetCategory(string value)
        {
            this.category = value;
        }

        public bool GetReadOnly()
        {
            return this.readOnly;
        }

        public void SetReadOnly(bool value)
        {
            this.readOnly = value;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string GetDescription()
        {
            return this.description;
        }

        public void SetDescription(string value)
        {
            this.description = value;
        }

        public Type GetValueType()
        {
            return this.valueType;
        }

        public void SetValueType(Type value)
        {
            this.valueType = value;
        }

        public bool GetEnabled()
        {
            return this.enabled;
        }

        public void SetEnabled(bool value)
        {
            this.enabled = value;
        }

        /// <summary>
        /// Virtual so that a subclass can supply its own converter; it is null unless it is set.
        /// </summary>
        public virtual TypeConverter Converter
        {
            get
            {
                return this.converter;
            }
            set
            {
                this.converter = value;
            }
        }

        public void SetSortOrder(int value)
        {
            this.sortOrder = value;
        }

        public int GetSortOrder()
        {
            return this.sortOrder;
        }

        /// <summary>
        /// Text fields start empty, read-only starts true and enabled starts true, while Value, the
        /// value type and the converter stay null and the sort order stays 0; callers must clear
        /// read-only explicitly to allow editing.
        /// </summary>
        public PropertyItem()
        {
            this.propertyName = "";
            this.category = "";
            this.name = "";
            this.readOnly = true;
            this.description = "";
            this.enabled = true;
        }

        private string propertyName;

        private string category;

        private string name;

        private bool readOnly;

        private string description;

        private object value;

        private Type valueType;

        private bool enabled;

        private TypeConverter converter;

        private int sortOrder;
    }
}

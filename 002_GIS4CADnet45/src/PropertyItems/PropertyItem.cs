using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PropertyItems
{
    internal class PropertyItem
    {
        [SpecialName]
        public string GetPropertyName()
        {
            return this.propertyName;
        }

        [SpecialName]
        public void SetPropertyName(string value)
        {
            this.propertyName = value;
        }

        [SpecialName]
        public string GetCategory()
        {
            return this.category;
        }

        [SpecialName]
        public void SetCategory(string value)
        {
            this.category = value;
        }

        [SpecialName]
        public bool GetReadOnly()
        {
            return this.readOnly;
        }

        [SpecialName]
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

        [SpecialName]
        public string GetDescription()
        {
            return this.description;
        }

        [SpecialName]
        public void SetDescription(string value)
        {
            this.description = value;
        }

        [SpecialName]
        public Type GetValueType()
        {
            return this.valueType;
        }

        [SpecialName]
        public void SetValueType(Type value)
        {
            this.valueType = value;
        }

        [SpecialName]
        public bool GetEnabled()
        {
            return this.enabled;
        }

        [SpecialName]
        public void SetEnabled(bool value)
        {
            this.enabled = value;
        }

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

        [SpecialName]
        public void SetSortOrder(int value)
        {
            this.sortOrder = value;
        }

        [SpecialName]
        public int GetSortOrder()
        {
            return this.sortOrder;
        }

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

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PropertyItems
{
    internal class PropertyItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetPropertyName()
        {
            return this.propertyName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPropertyName(string value)
        {
            this.propertyName = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetCategory()
        {
            return this.category;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetCategory(string value)
        {
            this.category = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetReadOnly()
        {
            return this.readOnly;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetReadOnly(bool value)
        {
            this.readOnly = value;
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.name = value;
            }
        }

        public object Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.value = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetDescription()
        {
            return this.description;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetDescription(string value)
        {
            this.description = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public Type GetValueType()
        {
            return this.valueType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetValueType(Type value)
        {
            this.valueType = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool GetEnabled()
        {
            return this.enabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetEnabled(bool value)
        {
            this.enabled = value;
        }

        public virtual TypeConverter Converter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.converter;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.converter = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetSortOrder(int value)
        {
            this.sortOrder = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int GetSortOrder()
        {
            return this.sortOrder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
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

// The XData editor's grid object: one property per PropertyItem, named by its RegApp, written back to the entity's XData.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using DynamicCompilation;
using EntityDataAccess;
using PropertyItems;

namespace EntityProperties
{
    internal class EntityPropertySet : ICustomTypeDescriptor
    {
        /// <summary>
        /// GetProperties hands out the descriptors in the order the items were added.
        /// </summary>
        private readonly List<PropertyItem> items = new List<PropertyItem>();
        /// <summary>
        /// Set through SetEntity; SetValue writes XData to this entity's ObjectId, so it has to be
        /// set before any value is edited in the grid.
        /// </summary>
        private Entity entity;

        // The object the items were read from (the class compiled from the entity's XData).
        public object Model { get; set; }

        // Sets the entity whose XData the items edit.
        public void SetEntity(Entity value)
        {
            entity = value;
        }

        public void Add(PropertyItem item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Builds a fresh descriptor for each item on every call. The attribute filter is ignored,
        /// so a grid asking with attributes still gets every item.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var descriptors = new List<PropertyDescriptor>();
            foreach (PropertyItem item in items)
            {
                descriptors.Add(new ItemDescriptor(this, item));
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties() { return GetProperties(null); }
        /// <summary>
        /// The other ICustomTypeDescriptor members defer to the default TypeDescriptor lookups,
        /// where true skips this custom descriptor to avoid recursion, or report no events and no
        /// default member.
        /// </summary>
        public System.ComponentModel.AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        /// <summary>
        /// Every descriptor is owned by this set, so GetValue and SetValue receive it as their
        /// component.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        private class ItemDescriptor : PropertyDescriptor
        {
            private readonly EntityPropertySet owner;
            private readonly PropertyItem item;

            /// <summary>
            /// The descriptor's Name is the item's property name, used as the key both on the model
            /// object and as the XData name in SetValue; the grid shows item.Name instead.
            /// </summary>
            public ItemDescriptor(EntityPropertySet owner, PropertyItem item) : base(item.GetPropertyName(), null)
            {
                this.owner = owner;
                this.item = item;
            }

            public override string DisplayName { get { return item.Name; } }
            public override string Category { get { return item.GetCategory(); } }
            public override string Description { get { return item.GetDescription(); } }
            public override bool IsReadOnly { get { return item.GetReadOnly(); } }
            public override Type PropertyType { get { return item.GetValueType(); } }
            public override Type ComponentType { get { return typeof(EntityPropertySet); } }
            /// <summary>
            /// Falls back to the default converter for the value type when the item has none.
            /// </summary>
            public override TypeConverter Converter { get { return item.Converter ?? base.Converter; } }

            public override object GetValue(object component)
            {
                return item.Value;
            }

            /// <summary>
            /// Writes an edit to three places in order: the item, the model object's property of
            /// the same name, and then the entity's XData under that name. Only after that does it
            /// raise ValueChanged for listeners such as the grid.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                item.Value = value;
                DynamicTypeBuilder.SetPropertyValue(owner.Model, Name, value);
                owner.entity.Id.SetXDataValue(Name, value);
                OnValueChanged(component, EventArgs.Empty);
            }

            /// <summary>
            /// Values cannot be reset to a default and are never marked for serialization.
            /// </summary>
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }
        }
    }
}

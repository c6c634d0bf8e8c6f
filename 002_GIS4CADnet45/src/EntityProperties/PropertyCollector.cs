/*
 * Builds an EntityPropertySet for an entity by reading the public properties of a data object
 * through reflection and turning each browsable one into a PropertyItem. Each property's
 * component-model attributes supply the item's category, description, display name and read-only
 * state. The data object is kept as the set's Model, next to the entity, so edited items can be
 * related back to it.
 */
using PropertyItems;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace EntityProperties
{
    internal class PropertyCollector
    {
        /// <summary>
        /// Each item's Value is the property value read at the time of this call.
        /// </summary>
        public static EntityPropertySet CollectEntityProperties(Entity entity, object data)
        {
            EntityPropertySet propertySet = new EntityPropertySet();
            propertySet.SetEntity(entity);
            propertySet.Model = data;
            foreach (System.Reflection.PropertyInfo propertyInfo in data.GetType().GetProperties())
            {
                string text = propertyInfo.Name;
                object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(BrowsableAttribute), false);
                // A property is skipped only when it carries [Browsable(false)]; a property with
                // no BrowsableAttribute is included, which matches the property grid's default.
                if (customAttributes.Length == 0 || (customAttributes[0] as BrowsableAttribute).Browsable)
                {
                    object obj = propertyInfo.GetValue(data, null);
                    PropertyItem item = new PropertyItem();
                    // PropertyName keeps the reflected name even when a DisplayNameAttribute later
                    // replaces Name, so the item can still be matched to its property by name.
                    item.SetPropertyName(text);
                    item.Name = text;
                    item.SetValueType(propertyInfo.PropertyType);
                    item.SetEnabled(true);
                    item.Value = obj;
                    object[] customAttributes2 = propertyInfo.GetCustomAttributes(typeof(CategoryAttribute), false);
                    if (customAttributes2.Length != 0)
                    {
                        item.SetCategory((customAttributes2[0] as CategoryAttribute).Category);
                    }
                    customAttributes2 = propertyInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (customAttributes2.Length != 0)
                    {
                        item.SetDescription((customAttributes2[0] as DescriptionAttribute).Description);
                    }
                    customAttributes2 = propertyInfo.GetCustomAttributes(typeof(DisplayNameAttribute), false);
                    if (customAttributes2.Length != 0)
                    {
                        item.Name = (customAttributes2[0] as DisplayNameAttribute).DisplayName;
                    }
                    // Without a ReadOnlyAttribute the item is editable; this overrides
                    // PropertyItem's own constructor default, which is read-only.
                    customAttributes2 = propertyInfo.GetCustomAttributes(typeof(ReadOnlyAttribute), false);
                    if (customAttributes2.Length != 0)
                    {
                        item.SetReadOnly((customAttributes2[0] as ReadOnlyAttribute).IsReadOnly);
                    }
                    else
                    {
                        item.SetReadOnly(false);
                    }
                    propertySet.Add(item);
                }
            }
            return propertySet;
        }
    }
}

using PropertyItems;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;

namespace EntityProperties
{
    internal class PropertyCollector
    {
        public static EntityPropertySet CollectEntityProperties(Entity entity, object data)
        {
            EntityPropertySet propertySet = new EntityPropertySet();
            propertySet.SetEntity(entity);
            propertySet.Model = data;
            foreach (System.Reflection.PropertyInfo propertyInfo in data.GetType().GetProperties())
            {
                string text = propertyInfo.Name;
                PropertyItem item = null;
                System.Reflection.MemberInfo memberInfo = propertyInfo;
                object[] customAttributes = memberInfo.GetCustomAttributes(typeof(BrowsableAttribute), false);
                if (customAttributes.Length == 0 || (customAttributes[0] as BrowsableAttribute).Browsable)
                {
                    object obj = propertyInfo.GetValue(data, null);
                    PropertyItem newItem = new PropertyItem();
                    newItem.SetPropertyName(text);
                    newItem.Name = text;
                    newItem.SetValueType(propertyInfo.PropertyType);
                    newItem.SetEnabled(true);
                    newItem.Value = obj;
                    item = newItem;
                    object[] customAttributes2 = memberInfo.GetCustomAttributes(typeof(CategoryAttribute), false);
                    if (customAttributes2.Length != 0)
                    {
                        item.SetCategory((customAttributes2[0] as CategoryAttribute).Category);
                    }
                    customAttributes2 = memberInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (customAttributes2.Length != 0)
                    {
                        item.SetDescription((customAttributes2[0] as DescriptionAttribute).Description);
                    }
                    customAttributes2 = memberInfo.GetCustomAttributes(typeof(DisplayNameAttribute), false);
                    if (customAttributes2.Length != 0)
                    {
                        item.Name = (customAttributes2[0] as DisplayNameAttribute).DisplayName;
                    }
                    customAttributes2 = memberInfo.GetCustomAttributes(typeof(ReadOnlyAttribute), false);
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

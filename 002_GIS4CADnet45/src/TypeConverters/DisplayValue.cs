// Base of the values that ValueTypeConverter shows in the property grid.
namespace TypeConverters
{
    internal class DisplayValue
    {
        // The text the property grid shows for the value.
        public virtual string GetDisplayText()
        {
            // Falls back to ToString, so overriding ToString alone changes the shown text.
            return ToString();
        }
    }
}

// Base of the values that ValueTypeConverter shows in the property grid.
namespace aPtH986fbcCFQB5oDIQ
{
    internal class vHDhYB60BDqUVYyZ6iZ
    {
        // The text the property grid shows for the value.
        public virtual string o4gwruLMdu()
        {
            return ToString();
        }
    }
}

/*
 * Reads a property or calls a method by name on a late-bound object through Type.InvokeMember, so
 * callers need no compiled interop type for that member.
 */
using System.Reflection;

namespace ReflectionExtensions
{
    // Late-bound access to AutoCAD's COM objects.
    internal static class ObjectExtensions
    {
        public static object GetPropertyValue(object comObject, string propertyName)
        {
            return comObject.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, comObject, null);
        }

        /// <summary>
        /// args are matched to the method's parameters by position; null passes no arguments.
        /// </summary>
        public static object InvokeMethod(object comObject, string methodName, object[] args)
        {
            return comObject.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, comObject, args);
        }
    }
}

/*
 * Defines an enumeration with None as the zero default and Window as an explicit value.
 */
namespace App.Views {
    internal enum DisplayMode {
        None = 0x00000000,
        /// <summary>
        /// Window is set to 3, so no member has the values 1 or 2.
        /// </summary>
        Window = 0x00000003,
    }
}

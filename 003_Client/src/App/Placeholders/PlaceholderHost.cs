
/*
 * Holds a static Initialize method with an empty body, so calling it has no effect.
 */
namespace App.Placeholders {
    internal class PlaceholderHost {
        internal static void Initialize() { }
    }
}

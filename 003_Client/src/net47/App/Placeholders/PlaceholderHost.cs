using System.Runtime.CompilerServices;

namespace App.Placeholders {
    internal class PlaceholderHost {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize() { }
    }
}

/*
 * Defines an enumeration whose only member, None, is zero and thus the default value.
 */
namespace App.Loading {
    internal enum LoadState {
        None = 0x00000000
    }
}

/*
 * Defines an enumeration whose only member, None, is zero and thus the default value.
 */
namespace App.Statuses {
    internal enum OperationStatus {
        None = 0x00000000
    }
}

// Stand-in for the Windows API Code Pack's CommonFileDialogResult.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }
}

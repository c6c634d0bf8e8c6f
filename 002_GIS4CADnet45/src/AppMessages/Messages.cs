// Messenger tokens of the coordinate-transformation dialogs.
namespace AppMessages
{
    internal static class Messages
    {
        // Carries the height the scheme editor's window takes for its view model.
        internal const string DialogHeightToken = "DialogHeightToken";
    }
}

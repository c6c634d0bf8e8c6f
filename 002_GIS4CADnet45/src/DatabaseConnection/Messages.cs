// Messenger tokens of the database connection dialog.
namespace DatabaseConnection
{
    internal static class Messages
    {
        // Carries the password that the view model restored to the dialog's PasswordBox.
        internal const string UpdatePWDEvent = "UpdatePWDEvent";
    }
}

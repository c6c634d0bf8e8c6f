// Texts of the database connection dialog's code-behind.
namespace ServerLogin
{
    internal static class LocalizationUtility
    {
        internal const string EnterText = "请输入密码";
    }
}

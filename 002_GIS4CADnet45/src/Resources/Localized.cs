// Texts of the database connection dialog.
namespace Resources
{
    /// <summary>
    /// Chinese prompts for the server, user name, password, database and schema inputs, plus the
    /// text for a successful connection test.
    /// </summary>
    internal static class Localized
    {
        internal const string IPAddress1 = "127.0.0.1";

        internal const string PleaseInputIP = "请输入服务器地址";

        internal const string PleaseInputUserName = "请输入用户名";

        internal const string PleaseInputPwd = "请输入密码";

        internal const string PleaseInputName = "请输入数据库名";

        internal const string PleaseInputSchemaName = "请输入模式名";

        internal const string TestConnectSuccess = "连接成功";
    }
}

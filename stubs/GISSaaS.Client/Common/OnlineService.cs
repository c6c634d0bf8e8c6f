// Stand-in for the vendor's online service (accounts, e-mailed codes, sessions, orders): in memory for the run, no network.
// Nothing pays an order and nothing makes a user VIP, except the test-only members below.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Newtonsoft.Json;

namespace GISSaaS.Client.Common
{
    public static class OnlineService
    {
        private class Account
        {
            public string UserName;
            public string Company;
            public string Email;
            public string Password;
            public string MachineCode;
            public DateTime? VIPExpireDate;
        }

        private class Order
        {
            public string OutOrderSn;
            public string Status;
        }

        private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Order> Orders = new Dictionary<string, Order>();
        private static readonly Random CodeRandom = new Random();
        private static readonly int[] Months = { 1, 3, 6, 12 };
        private static readonly int[] Prices = { 3000, 8000, 15000, 28000 };

        /// <summary>Test only: every e-mail the service sent in this run, as (address, code).</summary>
        public static readonly List<KeyValuePair<string, string>> MailOutbox = new List<KeyValuePair<string, string>>();

        /// <summary>Test only, never called by the plug-in: makes the account VIP until the given date (which may lie in the past).</summary>
        public static void SetVIPExpireDate(string email, DateTime expireDate)
        {
            Accounts[email].VIPExpireDate = expireDate;
        }

        internal static JsonResponse Post(string data, string url, string action, string token)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(data ?? string.Empty);
            if (url == ClientContext.UserURL && action == "SendValideCode")
                return SendCode(form["email"], false);
            if (url == ClientContext.UserURL && action == "Register")
                return Register(form);
            if (url == ClientContext.PasswordURL && action == "SendCode")
                return SendCode(form["Email"], true);
            if (url == ClientContext.PasswordURL && action == "ResetPassword")
                return ResetPassword(form["Email"], form["Password"], form["ValideCode"]);

            Account account = GetAccount(token);
            if (account == null)
                return Answer(false, "请先登录", null);
            if (url == ClientContext.PasswordURL && action == "HasLogined")
                return ChangePassword(account, form["oldpsw"], form["newpsw"]);
            if (url == ClientContext.LogoutURL)
            {
                Sessions.Remove(token);
                return Answer(true, "已退出登录", null);
            }
            if (url == ClientContext.MemberRechargeURL)
                return CreateOrder(form["coin_total"]);
            return Answer(false, "不支持的请求", null);
        }

        internal static string SignIn(string email, string password)
        {
            Account account;
            if (email == null || !Accounts.TryGetValue(email, out account) || account.Password != password)
                return null;
            account.MachineCode = MachineInfo.MachineCode;
            string token = Guid.NewGuid().ToString("N");
            Sessions[token] = account.Email;
            return token;
        }

        internal static UserModel GetUser(string token)
        {
            Account account = GetAccount(token);
            if (account == null)
                return null;
            return new UserModel
            {
                UserName = account.UserName,
                Company = account.Company,
                Email = account.Email,
                GIS4CADMachineCode = account.MachineCode,
                GIS4CADVIPExpireDate = account.VIPExpireDate
            };
        }

        internal static bool IsSignedInElsewhere(string token)
        {
            Account account = GetAccount(token);
            return account == null || account.MachineCode != MachineInfo.MachineCode;
        }

        internal static List<ConvertCoinPrice> PriceList()
        {
            List<ConvertCoinPrice> list = new List<ConvertCoinPrice>();
            foreach (string product in new[] { null, ProductName.GIS4CAD.ToString() })
            {
                for (int i = 0; i < Months.Length; i++)
                {
                    list.Add(new ConvertCoinPrice { ProductName = product, Month = Months[i], Price = Prices[i] });
                }
            }
            return list;
        }

        internal static bool IsOrderPaid(string orderSn, string outOrderSn)
        {
            Order order;
            return orderSn != null && Orders.TryGetValue(orderSn, out order) && order.OutOrderSn == outOrderSn && order.Status == "paid";
        }

        private static Account GetAccount(string token)
        {
            string email;
            return token != null && Sessions.TryGetValue(token, out email) ? Accounts[email] : null;
        }

        private static JsonResponse Answer(bool success, string message, object data)
        {
            return new JsonResponse { success = success, message = message, data = data };
        }

        private static JsonResponse SendCode(string email, bool forRegisteredAccount)
        {
            if (!ClientCommon.IsEmail(email))
                return Answer(false, "邮箱格式不正确", null);
            if (Accounts.ContainsKey(email) != forRegisteredAccount)
                return Answer(false, forRegisteredAccount ? "该邮箱尚未注册" : "该邮箱已注册", null);
            string code = CodeRandom.Next(100000, 1000000).ToString();
            Codes[email] = code;
            MailOutbox.Add(new KeyValuePair<string, string>(email, code));
            return Answer(true, "验证码已发送", null);
        }

        private static bool TakeCode(string email, string code)
        {
            string sent;
            if (email == null || !Codes.TryGetValue(email, out sent) || sent != code)
                return false;
            Codes.Remove(email);
            return true;
        }

        private static JsonResponse Register(NameValueCollection form)
        {
            string email = form["email"];
            if (!TakeCode(email, form["valideCode"]))
                return Answer(false, "验证码不正确", null);
            if (Accounts.ContainsKey(email))
                return Answer(false, "该邮箱已注册", null);
            Accounts[email] = new Account { UserName = form["userName"], Company = form["company"], Email = email, Password = form["password"] };
            return Answer(true, "注册成功", null);
        }

        private static JsonResponse ResetPassword(string email, string password, string code)
        {
            if (!TakeCode(email, code) || !Accounts.ContainsKey(email))
                return Answer(false, "验证码不正确", null);
            Accounts[email].Password = password;
            return Answer(true, "密码已重置", null);
        }

        private static JsonResponse ChangePassword(Account account, string oldPassword, string newPassword)
        {
            if (account.Password != oldPassword)
                return Answer(false, "原密码不正确", null);
            account.Password = newPassword;
            return Answer(true, "密码已修改", null);
        }

        private static JsonResponse CreateOrder(string coinTotal)
        {
            string orderSn = "GS" + (Orders.Count + 1).ToString("D8");
            Order order = new Order { OutOrderSn = Guid.NewGuid().ToString("N"), Status = "unpaid" };
            Orders[orderSn] = order;
            QRCodeModel qr = new QRCodeModel { order_sn = orderSn, out_order_sn = order.OutOrderSn, qr = "GISSaaS:" + orderSn, pay_price = coinTotal };
            return Answer(true, null, JsonConvert.SerializeObject(new JsonResponseQR { code = "0000", msg = "操作成功", data = qr }));
        }
    }
}

// Stand-in for the vendor's GISSaaS.Client.Common data classes: the user and the online service's answers.
using System;

namespace GISSaaS.Client.Common
{
    public class UserModel
    {
        /// <summary>The credentials remembered for the run (e-mail and password hash).</summary>
        public static UserModel Default { get; set; } = new UserModel();

        public string UserName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Password2 { get; set; }
        public string ValideCode { get; set; }
        public string GIS4CADMachineCode { get; set; }
        public DateTime? GIS4CADVIPExpireDate { get; set; }
    }

    public class JsonResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }

    public class JsonResponseQR
    {
        public string code { get; set; }
        public string msg { get; set; }
        public QRCodeModel data { get; set; }
    }

    public class QRCodeModel
    {
        public string order_sn { get; set; }
        public string out_order_sn { get; set; }
        public string qr { get; set; }
        public string pay_price { get; set; }
    }

    public class ConvertCoinPrice
    {
        public string ProductName { get; set; }
        public int? Month { get; set; }
        /// <summary>Price in fen.</summary>
        public int Price { get; set; }
    }
}

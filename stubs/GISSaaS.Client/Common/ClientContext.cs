// Stand-in for the vendor's GISSaaS.Client.Common.ClientContext: the session token and the names of the service's endpoints (in memory, no addresses).
using System.IO;

namespace GISSaaS.Client.Common
{
    public static class ClientContext
    {
        public static string TokenID { get; set; }

        public static readonly string MapName = "GIS4CAD";
        public static readonly string UserURL = "User";
        public static readonly string PasswordURL = "Password";
        public static readonly string LogoutURL = "Logout";
        public static readonly string MemberRechargeURL = "MemberRecharge";

        /// <summary>The map downloader's exe, relative to the folder above the plug-in's folder.</summary>
        public static readonly string MapDownloaderPathName = Path.DirectorySeparatorChar + Path.Combine("MapDownloader", "MapDownloader.exe");
    }
}

// Stand-in for the vendor's GISSaaS.Client.Common.MachineInfo: this machine's code, derived from its name and processor count.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GISSaaS.Client.Common
{
    public static class MachineInfo
    {
        public static string MachineCode
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount));
                    return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty);
                }
            }
        }
    }
}

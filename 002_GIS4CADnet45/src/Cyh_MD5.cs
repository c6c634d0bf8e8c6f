using System.Security.Cryptography;
using System.Text;

// The password hash sent to the online service (sign-in, password reset and change): MD5 of the UTF-8 text as lower-case hex.
internal static class Cyh_MD5
{
    public static string HashEncrypt(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            StringBuilder hex = new StringBuilder();
            foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }
    }
}

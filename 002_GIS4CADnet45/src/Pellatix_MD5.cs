// The password hash of registration: the same as Cyh_MD5, or a registered user could never sign in.
internal static class Pellatix_MD5
{
    public static string HashEncrypt(string text)
    {
        return Cyh_MD5.HashEncrypt(text);
    }
}

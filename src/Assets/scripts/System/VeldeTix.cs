using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The save's cipher: a value is written in binary form (BinaryWriter), encrypted (AES) and kept as base64.
/// The same text always gives the same cipher text, so that the encrypted key names can be found again.
/// </summary>
public static class VeldeTix
{
    private const string PASS_PHRASE = "VeldeTix-MoshiSave";

    private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes(PASS_PHRASE));
    private static readonly byte[] _iv = MD5.HashData(Encoding.UTF8.GetBytes(PASS_PHRASE));

    public static string BinaryFormartEncrypt(string plainText)
    {
        byte[] serialized;
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(plainText);
            }
            serialized = stream.ToArray();
        }

        using (Aes aes = Aes.Create())
        {
            aes.Key = _key;
            return Convert.ToBase64String(aes.EncryptCbc(serialized, _iv));
        }
    }

    public static string BinaryFormartDecrypt(string encryptedText)
    {
        byte[] serialized;
        using (Aes aes = Aes.Create())
        {
            aes.Key = _key;
            serialized = aes.DecryptCbc(Convert.FromBase64String(encryptedText), _iv);
        }

        using (BinaryReader reader = new BinaryReader(new MemoryStream(serialized), Encoding.UTF8))
        {
            return reader.ReadString();
        }
    }
}

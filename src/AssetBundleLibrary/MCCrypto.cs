using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's config files and hashes. A config ships either as plain text, read as it is,
/// or XOR-encrypted in binary form, decrypted on reading.
/// </summary>
public class MCCrypto
{
    private static readonly byte[] XOR_KEY = Encoding.UTF8.GetBytes("MCCrypto-MoshiConfigs");

    public static string ReadConfigFile(TextAsset configFile)
    {
        if (IsPlainText(configFile.bytes))
        {
            return configFile.text;
        }
        return ReadBinaryXorEncryptedFile(configFile.bytes);
    }

    public static string ReadBinaryXorEncryptedFile(byte[] encryptedBytes)
    {
        byte[] decryptedBytes = new byte[encryptedBytes.Length];
        for (int i = 0; i < encryptedBytes.Length; i++)
        {
            decryptedBytes[i] = (byte)(encryptedBytes[i] ^ XOR_KEY[i % XOR_KEY.Length]);
        }
        return Encoding.UTF8.GetString(decryptedBytes);
    }

    /// <summary>
    /// Encrypts the text with the save's cipher (as the save data is kept).
    /// </summary>
    public static string BinaryFormartEncrypt(string plainText)
    {
        return VeldeTix.BinaryFormartEncrypt(plainText);
    }

    /// <summary>
    /// The MD5 hash of the text's UTF-8 bytes, as lowercase hex.
    /// </summary>
    public static string CreateMD5(string input)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString();
    }

    // A plain config is text: valid UTF-8 without control characters other than tabs and line breaks.
    // The XOR-encrypted form is binary.
    private static bool IsPlainText(byte[] bytes)
    {
        string text;
        try
        {
            text = new UTF8Encoding(false, true).GetString(bytes);
        }
        catch (DecoderFallbackException)
        {
            return false;
        }

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsControl(c) && c != '\t' && c != '\r' && c != '\n')
            {
                return false;
            }
        }
        return true;
    }
}

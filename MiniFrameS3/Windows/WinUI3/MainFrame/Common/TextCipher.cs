using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MiniFrameS3.Windows.WinUI3.MainFrame.Common
{
  ///<summary>Symmetric text cipher: AES-256 (CBC) with a key derived from the key text, result in Base64</summary>
  public static class TextCipher
  {
    private const int saltSize = 16;
    private const int iterations = 10000;

    /// <summary>
    /// ENCODE TEXT: salt + IV + cipher text, Base64
    /// </summary>
    public static string SecurityEncode(string text, string key)
    {
      byte[] salt = RandomNumberGenerator.GetBytes(saltSize);

      using (Aes aes = CreateAes(key, salt))
      {
        aes.GenerateIV();
        byte[] plain = Encoding.UTF8.GetBytes(text);
        byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);

        using (MemoryStream ms = new MemoryStream())
        {
          ms.Write(salt);
          ms.Write(aes.IV);
          ms.Write(cipher);
          return Convert.ToBase64String(ms.ToArray());
        }
      }
    } //SecurityEncode

    /// <summary>
    /// DECODE TEXT written by SecurityEncode; a wrong key or damaged text throws
    /// </summary>
    public static string SecurityDecode(string text, string key)
    {
      byte[] data = Convert.FromBase64String(text);
      byte[] salt = data[..saltSize];

      using (Aes aes = CreateAes(key, salt))
      {
        aes.IV = data[saltSize..(saltSize + 16)];
        byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, saltSize + 16, data.Length - saltSize - 16);
        return Encoding.UTF8.GetString(plain);
      }
    } //SecurityDecode

    private static Aes CreateAes(string key, byte[] salt)
    {
      Aes aes = Aes.Create();
      aes.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key), salt, iterations, HashAlgorithmName.SHA256, 32);
      return aes;
    } //CreateAes
  } //TextCipher
} //namespace

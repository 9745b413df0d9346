/*
 * Encrypts a string with AES under a key and IV derived from a password, and returns Base64 text;
 * decryption reverses this. Both the key and the IV are hashes of the password's UTF-8 bytes, so
 * the same text and password always give the same output.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mivotix.Security
{
	/// <summary>
	/// パスワードによる文字列の暗号化(AES)とBase64化。
	/// 違うパスワードで復号すると例外にならず別の文字列（空文字列）を返す
	/// </summary>
	public static class PasswordEncoder
	{
		private static Aes CreateAes(string password)
		{
			Aes aes = Aes.Create();
			byte[] pw = Encoding.UTF8.GetBytes(password ?? "");
			// SHA-256 yields 32 bytes, an AES-256 key; MD5 yields the 16 bytes of the IV.
			using(SHA256 sha = SHA256.Create()) aes.Key = sha.ComputeHash(pw);
			using(MD5 md5 = MD5.Create()) aes.IV = md5.ComputeHash(pw);
			return aes;
		}

		public static string StrEncryptBase64(string text, string password)
		{
			using(Aes aes = CreateAes(password))
			using(ICryptoTransform enc = aes.CreateEncryptor())
			{
				byte[] data = Encoding.UTF8.GetBytes(text ?? "");
				return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
			}
		}

		public static string StrDecryptBase64(string text, string password)
		{
			try
			{
				using(Aes aes = CreateAes(password))
				using(ICryptoTransform dec = aes.CreateDecryptor())
				{
					byte[] data = Convert.FromBase64String(text ?? "");
					return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
				}
			}
			catch(Exception)
			{
				// Bad Base64 and failed padding also land here, so "" cannot be told apart from an
				// encrypted empty string.
				return "";
			}
		}
	}
}

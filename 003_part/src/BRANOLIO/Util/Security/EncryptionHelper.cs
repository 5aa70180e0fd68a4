using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace BRANOLIO.Util.Security
{
	/// <summary>
	/// Hashes, random keys and symmetric encryption for the backend and the local storage.
	/// </summary>
	public static class EncryptionHelper
	{
		private const string KeyCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		/// <summary>
		/// SHA-256 of the UTF-8 text, as 64 lower-case hex digits.
		/// </summary>
		public static string SHA256String(string text)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}

		/// <summary>
		/// SHA-1 of the UTF-8 text, as 40 lower-case hex digits.
		/// </summary>
		public static string SHA1String(string text)
		{
			using (SHA1 sha = SHA1.Create())
			{
				return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}

		/// <summary>
		/// A random key of the given number of letters and digits.
		/// </summary>
		public static string GenerateKey(int length)
		{
			byte[] bytes = new byte[length];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			char[] key = new char[length];
			for (int i = 0; i < length; i++)
			{
				key[i] = KeyCharacters[bytes[i] % KeyCharacters.Length];
			}
			return new string(key);
		}

		/// <summary>
		/// Encrypts or decrypts the whole data with the cipher, keyed with key and iv.
		/// </summary>
		public static byte[] SymmetricEncryption(IBufferedCipher cipher, byte[] data, byte[] key, byte[] iv, bool forEncryption)
		{
			cipher.Init(forEncryption, new ParametersWithIV(new KeyParameter(key), iv));
			return cipher.DoFinal(data);
		}

		private static string ToHex(byte[] hash)
		{
			return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
		}
	}
}

// Stand-in for the maker's BrariVan.Utility.Encryption library, written from its callers in src/:
// AES with a random IV, Base64 text.
namespace BrariVan.Utility.Encryption {
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;

	public static class ComponentEncryption {
		private static readonly byte[] Salt = Encoding.UTF8.GetBytes("BrariVan.Component");

		private static Aes CreateAes() {
			Aes aes = Aes.Create();
			using(Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes("BrariVan.Utility.Encryption.ComponentEncryption", Salt, 1000)) {
				aes.Key = derive.GetBytes(32);
			}
			return aes;
		}

		/// <summary>
		/// Encrypts a configuration value; an empty or null value stays as it is.
		/// </summary>
		public static string EncryptData(string data) {
			if(String.IsNullOrEmpty(data)) {
				return data;
			}
			using(Aes aes = CreateAes())
			using(MemoryStream stream = new MemoryStream()) {
				stream.Write(aes.IV, 0, aes.IV.Length);
				using(CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
					byte[] plain = Encoding.UTF8.GetBytes(data);
					crypto.Write(plain, 0, plain.Length);
				}
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		public static string DecryptData(string data) {
			if(String.IsNullOrEmpty(data)) {
				return data;
			}
			byte[] cipher = Convert.FromBase64String(data);
			using(Aes aes = CreateAes()) {
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(cipher, iv, iv.Length);
				aes.IV = iv;
				using(ICryptoTransform decryptor = aes.CreateDecryptor()) {
					byte[] plain = decryptor.TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}
	}
}

// Stand-in for the host program's action SDK: the settings file's own encoding of secret values.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action
{
	/// <summary>
	/// The host's scheduler; its key encodes the secret values of settings files.
	/// </summary>
	public static class Scheduler
	{
		public const string KEY = "DocumentCapture.Scheduler.SettingsKey";
	}

	/// <summary>
	/// Writes a value AES-encoded with a key, marked with the Encoded attribute, and reads it back.
	/// </summary>
	public static class EncryptUtility
	{
		internal const string Encoded = "Encoded";

		public static void WriteEncodeTextToXml(XmlWriter writer, string name, string text, string key)
		{
			using (Aes aes = Create(key))
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
				byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
				byte[] data = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(data, 0);
				cipher.CopyTo(data, aes.IV.Length);

				writer.WriteStartElement(name);
				writer.WriteAttributeString(Encoded, "true");
				writer.WriteString(Convert.ToBase64String(data));
				writer.WriteEndElement();
			}
		}

		internal static string DecodeText(string encoded, string key)
		{
			byte[] data = Convert.FromBase64String(encoded);
			using (Aes aes = Create(key))
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, iv, iv.Length);
				using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, iv))
				{
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
				}
			}
		}

		private static Aes Create(string key)
		{
			Aes aes = Aes.Create();
			using (SHA256 sha = SHA256.Create())
			{
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
			}
			return aes;
		}
	}
}

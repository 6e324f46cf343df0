// Stand-in for the product's native wrapper AppMgrCppSharp, which can't be had here.
using System;
using System.Security.Cryptography;
using System.Text;

namespace AppMgrCppSharp
{
	public class CVFocusCppSharp
	{
		/// <summary>
		/// This installation's instance name: the setting CV_INSTANCE, "" when unset.
		/// </summary>
		public static string getInstanceFocus()
		{
			return Environment.GetEnvironmentVariable("CV_INSTANCE") ?? "";
		}
	}

	public class CVPasswordCppSharp
	{
		private static readonly Aes aes = Aes.Create();

		/// <summary>
		/// Encrypts plain with AES under a key made for this process, as base64 in enc; returns its
		/// length, which is positive on success.
		/// </summary>
		public int encryptStrong(string plain, ref string enc)
		{
			lock (aes)
				enc = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV));
			return enc.Length;
		}
	}
}

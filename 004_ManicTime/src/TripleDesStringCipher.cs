/*
 * Encrypts and decrypts strings with Triple DES, using a key and IV built from fixed texts, and
 * Base64 for the stored form.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class TripleDesStringCipher
{
	private const string KeyText = "TRIPLE_DES_KEY_PLACEHOLDER";
	/// <summary>
	/// CreateDecryptor and CreateEncryptor throw unless these texts yield a 16- or 24-byte key and
	/// an 8-byte IV.
	/// </summary>
	private const string IvText = "TRIPLE_DES_IV_PLACEHOLDER";

	internal static string DecryptTripleDes(string value) {
		var provider = new TripleDESCryptoServiceProvider();
		// Casting each char to byte keeps only its low 8 bits, so the key has one byte per
		// character.
		var key = KeyText.Select(c => (byte)c).ToArray();
		var iv = IvText.Select(c => (byte)c).ToArray();
		var transform = provider.CreateDecryptor(key, iv);
		var input = Convert.FromBase64String(value);
		// With the provider's default CBC mode and PKCS7 padding, TransformFinalBlock strips the
		// padding and throws on a wrong key or corrupt input.
		var output = transform.TransformFinalBlock(input, 0, input.Length);
		return Encoding.UTF8.GetString(output);
	}

	internal static string EncryptTripleDes(string value) {
		var provider = new TripleDESCryptoServiceProvider();
		var key = KeyText.Select(c => (byte)c).ToArray();
		var iv = IvText.Select(c => (byte)c).ToArray();
		var transform = provider.CreateEncryptor(key, iv);
		var input = Encoding.UTF8.GetBytes(value);
		return Convert.ToBase64String(transform.TransformFinalBlock(input, 0, input.Length));
	}
}

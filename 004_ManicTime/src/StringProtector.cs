/*
 * Protects strings with Windows DPAPI in CurrentUser scope, so only the same Windows user account
 * can unprotect them; the extra entropy comes from a fixed text encoded as UTF-16.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal class StringProtector : IStringProtector
{
	private readonly byte[] entropy;
	private readonly string entropyText = "ENTROPY_PLACEHOLDER";

	public StringProtector() {
		entropy = Encoding.Unicode.GetBytes(entropyText);
	}

	public string EncryptString(string value) {
		// Round trip: UTF-8 bytes go through DPAPI, then the result is stored as Base64.
		return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), entropy, DataProtectionScope.CurrentUser));
	}

	public string DecryptString(string value) {
		return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), entropy, DataProtectionScope.CurrentUser));
	}

	/// <summary>
	/// Returns null only when DPAPI rejects the data; malformed Base64 still throws
	/// FormatException.
	/// </summary>
	public string TryDecryptString(string value) {
		try {
			return DecryptString(value);
		} catch (CryptographicException) {
			return null;
		}
	}
}

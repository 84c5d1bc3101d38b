// Stand-in for the host's password encryptor: protects passwords for the current user.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public class PasswordEncryptor : IPasswordEncryptor
    {
        public string EncryptPassword(string password)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        public string DecryptPassword(string encryptedPassword)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encryptedPassword), null, DataProtectionScope.CurrentUser));
        }
    }
}

/*
 * Stands in for the CredentialManagement library (a wrapper of the Windows credential store), with
 * only the members the client uses. A saved credential is kept for the current user in
 * %APPDATA%\CredentialManagement\<SHA-256 of the target>.cred: line 1 the user name, line 2 the
 * password encrypted with ProtectedData (DPAPI, CurrentUser scope), both Base64. So a login saved
 * once is found again by every later start under the same Windows user. Targets are compared
 * without regard to case; PersistanceType is accepted but every credential is kept the same way.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        LocalComputer,
        Enterprise
    }

    public class Credential
    {
        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;

        public bool Exists()
        {
            return !string.IsNullOrEmpty(Target) && File.Exists(FilePath());
        }

        public bool Load()
        {
            if (!Exists())
            {
                return false;
            }
            try
            {
                string[] lines = File.ReadAllLines(FilePath());
                Username = Encoding.UTF8.GetString(Convert.FromBase64String(lines[0]));
                Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(lines[1]), null, DataProtectionScope.CurrentUser));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Save()
        {
            if (string.IsNullOrEmpty(Target))
            {
                return false;
            }
            try
            {
                string file = FilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                byte[] password = ProtectedData.Protect(Encoding.UTF8.GetBytes(Password ?? ""), null, DataProtectionScope.CurrentUser);
                File.WriteAllLines(file, new[] { Convert.ToBase64String(Encoding.UTF8.GetBytes(Username ?? "")), Convert.ToBase64String(password) });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string FilePath()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Target.ToUpperInvariant()));
                string name = BitConverter.ToString(hash).Replace("-", "") + ".cred";
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManagement", name);
            }
        }
    }
}

/*
 * Decrypts a value with an ASP.NET Core Data Protection protector. Its key ring lives in a folder
 * under the current data directory, and a fixed application name and purpose are set. Any value
 * that can't be decrypted gives null instead of an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection;

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>
    /// Reads values protected with ASP.NET Core Data Protection, whose keys are kept in the data
    /// directory.
    /// </summary>
    public class PasswordEncryption : IPasswordEncryption
    {
        private const string KeysFolderName = "DataProtection-Keys";
        private const string ApplicationName = "Tracker";
        private const string Purpose = "DatabasePassword";

        private readonly GlobalAppSettings _globalAppSettings;

        public PasswordEncryption(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public string DecryptOrNull(string value)
        {
            // The data directory is read from a fresh settings snapshot on every call, so the key
            // folder follows a changed data directory.
            var keysDirectory = new DirectoryInfo(Path.Combine(_globalAppSettings.GetSnapshot().DataDir(), KeysFolderName));
            // Only values protected under the same application name, purpose string and key ring
            // can be read back. Anything else fails the Unprotect call below.
            var protector = DataProtectionProvider
                .Create(keysDirectory, builder => builder.SetApplicationName(ApplicationName))
                .CreateProtector(Purpose);
            try
            {
                // A wrong key or altered ciphertext raises CryptographicException, and text that
                // is not valid encoded input raises FormatException. Both give null.
                return protector.Unprotect(value);
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}

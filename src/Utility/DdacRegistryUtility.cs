using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Microsoft.Win32;
using System;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    /// <summary>
    /// Exposes utility to interact with Windows Registry.
    /// </summary>
    public class DdacRegistryUtility : IDdacRegistryUtility
    {
        #region Members

        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacRegistryUtility));

        #endregion

        #region Methods

        /// <summary>
        /// Create or return existing root key
        /// </summary>
        /// <param name="hKey">Registry Hive</param>
        /// <param name="view">Registry View</param>
        /// <returns></returns>
        public RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            try
            {
                // Any failure is logged and turned into null, so callers must check for null
                // instead of catching.
                return RegistryKey.OpenBaseKey(hKey, view);
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to open base key | Error : {exception.Message}");
                return null;
            }
        }

        /// <summary>
        /// Retrieves a subkey as read-only.
        /// </summary>
        /// <param name="baseKey"><see cref="RegistryKey" /></param>
        /// <param name="keyName">The name or path of the subkey to create or open.</param>
        /// <returns></returns>
        public RegistryKey OpenSubKey(RegistryKey baseKey, string keyName)
        {
            // A null base key or empty name gives null without touching the registry, the same
            // result as a missing subkey.
            if (baseKey == null)
            {
                _logger.Error("Invalid Base Key");
                return null;
            }

            if (string.IsNullOrEmpty(keyName))
            {
                _logger.Error("Invalid Key Name.");
                return null;
            }

            try
            {
                // The key is opened read-only; it returns null when the subkey does not exist. The
                // caller owns the returned key and must dispose it.
                return baseKey.OpenSubKey(keyName);
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to open sub key | Error : {exception.Message}");
                return null;
            }
        }

        #endregion
    }
}

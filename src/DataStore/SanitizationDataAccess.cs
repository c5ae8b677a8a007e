/*
 * Stores the plugin's settings and a command history in a local database through one unit of work
 * that all instances share. Settings are keyed by the enum name of an EDataSanitizationAppSetting
 * and may be stored encrypted with a key that is itself kept, unencrypted, as the
 * EncryptDecryptKey setting. Constructing an instance first creates the shared unit of work if
 * none exists, then loads or generates that key for later encrypt and decrypt calls. Each public
 * method wraps its repository work in begin and commit, rolls back when that work throws, and
 * reports failure through its return value.
 */
using Torritix.SupportAssist.Client.DataStore;
using System;
using System.Linq;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore.Entities;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class SanitizationDataAccess : ISanitizationDataAccess
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(SanitizationDataAccess));
        /// <summary>
        /// Database file name handed to the shared unit of work; only the first instance's value is
        /// used, because later instances find UnitOfWork already set.
        /// </summary>
        private readonly string _dbFilePath = "SantizationDataStore.db";
        private readonly IEncryptionDecryption _encryptionDecryption;
        /// <summary>
        /// Key for encrypting setting values; it is empty when GetRandomSecureKey failed, and
        /// EncryptSaString and DecryptSaString then try to load it from the store.
        /// </summary>
        private string _key;

        /// <summary>
        /// Static, so every instance works through the same unit of work.
        /// </summary>
        private static IUnitOfWork<SanitizationDataAccess> UnitOfWork { get; set; }

        public SanitizationDataAccess(IEncryptionDecryption encryptionDecryption)
        {
            if (UnitOfWork == null)
                UnitOfWork = new UnitOfWork<SanitizationDataAccess>(_dbFilePath);
            _encryptionDecryption = encryptionDecryption;
            // Must come after the unit of work is created above, because loading or saving the key
            // goes through UnitOfWork.
            _key = GetRandomSecureKey();
        }

        /// <summary>
        /// Updates the row named after the setting or inserts one, encrypting the value first when
        /// asked. Returns the commit result, or false after rolling back on an exception. Only the
        /// insert path stamps ModifiedTime; an update keeps the stored time.
        /// </summary>
        public bool SaveAppSettingValue(EDataSanitizationAppSetting appSetting, string value, bool encrypt = false)
        {
            bool isSucceed = false;

            try
            {
                UnitOfWork.BeginTransaction();
                var currentItem = UnitOfWork.Repository<SanitizationAppSettings>().Read()?.FirstOrDefault(x => x.Key == appSetting.ToString());

                if (currentItem != null)
                {
                    currentItem.Value = encrypt ? EncryptSaString(value) : value;
                    currentItem.IsEncrypted = encrypt;
                    // The key setting's value is masked in the log; other settings are logged in
                    // their plain form even when stored encrypted.
                    _logger.Debug($"Updating AppSetting value of {appSetting} value as {(appSetting == EDataSanitizationAppSetting.EncryptDecryptKey ? "~EncryptDecryptKey~" : value)}");
                }
                else // Insert new entry into AppSettings DB table
                {
                    UnitOfWork.Repository<SanitizationAppSettings>().Create(new SanitizationAppSettings
                    {
                        Key = appSetting.ToString(),
                        Value = encrypt ? EncryptSaString(value) : value,
                        IsEncrypted = encrypt,
                        ModifiedTime = DateTime.Now.ToUnixTimeStamp()
                    });
                    _logger.Debug($"Inserting AppSetting value of {appSetting} value as {(appSetting == EDataSanitizationAppSetting.EncryptDecryptKey ? "~EncryptDecryptKey~" : value)}");
                }

                isSucceed = UnitOfWork.CommitTransaction();
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception occurred while saving the AppSetting value: {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }
            return isSucceed;
        }

        /// <summary>
        /// Returns the stored value, decrypted when its row is flagged encrypted, or an empty
        /// string when the row is missing or the read throws.
        /// </summary>
        public string GetAppSettingValue(EDataSanitizationAppSetting appSetting)
        {
            SanitizationAppSettings result = null;
            string value = string.Empty;
            try
            {
                UnitOfWork.BeginTransaction();
                result = UnitOfWork.Repository<SanitizationAppSettings>().Read()?.FirstOrDefault(x => x.Key == appSetting.ToString());
                UnitOfWork.CommitTransaction();

                // The read is committed before decrypting, so a key lookup started by
                // DecryptSaString opens its own transaction instead of running inside this one.
                if (result != null)
                {
                    value = result.IsEncrypted ? DecryptSaString(result.Value) : result.Value;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception occurred in GetAppSettingValue: {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }

            _logger.Debug($"AppSetting key: {appSetting}, Value: {(appSetting == EDataSanitizationAppSetting.EncryptDecryptKey ? "~EncryptDecryptKey~" : value)}");
            return value;
        }

        /// <summary>
        /// Deletes in a second transaction after the lookup commits. A missing row still returns
        /// true; false comes only from an exception.
        /// </summary>
        public bool DeleteAppSettingValue(EDataSanitizationAppSetting appSetting)
        {
            bool isSucceed = false;
            try
            {
                UnitOfWork.BeginTransaction();
                var result = UnitOfWork.Repository<SanitizationAppSettings>().Read()?.FirstOrDefault(x => x.Key == appSetting.ToString());
                UnitOfWork.CommitTransaction();

                if (result != null)
                {
                    UnitOfWork.BeginTransaction();
                    UnitOfWork.Repository<SanitizationAppSettings>().Delete(result);
                    UnitOfWork.CommitTransaction();

                    _logger.Debug($"Deleted AppSetting: {appSetting.ToString()}");
                }
                isSucceed = true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception occurred in DeleteAppSettingValue: {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }
            return isSucceed;
        }

        /// <summary>
        /// Returns the first command whose CommandTime matches, or null when none matches or the
        /// query throws.
        /// </summary>
        public SanitizationCommand GetCommandByTime(long commandTime)
        {
            try
            {
                _logger.Info($"Get Command by Time : {commandTime}");
                UnitOfWork.BeginTransaction();
                var result = UnitOfWork.Repository<SanitizationCommand>().Filter(x => x.CommandTime == commandTime);
                UnitOfWork.CommitTransaction();

                if (result.Any())
                {
                    return result.First();
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception occurred in GetCommandByTime: {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }

            return null;
        }

        public bool SaveCommand(long commandTime)
        {
            _logger.Info($"Save Command : {commandTime}");
            // Duplicates are refused before inserting, since CommandTime is the table's assigned
            // identifier; this check runs in its own transaction.
            if (this.GetCommandByTime(commandTime) != null)
            {
                _logger.Warning($"Command already exists.");
                return false;
            }
            try
            {
                UnitOfWork.BeginTransaction();
                UnitOfWork.Repository<SanitizationCommand>().Create(new SanitizationCommand
                {
                    CommandTime = commandTime,
                    ModifiedTime = DateTime.Now.ToUnixTimeStamp()
                });

                return UnitOfWork.CommitTransaction();
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception occurred in SaveCommand: {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }
            return false;
        }

        /// <summary>
        /// Picks the row saved most recently, ordering by ModifiedTime rather than CommandTime:
        /// with command 500 saved at 2000 and command 900 saved at 1000, it returns 500. Returns 0
        /// when the table is empty or the read throws.
        /// </summary>
        public long GetLatestCommandTime()
        {
            try
            {
                _logger.Info($"Get latest command time");
                UnitOfWork.BeginTransaction();
                var result = UnitOfWork.Repository<SanitizationCommand>().Read();
                UnitOfWork.CommitTransaction();

                if (result.Any())
                {
                    return result.OrderByDescending(x => x.ModifiedTime).First().CommandTime;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Exception occurred in GetLatestCommandTime: {ex.Message}");
                UnitOfWork.RollbackTransaction();
            }

            return 0L;
        }

        private string EncryptSaString(string valueToEncrypt)
        {
            // Falls back to the stored key when the constructor could not load one.
            if (string.IsNullOrWhiteSpace(_key))
            {
                _key = GetAppSettingValue(EDataSanitizationAppSetting.EncryptDecryptKey);
            }
            // Null or empty input is passed back unchanged rather than encrypted.
            return !string.IsNullOrEmpty(valueToEncrypt) ? _encryptionDecryption.EncryptString(valueToEncrypt, _key) : valueToEncrypt;
        }

        private string DecryptSaString(string valueToDecrypt)
        {
            // The key row is stored unencrypted, so this lookup through GetAppSettingValue returns
            // it without calling back into this method.
            if (string.IsNullOrWhiteSpace(_key))
            {
                _key = GetAppSettingValue(EDataSanitizationAppSetting.EncryptDecryptKey);
            }
            return !string.IsNullOrEmpty(valueToDecrypt) ? _encryptionDecryption.DecryptString(valueToDecrypt, _key) : valueToDecrypt;
        }

        /// <summary>
        /// Returns the stored key, or generates one and saves it with encryption off so it can be
        /// read back without a key; on failure it rolls back and returns an empty string.
        /// </summary>
        private string GetRandomSecureKey()
        {
            try
            {
                _logger.Debug($"Attempting to fetch random secure key.");
                // The key is read as stored and used directly. The row is read here, not through
                // GetAppSettingValue, so a failed read reaches the catch instead of passing for a
                // missing key.
                UnitOfWork.BeginTransaction();
                var storedKey = UnitOfWork.Repository<SanitizationAppSettings>().Read()?.FirstOrDefault(x => x.Key == EDataSanitizationAppSetting.EncryptDecryptKey.ToString())?.Value;
                UnitOfWork.CommitTransaction();
                if (!string.IsNullOrEmpty(storedKey))
                {
                    return storedKey;
                }

                var randomSecureKey = _encryptionDecryption.GenerateRandomSecureKey();
                this.SaveAppSettingValue(EDataSanitizationAppSetting.EncryptDecryptKey, randomSecureKey, false);
                return randomSecureKey;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to fetch random secure key. Error : {ex.Message}");
                UnitOfWork.RollbackTransaction();
                return string.Empty;
            }
        }
    }
}

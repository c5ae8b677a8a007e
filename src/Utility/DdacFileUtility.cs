/*
 * Wraps System.IO and FileVersionInfo calls behind IDdacFileUtility, logging failures and turning
 * exceptions into null, false or an empty string, so callers test return values instead of
 * catching exceptions. The two existence checks pass straight through without a try block.
 */
using System;
using System.Diagnostics;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using System.IO;
using FileAttributes = System.IO.FileAttributes;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    public class DdacFileUtility : IDdacFileUtility
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacFileUtility));
        public DirectoryInfo CreateDirectory(string path)
        {
            try
            {
                return Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to create directory. | Error : {ex.Message}");
                // Null is the failure signal; a caller has to check it before using the result.
                return null;
            }
        }

        public bool DeleteDirectory(string path, bool recursive)
        {
            try
            {
                // With recursive false, a directory that is not empty makes Delete throw, and that
                // ends as false.
                Directory.Delete(path, recursive);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to delete directory. | Error : {ex.Message}");
                return false;
            }
        }

        public bool DirectoryExists(string path)
        {
            // Directory.Exists returns false instead of throwing for an invalid path or a path it
            // cannot access.
            return Directory.Exists(path);
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        public bool DeleteFile(string fileName)
        {
            try
            {
                _logger.Info($"Attempting to delete : {fileName}");
                // File.Delete does not throw when the file itself is missing, so deleting an
                // absent file in an existing folder still returns true.
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to delete : {fileName} | Error : {ex.Message}");
                return false;
            }
        }

        public string GetProductVersion(string fileName)
        {
            try
            {
                // A missing file makes GetVersionInfo throw, which is logged and leads to the
                // empty string below.
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
                if (fileVersionInfo != null) 
                    return fileVersionInfo.ProductVersion ?? string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to get version info : {fileName} | Error : {ex.Message}");
            }

            // Reached after an exception or a null result; an empty string means no version was
            // found.
            _logger.Debug($"File Version not found : {fileName}");
            return string.Empty;
        }
    }
}

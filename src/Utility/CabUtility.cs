using System;
using System.IO;
using System.Linq;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Utilities.CabLib;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    public class CabUtility : ICabUtility
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(CabUtility));

        /// <summary>
        /// Decompress the cab file and extract the contents
        /// </summary>
        /// <param name="cabFilePath">Cab file path as source</param>
        /// <param name="targetLocation">Folder path as target location</param>
        /// <returns>Whether the contents were extracted successfully</returns>
        public bool DecompressCabFile(string cabFilePath, string targetLocation)
        {
            try
            {
                // A missing target directory makes GetDirectories throw, which lands in the catch
                // and returns false.
                var targetDirectory = new DirectoryInfo(targetLocation);
                // Removes existing subdirectories of the target location, if any
                targetDirectory.GetDirectories().ToList().ForEach(dir => dir.Delete(true));

                CabExtractor extractor = new(cabFilePath);
                return extractor.ExtractCabFilesWithPath(targetLocation);
            }
            catch (Exception ex)
            {
                // Logs the whole exception, including the stack trace, and falls through to return
                // false.
                _logger.Error($"Failed to extract the cab file due to an error: {ex}");
            }

            return false;
        }
    }
}

using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.SystemInformation.RDP;
using Torritix.SupportAssist.Client.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    /// <summary>
    /// Utility class for getting system information.
    /// </summary>
    public class DdacSystemUtility : IDdacSystemUtility
    {
        #region Members

        private readonly IRdpSessionUtility _rdpSessionUtility;

        #endregion

        #region Properties

        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacSystemUtility));

        #endregion

        #region Constructor

        public DdacSystemUtility(IRdpSessionUtility rdpSessionUtility)
        {
            _rdpSessionUtility = rdpSessionUtility;

        }
        #endregion

        #region Methods

        /// <summary>
        /// Check whether a user account is currently logged into the system.
        /// </summary>
        /// <returns>True if a user is logged in on the machine; Otherwise, false.</returns>
        public bool IsUserLoggedIn()
        {
            IRdpSessionInfo rdpSessionInfo = _rdpSessionUtility.GetSessionInfo(true);
            // For a remote desktop session, that session's user is used; otherwise the console
            // user is read through WMI.
            string currentUser = rdpSessionInfo != null && rdpSessionInfo.IsRdp ? rdpSessionInfo.UserName : GetCurrentUser();

            _logger.Debug("Current logged-in user : " + currentUser);
            // Null or empty, including any WMI failure, counts as no user signed in.
            return !string.IsNullOrEmpty(currentUser);
        }

        /// <summary>
        /// Waits for the specified amount of time without blocking at all
        /// </summary>
        /// <param name="delay">Delay in milliseconds.</param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage(Justification = "Can Cause Deadlocks.")]
        public async Task AddDelayAsync(TimeSpan delay)
        {
            _logger.Info($"Adding Delay : {delay}");
            await Task.Delay(delay);
        }

        /// <summary>
        /// Get the current logged-in user details.
        /// </summary>
        /// <returns></returns>
        private string GetCurrentUser()
        {
            string currentUser = string.Empty;
            _logger.Info("Fetching the current logged-in user details...");
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
                using var results = searcher.Get();
                // Win32_ComputerSystem returns one instance. Its UserName is null when no one is
                // signed in at the console, and First throws if the query returns nothing; that
                // case is caught below.
                currentUser = (string)results.Cast<ManagementBaseObject>().First()["UserName"];
            }
            catch (Exception exception)
            {
                _logger.Error($"An error occurred while fetching the current logged on user details. Error: {exception.Message}");
            }
            return currentUser;
        }
        #endregion
    }
}

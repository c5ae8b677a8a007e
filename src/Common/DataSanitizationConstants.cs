namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

/// <summary>
/// Holds data sanitization constants.
/// </summary>
public static class DataSanitizationConstants
{
    #region Blancco
    /// <summary>
    /// Contains Blancco data sanitization constants.
    /// </summary>
    public static class Blancco
    {
        /// <summary>
        /// Holds the Directory Name of Blancco pre-installer in ProgramData.
        /// </summary>
        public const string BlanccoDirectoryName = "SanitizationOs";

        /// <summary>
        /// Holds the file name of the blancco pre-installer.
        /// </summary>
        public const string PreInstallerFileName = "BlanccoPreinstall.exe";

        /// <summary>
        /// Holds the file name of the SanitizationOs image file.
        /// </summary>
        public const string SanitizationOsFileName = "SanitizationOs.iso";

        /// <summary>
        /// Holds the Name of the Data sanitization named pipe
        /// </summary>
        public const string DataSanitizationPipeName = "Torritix-SupportAssist-DataSanitizationModule";

        /// <summary>
        /// Holds the command to signal the proxy data message request.
        /// </summary>
        public const string GetProxyDetailsNamedPipeCommand = "getProxyDetails";

        /// <summary>
        /// Holds the data sanitization preference message request.
        /// </summary>
        public const string GetPreferenceNamedPipeCommand = "getPreferences";

        /// <summary>
        /// Holds the Blancco process name.
        /// </summary>
        public const string BlanccoPreinstallProcessName = "BlanccoPreinstall";

        /// <summary>
        /// Holds the data sanitization pipe server active time
        /// </summary>
        public const double DataSanitizationPipeServerActiveTimeMilliSeconds = 90 * 1000;

        ///<summary>
        ///Holds the constant for Blancco PreInstaller initial display time.
        ///The initial time allows for the Disk Management window(s) to be hidden in the background.
        ///</summary>
        public const int BlanccoBootScreenInitialDisplaySeconds = 300; //5 Minutes

        /// <summary>
        /// Service Plugin Certificate Subject.
        /// </summary>
        public const string BlanccoCertificateSubject = "Blancco Technology Group IP Oy";
    }
    #endregion

    #region DCC
    /// <summary>
    /// Contains DCC operation related constants.
    /// </summary>
    public static class Dcc
    {
        /// <summary>Minimum required version of Microsoft.VCPP.CRT.Minimumm.x64.</summary>
        public const string VCppMinInstallationVersion = "14.36.32532.0";

        /// <summary>Argument to check EmbSataRaid BIOS mode.</summary>
        public const string BiosModeArgument = "--EmbSataRaid";

        /// <summary>Name of cctk.exe</summary>
        public const string CctkFileName = "cctk.exe";

        /// <summary>Name of vc_redistributable.exe</summary>
        public const string VcRedistributableFileName = "VC_redist.x64.exe";

        /// <summary>Directory name of DCC.</summary>
        public const string DccDirectoryName = "Dcc";

        /// <summary> VC++ Redistributable Registry Key</summary>
        public const string VcRedistRegistryKey = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
    }
    #endregion

    #region FileNames

    /// <summary>
    /// Contains File names
    /// </summary>
    public static class FileNames
    {
        /// <summary>
        /// Contains Presinstaller  file name.
        /// </summary>
        public const string PresinstallerXmlConfigurationFileName = "SanitizationParameters.xml";

        /// <summary>
        /// Contains ddacParameterConfig File Name.
        /// </summary>
        public const string ParameterConfigXmlFileName = "ddacParameterConfig.xml";

        /// <summary>
        /// Contains Ddac.cab File Name.
        /// </summary>
        public const string DdacCabFile = "Ddac.cab";

        /// <summary>
        /// Contains Ddac.zip File Name.
        /// </summary>
        public const string DdacZipFile = "Ddac.zip";
    }
    #endregion

    #region Flow

    /// <summary>
    /// Contains Flow Steps Constants.
    /// </summary>
    public static class Flow
    {
        /// <summary>
        /// Site configuration flow step.
        /// </summary>
        public const string SiteConfigurationFlowStep = "SiteConfiguration";

        /// <summary>
        /// Ddac configuration verification flow step.
        /// </summary>
        public const string SiteConfigurationVerifyFlowStep = "SiteConfigurationVerify";

        /// <summary>
        /// Ddac package download flow step.
        /// </summary>
        public const string CabDownloadFlowStep = "CabDownload";

        /// <summary>
        /// DCC Validation Flow Step. 
        /// </summary>
        public const string DccModeValidationFlowStep = "DccModeValidation";

        /// <summary>
        /// DCC Mode changing Flow Step. 
        /// </summary>
        public const string DccModeChangeFlowStep = "DccModeChange";

        /// <summary>
        /// DCC Mode Reset flow step.
        /// </summary>
        public const string DccModeResetFlowStep = "DccModeReset";

        /// <summary>
        /// Sanitize Notification Flow Step. 
        /// </summary>
        public const string SanitizeNotificationFlowStep = "SanitizeNotification";

        /// <summary>
        /// Perform startPreInstaller Flow Step. 
        /// </summary>
        public const string PreInstallerFlowStep = "PreInstaller";

        /// <summary>
        /// Device Restart Flow Step. 
        /// </summary>
        public const string DeviceRestartFlowStep = "DeviceRestart";

        /// <summary>
        /// Sanitization Parameters Flow Step. 
        /// </summary>
        public const string SanitizationParametersFlowStep = "SanitizationParameters";

        /// <summary>
        /// Disable OS Recovery flow step. 
        /// </summary>
        public const string DisableOsRecoveryFlowStep = "DisableOsRecovery";

        /// <summary>
        /// Validate command time flow step. 
        /// </summary>
        public const string ValidateCommandTimeFlowStep = "ValidateCommandTime";

        /// <summary>
        /// Network Status check flow step. 
        /// </summary>
        public const string NetworkStatusCheckFlowStep = "NetworkStatusCheck";

        /// <summary>
        /// File and Click regulation File Upload flow Step.
        /// </summary>
        public const string FileAndClickFeedUploadFlowStep = "FileAndClickFeedUpload";
    }
    #endregion

    #region Misc
    /// <summary>
    /// Contains Misc Constants.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Maximum number of hours that can be after the schedule execution time.
        /// </summary>
        public const int MaxCommandAgeInHours = 72;

        /// <summary>
        /// Max sync time mins in case of NO SILENT notification flow
        /// </summary>
        public const double SiteConfigMaxSyncTimeMins = 90;
        /// <summary>
        /// Maximum command timeout in milliseconds for the pre-installer to execute the request.
        /// </summary>
        public const int BlanccoPreinstallerCommandTimeoutMilliseconds = 300 * 1000; // 5 Minutes

        /// <summary>
        /// Maximum number of hours for the sanitization display window to wait for the user action.
        /// Once the time expires, the communication with the pre-installer will end.
        /// </summary>
        public const int SanitizationDisplayWindowTimeoutHours = 48;

        /// <summary>
        /// Wait interval in milliseconds while terminating selective process.
        /// </summary>
        public const int CancelCommandWaitIntervalMilliseconds = 10 * 1000; //10 Sec

        /// <summary>
        /// Hours that has to be added while creating the 68 hour notification scheduler event. 
        /// </summary>
        /// <remarks>
        /// <para> The user will get 40 hours to resume the DDAC job,
        ///        those 40 hours will be considered from the 28th hour. </para> 
        /// So , 68hrs = 40hrs + 28hrs
        /// </remarks>
        public const int DdacFourHoursJobExpiryHours = 67; //71-4 hrs

        /// <summary>
        /// Hours that has to be added while creating the 68 hour notification scheduler event. 
        /// </summary>
        public const int DdacSixtyEightHoursJobExpiryHours = 71;

        /// <summary>
        /// Hours that has to be added while creating the 72 hour notification scheduler event. 
        /// </summary>
        public const int DdacSeventyTwoHoursFinalExpiryHours = 73;
    }
    #endregion
}

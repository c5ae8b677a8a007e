using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Blancco;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Model;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Blancco;

/// <summary>
/// Blancco pre-installer runtime implementation.
/// </summary>
public class BlanccoPresinstallerAgent : ISanitizationPreinstallerAgent
{
    #region Private Members

    /// <summary>
    /// Handle to the IAgent interface.
    /// </summary>
    private readonly IAgent _agent;

    /// <summary>
    /// Handle to the plugin resolver instance.
    /// </summary>
    private readonly IPluginResolver _pluginResolver;

    /// <summary>
    /// Handle to the Pipe Server instance.
    /// </summary>
    private readonly IPipeServerFactory _pipeServerFactory;

    /// <summary>
    /// Handle to the ICertificateUtility instance.
    /// </summary>
    private readonly ICertificateUtility _certificateUtility;

    /// <summary>
    /// Handle to the Data Sanitization Data access implementation.
    /// </summary>
    private readonly ISanitizationDataAccess _sanitizationDataAccess;

    /// <summary>
    /// Handle to the DDAC process utility.
    /// </summary>
    private readonly IDdacProcessUtility _ddacProcessUtility;

    /// <summary>
    /// DDAC Logger.
    /// </summary>
    private readonly ILogger _logger = LogManager.GetLogger(typeof(BlanccoPresinstallerAgent));

    /// <summary>
    /// Handle to the data sanitization Pipe Server instance.
    /// </summary>
    private ICommunicationPipeServer _dataSanitizationPipeServer;

    /// <summary>
    /// Handle to the Timer Utility instance.
    /// </summary>
    private readonly ITimerUtility _timerUtility;

    /// <summary>
    /// Timer Facade class to wrap Timer related methods and events.
    /// </summary>
    private ITimer _dataSanitizationNamedPipeTimer;

    /// <summary>
    /// Content Dir.
    /// </summary>
    private string _programDataDir;

    /// <summary>
    /// It holds the executable path for the blancco pre-installer.
    /// </summary>
    private string _preinstallerExecutablePath;

    /// <summary>
    /// Directory to hold the Preinstaller Executable.
    /// </summary>
    private string _preinstallerDirectory;

    /// <summary>
    /// It holds the SanitiztionOs OS Image (.iso) file path.
    /// </summary>
    private string _sanitizationOsImageFilePath;

    /// <summary>
    /// Holds the Sanitization parameters that has been passed as xml.
    /// </summary>
    private string _sanitizationParametersXml;

    /// <summary>
    /// Gets the program data directory.
    /// </summary>
    private string ProgramDataDir
    {
        get
        {
            // The value is cached only when it is non-empty. A null or empty result is fetched
            // again on the next access.
            if (string.IsNullOrEmpty(_programDataDir))
            {
                _programDataDir = CentralDataStore.GetInstallDetailsAsync().GetAsyncResult()?.ProgramDataDir;
            }

            return _programDataDir;
        }
    }

    /// <summary>
    /// Gets the pre-installer file path.
    /// </summary>
    private string PreinstallerDirectory
    {
        get
        {
            // The folder is built from ProgramDataDir. If that is null, the cached path depends on
            // how FolderPath handles null.
            if (string.IsNullOrEmpty(_preinstallerDirectory))
            {
                _preinstallerDirectory = System.IO.Path.Combine(FolderPath.GetFolderPath(EFeaurePath.DataSanitization,
                        ProgramDataDir),
                    DataSanitizationConstants.Blancco.BlanccoDirectoryName);
            }

            return _preinstallerDirectory;
        }
    }

    /// <summary>
    /// Gets the executable path for the blancco pre-installer exe.
    /// </summary>
    private string PreInstallerExecutablePath
    {
        get
        {
            // The executable and the image sit in the same pre-installer directory. Both paths are
            // cached after they are first built.
            if (string.IsNullOrEmpty(_preinstallerExecutablePath))
            {
                _preinstallerExecutablePath =
                    System.IO.Path.Combine(PreinstallerDirectory,
                        DataSanitizationConstants.Blancco.PreInstallerFileName);
            }

            return _preinstallerExecutablePath;
        }
    }

    /// <summary>
    /// Gets the executable path for the sanitizationOs.iso file.
    /// </summary>
    private string SanitizationOsImageFilePath
    {
        get
        {
            if (string.IsNullOrEmpty(_sanitizationOsImageFilePath))
            {
                _sanitizationOsImageFilePath = System.IO.Path.Combine(PreinstallerDirectory,
                    DataSanitizationConstants.Blancco.SanitizationOsFileName);
            }

            return _sanitizationOsImageFilePath;
        }
    }

    /// <summary>
    /// Gets the ICentralDataStore implementation instance. 
    /// </summary>
    private ICentralDataStore CentralDataStore
    {
        get
        {
            // The data store is resolved again on every access. The "as" cast yields null if the
            // plugin is missing or of another type, and callers then fail with an exception that
            // their catch blocks log.
            return _pluginResolver.GetExternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;
        }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BlanccoPresinstallerAgent"/> class.
    /// </summary>
    /// <param name="pluginResolver">Handle to the plugin resolver instance.</param>
    /// <param name="pipeServerFactory">Handle to the IPipeServerFactory instance.</param>
    /// <param name="certificateUtility">Handle to the ICertificateUtility instance.</param>
    /// <param name="sanitizationDataAccess">Handle to the Data access instance.</param>
    /// <param name="ddacUtilityManager">Handle to the DDAC Utility Manager interface.</param>
    /// <param name="timerUtility">Handle to the Timer Utility Instance.</param>
    public BlanccoPresinstallerAgent(IPluginResolver pluginResolver, IPipeServerFactory pipeServerFactory,
        ICertificateUtility certificateUtility, ISanitizationDataAccess sanitizationDataAccess,
        IDdacUtilityManager ddacUtilityManager, ITimerUtility timerUtility)
    {
        // The agent is taken from the static DataSanitizationManager, not injected, so it must be
        // set before this class is constructed.
        _agent = DataSanitizationManager.Agent;
        _pluginResolver = pluginResolver;
        _pipeServerFactory = pipeServerFactory;
        _certificateUtility = certificateUtility;
        _sanitizationDataAccess = sanitizationDataAccess;
        _ddacProcessUtility = ddacUtilityManager.GetUtility<IDdacProcessUtility>();
        _timerUtility = timerUtility;
    }

    /// <summary>
    /// Executes the command by spawning the pre-installer
    /// </summary>
    /// <returns>True if preinstaller has started successfully, else false.</returns>
    public async Task<bool> ExecuteCommandAsync()
    {
        try
        {
            _sanitizationParametersXml =
                _sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting
                    .SanitizationParametersXml);

            // Preferences are required before anything is launched. This check also keeps the Trim
            // call in the message handler from running on null.
            if (string.IsNullOrEmpty(_sanitizationParametersXml))
            {
                _logger.Error("Could not find sanitization parameters.");
                // Awaiting Task.FromResult(false) returns the same result as "return false".
                return await Task.FromResult(false);
            }

            // The pre-installer is started only if its file is signed with the Blancco subject.
            // The pipe server below admits the same subject, so both checks must change together.
            if (!_certificateUtility.ValidateFileCertificate(PreInstallerExecutablePath,
                    new List<string> { DataSanitizationConstants.Blancco.BlanccoCertificateSubject }))
            {
                _logger.Error("Invalid File Signature.");
                return false;
            }

            // Any running pre-installer instance is ended before a new one starts. A false result
            // stops the run before the pipe is hosted.
            if (!_ddacProcessUtility.KillProcess(DataSanitizationConstants.Blancco.BlanccoPreinstallProcessName))
            {
                _logger.Error("Failed to kill Preinstaller process.");
                return false;
            }

            // The pipe must be listening before the pre-installer starts. The tool receives the
            // pipe name as an argument and asks for preferences and proxy settings while it runs.
            if (!TryHostDataSanitizationPipeServer())
            {
                _logger.Error("Failed to host Data Sanitization Named Pipe Server.");
                return false;
            }

            // The timer caps the pipe's lifetime independently of the process wait. For example,
            // the timer fires at 90 * 1000 = 90000 ms, while the process may run for up to 300000
            // ms. After 90 s the tool can no longer fetch data even if it is still running.
            InitializeDataSanitizationTimer();

            // The value 0 is passed as the tool's --timeout argument.
            var initialDiskManagementWindowTime = 0;
            var blanccoArguments = $"--timeout={initialDiskManagementWindowTime} " +
                                   $"--extract_wireless_settings " + // the key attributes in XML are stored in HDD, so we need to extract wireless settings to the host side hence this is must enable attribute
                                   $"--hide " +
                                   $"--force " +
                                   $"--image=\"{SanitizationOsImageFilePath}\" " +
                                   $"--named_pipe=\"{DataSanitizationConstants.Blancco.DataSanitizationPipeName}\"";
            // The timeout is 300 * 1000 = 300000 ms. StartProcessAndReadOutput stops the tool when
            // it is exceeded and returns exit code -1, which fails below.
            var blanccoWaitTimeInMilliSeconds = DataSanitizationConstants.Misc.BlanccoPreinstallerCommandTimeoutMilliseconds;

            //Start Process and wait for Command execution
            ProcessOutput processOutput =
                _ddacProcessUtility.StartProcessAndReadOutput(
                    PreInstallerExecutablePath,
                    blanccoArguments,
                    timeout: blanccoWaitTimeInMilliSeconds);

            // Only exit code 0 counts as success. Any other code is logged and returns false.
            if (processOutput.ExitCode != 0)
            {
                _logger.Error($"PreInstaller Error Exit Code : {processOutput.ExitCode}");
                return false;
            }

            _logger.Info("PreInstaller has been executed successfully.");
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to execute sanitization command : " + ex.Message);
            return false;
        }
        finally
        {
            // Cleanup always runs, whatever the outcome. The pipe therefore lives no longer than
            // the shorter of the pre-installer run and the timer interval.
            StopDataSanitizationPipeServer();
            if (_dataSanitizationNamedPipeTimer != null)
            {
                // Unsubscribe before disposing, so an Elapsed event that arrives late cannot run
                // cleanup on a timer that is being torn down.
                _dataSanitizationNamedPipeTimer.Elapsed -= OnNamedPipeTimerElapsed;
                _dataSanitizationNamedPipeTimer?.Stop();
                _dataSanitizationNamedPipeTimer?.Dispose();
                _dataSanitizationNamedPipeTimer = null;
            }
        }
    }

    #region NamedPipe Messaging
    /// <summary>
    /// Hosts the data Sanitization Named Pipe
    /// </summary>
    /// <returns>True if the pipe server has been hosted, else false.</returns>
    private bool TryHostDataSanitizationPipeServer()
    {
        try
        {
            _logger.Info("Attempting to Host Data Sanitization Named Pipe Server");
            if (_dataSanitizationPipeServer == null)
            {
                List<string> allowedCertList = new List<string>
                    { DataSanitizationConstants.Blancco.BlanccoCertificateSubject };

                _dataSanitizationPipeServer = _pipeServerFactory.CreatePipeServer(
                    DataSanitizationConstants.Blancco.DataSanitizationPipeName, allowedCertList);
            }

            // Removing the handler before adding it means a reused server never has the handler
            // attached twice, which would send each reply twice.
            _dataSanitizationPipeServer.OnMessageReceived -= OnDataSanitizationMessageReceived;
            _dataSanitizationPipeServer.OnMessageReceived += OnDataSanitizationMessageReceived;
            _dataSanitizationPipeServer.Start();

            return true;
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to host named pipe for Blancco Pre-Installer: " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// This callback method will be invoked when the message has been received from blancco via named pipe.
    /// </summary>
    /// <param name="sender">Message Sender Object.</param>
    /// <param name="e">Message Event Object.</param>
    private async void OnDataSanitizationMessageReceived(object sender, MessageEventArgs e)
    {
        try
        {
            _logger.Debug("Message Received :" + e.Message);
            // The timer callback or the finally block may already have nulled the server while a
            // message was still being delivered.
            if (_dataSanitizationPipeServer == null)
            {
                _logger.Error("Pipe Server is not available.");
                return;
            }

            if (!string.IsNullOrWhiteSpace(e.Message))
            {
                // Commands are matched ignoring case. For example, "GETPROXYDETAILS" is handled
                // like "getProxyDetails".
                if (e.Message.Equals(DataSanitizationConstants.Blancco.GetProxyDetailsNamedPipeCommand,
                        StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger.Debug("received getprxy");
                    var proxyRoot = new ProxyConfigurationRoot
                    {
                        Configuration = new ProxyConfiguration()
                        {
                            Proxy = GetProxyDetails()
                        }
                    };

                    var serializedProxyDetails = proxyRoot.ToSerializedXml(prettyPrint: true);
                    await _dataSanitizationPipeServer.SendMessageAsync(serializedProxyDetails);
                }
                else if (e.Message.Equals(DataSanitizationConstants.Blancco.GetPreferenceNamedPipeCommand,
                             StringComparison.InvariantCultureIgnoreCase))
                {
                    // The stored preferences XML is sent unchanged except for surrounding
                    // whitespace.
                    await _dataSanitizationPipeServer.SendMessageAsync(_sanitizationParametersXml.Trim());
                }
                else
                {
                    _logger.Warning("Invalid Command Received.");
                }
            }
            else
            {
                _logger.Error("Invalid Empty Message received.");
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Error while sending message : " + ex.Message);
        }
    }

    /// <summary>
    /// Gets the proxy details.
    /// </summary>
    /// <returns>ProxyDetails.</returns>
    private ProxyDetails GetProxyDetails()
    {
        Proxy proxyDetails = CentralDataStore.GetProxyAsync().GetAsyncResult();

        ProxyDetails proxy;

        // When there is no stored proxy, or the option is None, an empty ProxyDetails is still
        // serialized and sent, so the tool always receives a reply.
        if (proxyDetails == null || proxyDetails.ProxyOption == EProxyOption.None)
        {
            proxy = new ProxyDetails();
        }
        else
        {
            // The password is sent as the stored text and marked Encrypted = false. The port is
            // converted to its string form.
            proxy = new ProxyDetails()
            {
                UserName = proxyDetails.ProxyUserName,
                Password = new ProxyPassword()
                {
                    Encrypted = false,
                    Text = proxyDetails.ProxySecretCode
                },
                Port = proxyDetails.ProxyPort.ToString(),
                Address = proxyDetails.ProxyAddress
            };
        }

        return proxy;
    }

    /// <summary>
    /// Brings down the Data Sanitization Pipe Server
    /// </summary>
    private void StopDataSanitizationPipeServer()
    {
        try
        {
            _logger.Info("Attempting to stop the Data Sanitization Named Pipe Server");
            if (_dataSanitizationPipeServer != null)
            {
                // Stop is called before the handler is detached. Any exception is only logged,
                // because this runs from the finally block and from the timer callback.
                _dataSanitizationPipeServer.Stop();
                _dataSanitizationPipeServer.OnMessageReceived -= OnDataSanitizationMessageReceived;
                // Nulling the field makes a later message report that the server is unavailable,
                // and makes a second stop call do nothing.
                _dataSanitizationPipeServer = null;
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Error occurred while stopping blancco pipe server service: " + ex.Message);
        }
    }
    #endregion

    #region Common Private Methods

    #region Named Pipe Timer

    /// <summary>
    /// Initializes data sanitization timer to listen pipe messages from blancco
    /// </summary>
    private void InitializeDataSanitizationTimer()
    {
        try
        {
            if (_dataSanitizationNamedPipeTimer == null)
            {
                _dataSanitizationNamedPipeTimer = _timerUtility.CreateTimer();
            }

            if (_dataSanitizationNamedPipeTimer != null)
            {
                // Stopping before setting the interval makes a reused timer start a full countdown
                // instead of keeping time already elapsed.
                _dataSanitizationNamedPipeTimer.Stop();
                _dataSanitizationNamedPipeTimer.Elapsed -= OnNamedPipeTimerElapsed;
                _dataSanitizationNamedPipeTimer.Elapsed += OnNamedPipeTimerElapsed;
                _dataSanitizationNamedPipeTimer.Interval = DataSanitizationConstants.Blancco.DataSanitizationPipeServerActiveTimeMilliSeconds;
                _dataSanitizationNamedPipeTimer.Start();
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to initialize Data Sanitization Timer | Error : " + ex.Message);
        }
    }

    /// <summary>
    /// Callback triggered when timer elapsed
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="e">Elapsed event</param>
    private void OnNamedPipeTimerElapsed(object sender, ElapsedEventArgs e)
    {
        try
        {
            _logger.Info("OnNamedPipeTimerElapsed");
            // Both this callback and the finally block clean up. Because of the null check,
            // whichever runs second does nothing to the timer.
            if (_dataSanitizationNamedPipeTimer != null)
            {
                // The pipe is stopped first, so no further requests are served once the window has
                // closed.
                StopDataSanitizationPipeServer();
                _dataSanitizationNamedPipeTimer.Elapsed -= OnNamedPipeTimerElapsed;
                _dataSanitizationNamedPipeTimer?.Stop();
                _dataSanitizationNamedPipeTimer?.Dispose();
                _dataSanitizationNamedPipeTimer = null;
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Some error occurred at OnNamedPipeTimerElapsed | Error : " + ex.Message);
        }
    }

    #endregion
    #endregion
}

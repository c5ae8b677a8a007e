using System;
using System.Net;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    /// <summary>
    /// This will handle the command to download and save the sanitization parameter for DDAC.
    /// </summary>
    public class SanitizationParametersApi : BaseHandler
    {
        #region private members & properties

        /// <summary>
        /// For getting the agent related tasks.
        /// </summary>
        private readonly IAgent _agent;

        /// <summary>
        /// For handling the agent service and provide the required detail
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Flow manager that manages publishing the event o caller futher in the flow.
        /// </summary>
        private readonly IFlowManager _flowManager;

        /// <summary>
        /// For calling the interface of REST to perform that. This will be utilized to get the cipher.
        /// </summary>
        private readonly IDdacSatdRestInterface _ddacSatdRestInterface;

        /// <summary>
        /// To terminate the DDAC sub agent.
        /// </summary>
        private readonly IDdacTerminateUtility _terminateUtility;

        /// <summary>
        /// For calling the DB related task and overcome the DB lock exception
        /// </summary>
        private readonly ISanitizationDataAccess _sanitizationDataAccess;

        /// <summary>
        /// Central data store access to save the information in the database.
        /// </summary>
        private ICentralDataStore CentralDataStore => _pluginResolver.GetExternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;

        /// <summary>
        /// Decrypts the downloaded parameters XML with the symmetric key that was itself recovered
        /// with the device RSA key.
        /// </summary>
        private readonly IAesGcmEncryptionDecryption _aesGcmEncryptionDecryption;

        /// <summary>
        /// Logger for logging the file activities
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(SanitizationParametersApi));

        #endregion

        /// <summary>
        /// Constructor to initialize the dependencies.
        /// </summary>
        /// <param name="pluginResolver">Plugin Mange to get the plugin</param>
        public SanitizationParametersApi(IPluginResolver pluginResolver, IFlowManager flowManager, IDdacUtilityManager ddacUtilityManager, IMessageRouterManager messageRouterManager, IDdacSatdRestInterface ddacSatdRestInterface, ISanitizationDataAccess sanitizationDataAccess, IAesGcmEncryptionDecryption aesGcmEncryptionDecryption) : base(messageRouterManager)
        {
            // The agent is taken from the static manager rather than injected, so it must be set
            // before this handler is built.
            _agent = DataSanitizationManager.Agent;
            _pluginResolver = pluginResolver;
            _flowManager = flowManager;
            _ddacSatdRestInterface = ddacSatdRestInterface;
            _sanitizationDataAccess = sanitizationDataAccess;
            _terminateUtility = ddacUtilityManager.GetUtility<IDdacTerminateUtility>();
            _aesGcmEncryptionDecryption = aesGcmEncryptionDecryption;
        }

        /// <summary>
        /// Perform the operation to get and save the sanitization parameters.
        /// </summary>
        /// <param name="message">Carries the command details.</param>
        public override void Invoke(BaseCommand message)
        {
            // The whole command is serialized into the debug log, so anything carried in it ends
            // up in the log.
            _logger.Debug($"Command : {System.Text.Json.JsonSerializer.Serialize(message)}");
            // An unparsable or foreign command returns without signalling, leaving the step status
            // to whichever handler owns that step.
            if (!Enum.TryParse(message.Command, out EPipelineStep pipeLineStep))
            {
                _logger.Warning($"Invalid Command.");
                return;
            }

            if (pipeLineStep != EPipelineStep.DdacConfiguration)
            {
                _logger.Warning($"Invalid Step : {pipeLineStep}");
                return;
            }

            // A non-empty saved XML means the download and decryption are skipped, so the step
            // runs its network work only once until that setting is cleared.
            bool isXmlDataPresent = !(string.IsNullOrEmpty(_sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting.SanitizationParametersXml)));
            if (!isXmlDataPresent)
            {
                _logger.Info("Fetching the symmetric key and sanitization XML...");
                // The process-wide default proxy is replaced here, which affects every later
                // WebRequest in the process, not only this call.
                WebRequest.DefaultWebProxy = ProxyUtility.ConvertProxyToWebProxy(CentralDataStore.GetProxyAsync().GetAsyncResult());
                SanitizationParametersResponse response = _ddacSatdRestInterface.GetSanitizationParameters();
                // Both ciphers are required; the key without the XML, or the reverse, cannot
                // produce usable parameters.
                if (string.IsNullOrEmpty(response.ParametersXmlCipher) || string.IsNullOrEmpty(response.SymmetricKeyCipher))
                {
                    HandleError("The sanitization parameter or symmetric key is empty");
                    return;
                }

                // The key must be decrypted first because it is the secret that unlocks the XML
                // cipher below.
                string symmetricKey = ExtractAndDecryptSymmetricKey(response);
                if (string.IsNullOrEmpty(symmetricKey))
                {
                    HandleError("Failed to decrypt the symmetric key.");
                    return;
                }

                // Whitespace-only output is treated as a failed decryption, which is stricter than
                // the empty check on the key.
                string decryptedXml = _aesGcmEncryptionDecryption.Decrypt(response.ParametersXmlCipher, symmetricKey);
                if (string.IsNullOrWhiteSpace(decryptedXml))
                {
                    HandleError("Failed to decrypt the SanitizationParametersXml file.");
                    return;
                }

                // The plain XML is handed over with isEncrypted set, so it is stored encrypted
                // rather than as downloaded.
                _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.SanitizationParametersXml, decryptedXml, isEncrypted: true);
                // The silent notification flag is only written when the server sends it, so an
                // earlier stored value survives an empty header.
                if (!string.IsNullOrEmpty(response.SilentNotificationHeader))
                {
                    _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.SilentNotificationEnabled, response.SilentNotificationHeader);
                }

                // Reading back confirms the save actually landed, rather than trusting the write
                // call.
                isXmlDataPresent = !string.IsNullOrEmpty(_sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting.SanitizationParametersXml));
            }

            if (isXmlDataPresent)
            {
                _logger.Info($"SanitizationParametersXml is present in database.");
                // Success is signalled both when the XML was already cached and when it was just
                // fetched.
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
            else
            {
                _logger.Error($"SanitizationParametersXml is not available.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
                _terminateUtility.TerminateDdacSubAgent();
            }
        }

        /// <summary>
        /// Thsi sextract and decrypt the data
        /// </summary>
        /// <param name="response">this shold be Sanitzation Parameter Response</param>
        /// <returns></returns>
        private string ExtractAndDecryptSymmetricKey(SanitizationParametersResponse response)
        {
            // Any exception, including a bad Base64 string, is turned into an empty key so the
            // caller reports it through HandleError.
            try
            {
                _logger.Info("Decrypting the symmetric key...");
                // The device key pair lives in the central data store; without it the server
                // cipher cannot be opened.
                string deviceKey = CentralDataStore.GetAppSettingsValueAsync(EAppSetting.DeviceKeyPair).GetAsyncResult();
                if (string.IsNullOrEmpty(deviceKey))
                {
                    _logger.Error($"Failed to get the device key pair. So, unable to decrypt the symmetric key");
                    return string.Empty;
                }
                // The cipher arrives as Base64 text and must be turned into bytes before RSA
                // decryption.
                string symmetricKey = AsymmetricValidation.DecryptUsingRSAKey(Convert.FromBase64String(response.SymmetricKeyCipher), deviceKey, true);

                if (string.IsNullOrEmpty(symmetricKey))
                {
                    _logger.Error("Failed to decrypt the symmetric key.");
                    return string.Empty;
                }

                _logger.Info("Symmetric key decrypted successfully.");
                return symmetricKey;
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to decrypt the symmetric key - {exception.Message}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Every failure path both marks the step failed and stops the sub-agent, so no later step
        /// runs on missing parameters.
        /// </summary>
        private void HandleError(string message)
        {
            _logger.Error(message);
            _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
            _terminateUtility.TerminateDdacSubAgent();
        }
    }
}

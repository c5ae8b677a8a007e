using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Model;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    /// <summary>
    /// Exposes utility to manage process
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Handles process start and failure. Not recommended to execute in build-servers.")]
    public class DdacProcessUtility : IDdacProcessUtility
    {
        #region Members

        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacProcessUtility));

        #endregion

        #region Methods       
               
        /// <summary>
        /// Method to execute the process and read the standard output
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        /// <param name="workingDirectory"></param>
        /// <param name="timeout">Timeout period</param>
        /// <returns><see cref="ProcessOutput"/> Holds process exit code and standard output</returns>
        public ProcessOutput StartProcessAndReadOutput(string fileName, string arguments, string workingDirectory = null, int timeout = 60000)
        {
            // ExitCode stays -1 and StdOutput stays empty whenever the process cannot be started
            // or throws, so callers can treat -1 as "did not run".
            var processOutput = new ProcessOutput() { ExitCode = -1, StdOutput = string.Empty };

            try
            {
                _logger.Info($"Attempting to execute process : {fileName}.");
                using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    WorkingDirectory = workingDirectory,
                }))
                {
                    // Process.Start can return null when no new process is started, in which case
                    // the defaults are returned.
                    if (process != null)
                    {
                        // Output is read while waiting, so the child cannot stall on a full output
                        // pipe. The exit and the end of output are each waited for up to the
                        // timeout; a child that passes it is stopped and the -1 default returned.
                        var readOutput = process.StandardOutput.ReadToEndAsync();
                        if (!process.WaitForExit(timeout) || !readOutput.Wait(timeout))
                        {
                            process.Kill(true);
                            return processOutput;
                        }
                        processOutput.StdOutput = readOutput.Result;
                        processOutput.ExitCode = process.ExitCode;
                        _logger.Info($"Process :{fileName} | ExitCode: {process.ExitCode}");
                        return processOutput;
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error($"Exception occurred while starting process : {fileName} : {exception.Message}");
            }

            return processOutput;
        }

        /// <summary>
        /// Kill the process if already running
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public bool KillProcess(string processName)
        {
            try
            {
                _logger.Info($"Attempting to kill process {processName} if running.");

                // An empty array means no match, and the method then returns true with nothing
                // killed.
                var processes = System.Diagnostics.Process.GetProcessesByName(processName);

                foreach (var process in processes)
                {
                    // The first process that fails to die stops the loop, leaving any later
                    // matches running, and returns false.
                    process.Kill();
                }

                return true;
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to kill process {processName} | Error : {exception.Message}");
                return false;
            }
        }

        #endregion
    }
}

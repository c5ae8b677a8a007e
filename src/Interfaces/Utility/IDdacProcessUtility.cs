using Torritix.SupportAssist.Client.Plugin.DataSanitization.Model;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
/// Handles process related operations.
///</summary>
public interface IDdacProcessUtility : IDdacUtility
{
    /// <summary>
    /// Starts the process and reads the output
    /// </summary>
    /// <param name="fileName">Name of the file to be executed.</param>
    /// <param name="arguments">Command line arguments.</param>
    /// <param name="workingDirectory">Working directory to be set.</param>
    /// <param name="timeout">Time to be waited for the execution to be completed.</param>
    /// <returns>Process Output</returns>
    /// <remarks>
    /// If the operation exceeds the timeout period, the process is stopped and exit code -1 is returned.
    /// </remarks>
    ProcessOutput StartProcessAndReadOutput(string fileName, string arguments, string workingDirectory = null,
        int timeout = 60 * 1000);

    /// <summary>
    /// To kill the process.
    /// </summary>
    /// <param name="processName">Name of the process to be terminated.</param>
    /// <returns>True when the process is killed and False if the process is not found or is not able to be terminated.</returns>
    bool KillProcess(string processName);
}

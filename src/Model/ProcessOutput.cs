namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Model
{
    public class ProcessOutput
    {
        /// <summary>
        /// Process Exit code.
        /// </summary>
        public int ExitCode { get; set; }

        /// <summary>
        /// Standard console output
        /// </summary>
        public string StdOutput { get; set; }

        /// <summary>
        /// The format is used for log output.
        /// </summary>
        public override string ToString()
        {
            return $"Exit Code : {ExitCode} | StdOut : {StdOutput}";
        }
    }
}

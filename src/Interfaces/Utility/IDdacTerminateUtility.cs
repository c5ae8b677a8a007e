namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
///To perform process shutdown under certain conditions.
///</summary>
public interface IDdacTerminateUtility : IDdacUtility
{
    /// <summary>
    /// To kill the sub agent.
    /// </summary>
    void TerminateDdacSubAgent();
}

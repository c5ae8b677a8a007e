using System.Collections.Generic;
using Torritix.SupportAssist.Client.Diagnostics;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Flow;

/// <summary>
/// It will hold all the methods which will generate dynamic flow to run as per required.
/// </summary>
public interface IFlowFactory
{
    /// <summary>
    /// Defines the CabDownloadWorkFlow
    /// </summary>
    /// <returns>List of Flow Steps</returns>
    List<IFlowStep> CreateDownloadFlowSteps();

    /// <summary>
    /// To Create a flow for Sanitization.
    /// </summary>
    /// <param name="validateNotification">To validate the notification, if this is true, then close all ddac notifications and 
    /// validate the win ids and, if false, validate the command time (start time) then create sanitization.
    /// After that, we initiate the job (HTTP + Pipe) and proceed further. </param>
    /// <returns>List of Flow Steps</returns>
    List<IFlowStep> CreateSanitizationFlowSteps(bool validateNotification);
}

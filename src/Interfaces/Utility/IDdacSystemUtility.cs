using System;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
///To handle all the system related operations.
///</summary>
public interface IDdacSystemUtility : IDdacUtility
{
    /// <summary>
    /// Checks if user is logged in.
    /// </summary>
    /// <returns>True or False.</returns>
    bool IsUserLoggedIn();

    /// <summary>
    /// Introduces a task delay.
    /// </summary>
    /// <param name="delay">Timespan to introduce wait.</param>
    /// <returns>Async method result.</returns>
    Task AddDelayAsync(TimeSpan delay);
}

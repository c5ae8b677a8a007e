using Torritix.SupportAssist.Client.DomainModel.Sanitization;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;

/// <summary>
/// Handler invoked when the sanitization status changes.
/// </summary>
/// <param name="args">Event Arguments.</param>
public delegate void OnStatusChangedNotificationHandler(SanitizationStatusChangedEventArgs args);

/// <summary>
/// Notifier Interface for notifying the status.
/// </summary>
public interface ISanitizationStatusNotifier
{
    /// <summary>
    /// Sets the notifier. 
    /// </summary>
    /// <param name="handler">Handler to be invoked on status change.</param>
    void SetNotifier(OnStatusChangedNotificationHandler handler);

    /// <summary>
    /// Notify the status to the subscriber.
    /// </summary>
    /// <param name="args">Event Arguments.</param>
    void Notify(SanitizationStatusChangedEventArgs args);
}

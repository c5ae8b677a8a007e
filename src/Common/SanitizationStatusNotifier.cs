using Torritix.SupportAssist.Client.DomainModel.Sanitization;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common
{
    public class SanitizationStatusNotifier : ISanitizationStatusNotifier
    {
        /// <summary>
        /// Holds one handler at a time; it stays null until SetNotifier is called.
        /// </summary>
        private OnStatusChangedNotificationHandler _handler;

        /// <summary>
        /// Sets the notifier
        /// </summary>
        /// <param name="handler">Handler invoked on status changes</param>
        public void SetNotifier(OnStatusChangedNotificationHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Notifies the status to external callbacks for sanitization status
        /// </summary>
        /// <param name="args">Status change arguments</param>
        public void Notify(SanitizationStatusChangedEventArgs args)
        {
            // When no handler is set, the notification is silently dropped.
            _handler?.Invoke(args);
        }
    }
}

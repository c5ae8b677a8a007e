// Stand-in for the client agent's framework: the agent contract, its event arguments, the scheduler
// configuration and the plug-in annotations. Only the members the plug-in and the example host use.
namespace Torritix.Client.Framework.Interfaces
{
    using Torritix.Client.Framework.Common;

    /// <summary>
    /// The agent that loads the plug-ins.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Gets the plug-ins that the agent has loaded.
        /// </summary>
        IReadOnlyList<object> Plugins { get; }

        /// <summary>
        /// Raises an event to the host.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        void RaiseEvent(string eventName, object sender, EventManagerArgs args);
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Arguments of an agent event.
    /// </summary>
    public class EventManagerArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments with their data.
        /// </summary>
        /// <param name="data">Data carried by the event.</param>
        public EventManagerArgs(object data)
        {
            Data = data;
        }

        /// <summary>Data carried by the event.</summary>
        public object Data { get; }

        /// <summary>Name of the event.</summary>
        public string EventName { get; set; }

        /// <summary>Tag of the event.</summary>
        public string Tag { get; set; }
    }

    /// <summary>
    /// What primarily triggers a scheduled job.
    /// </summary>
    public enum PrimaryTriggerCondition
    {
        /// <summary>Fires repeatedly after an interval.</summary>
        Interval,

        /// <summary>Fires once at a time.</summary>
        Time
    }

    /// <summary>
    /// Further conditions a scheduled job waits for.
    /// </summary>
    public enum SecondaryTriggerCondition
    {
        /// <summary>The internet connection is available.</summary>
        InternetConnectionAvailable
    }

    /// <summary>
    /// Configuration of a scheduled job.
    /// </summary>
    public class SchedulerConfiguration
    {
        /// <summary>Primary trigger.</summary>
        public PrimaryTriggerCondition PrimaryTriggerCondition { get; set; }

        /// <summary>Secondary triggers.</summary>
        public List<SecondaryTriggerCondition> SecondaryTriggerConditions { get; set; } = [];

        /// <summary>Interval, or time from now, in minutes.</summary>
        public int TimeIntervalInMinutes { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"{PrimaryTriggerCondition} {TimeIntervalInMinutes} min{string.Concat(SecondaryTriggerConditions.Select(c => " + " + c))}";
        }
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>Names a plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute(string id, string name) : Attribute
    {
        /// <summary>Plug-in id.</summary>
        public string Id { get; } = id;

        /// <summary>Plug-in name.</summary>
        public string Name { get; } = name;

        /// <summary>Plug-in version.</summary>
        public string Version { get; set; }
    }

    /// <summary>Describes a plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptorAttribute : Attribute
    {
        /// <summary>Description.</summary>
        public string Description { get; set; }
    }

    /// <summary>Names a plug-in's publisher.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        /// <summary>Website.</summary>
        public string Website { get; set; }

        /// <summary>Name.</summary>
        public string Name { get; set; }

        /// <summary>Support.</summary>
        public string Support { get; set; }
    }

    /// <summary>Names the interface a plug-in publishes.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PublishedInterfaceAttribute(Type type) : Attribute
    {
        /// <summary>Published interface.</summary>
        public Type Type { get; } = type;
    }
}

namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Writes log lines.
    /// </summary>
    public interface ILogger
    {
        /// <summary>Writes a debug line.</summary>
        void Debug(string message);

        /// <summary>Writes an information line.</summary>
        void Info(string message);

        /// <summary>Writes a warning line.</summary>
        void Warning(string message);

        /// <summary>Writes an error line.</summary>
        void Error(string message);

        /// <summary>Writes a fatal line.</summary>
        void Fatal(string message);
    }

    /// <summary>
    /// Hands out loggers that write <c>level [Type] message</c> lines to standard output.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Gets the logger of a type.
        /// </summary>
        /// <param name="type">Type that logs.</param>
        /// <returns>Logger.</returns>
        public static ILogger GetLogger(Type type)
        {
            return new ConsoleLogger(type.Name);
        }

        private sealed class ConsoleLogger(string name) : ILogger
        {
            public void Debug(string message) => Write("DEBUG", message);

            public void Info(string message) => Write("INFO", message);

            public void Warning(string message) => Write("WARN", message);

            public void Error(string message) => Write("ERROR", message);

            public void Fatal(string message) => Write("FATAL", message);

            private void Write(string level, string message) => Console.WriteLine($"{level} [{name}] {message}");
        }
    }
}

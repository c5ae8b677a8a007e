// Stand-in for the agent's flow manager and message router. A flow runs its steps in order; each
// step's command goes through the router to the handler named by its MessageId, and the step's status
// is what the handler signals.
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.WebServiceInfrastructure.Enum;

namespace Torritix.SupportAssist.Client.Diagnostics
{
    /// <summary>
    /// Statuses a step signals.
    /// </summary>
    public enum FlowStateSignalStatus
    {
        /// <summary>The step succeeded.</summary>
        Success,

        /// <summary>The step failed.</summary>
        Fail,

        /// <summary>The step failed.</summary>
        Failure,

        /// <summary>The flow is aborted.</summary>
        Abort,

        /// <summary>The step succeeded and a restart is pending.</summary>
        Reboot,

        /// <summary>Running flows are cancelled.</summary>
        CANCELED
    }

    /// <summary>
    /// A step of a flow.
    /// </summary>
    public interface IFlowStep
    {
        /// <summary>Name of the step.</summary>
        string Name { get; }

        /// <summary>Command sent to the step's handler.</summary>
        BaseCommand Command { get; }

        /// <summary>Longest wait for the step's status, in seconds.</summary>
        int MaxExecutionTime { get; }
    }

    /// <summary>
    /// A step of a flow.
    /// </summary>
    public class FlowStep(string name, BaseCommand command, int maxExecutionTime) : IFlowStep
    {
        /// <inheritdoc/>
        public string Name { get; } = name;

        /// <inheritdoc/>
        public BaseCommand Command { get; } = command;

        /// <inheritdoc/>
        public int MaxExecutionTime { get; } = maxExecutionTime;
    }

    /// <summary>
    /// Runs flows.
    /// </summary>
    public interface IFlowManager
    {
        /// <summary>
        /// Runs the steps in order.
        /// </summary>
        /// <param name="steps">Steps.</param>
        /// <param name="router">Router that delivers the steps' commands.</param>
        /// <param name="wait">False runs the flow in the background.</param>
        void Start(List<IFlowStep> steps, IMessageRouterManager router, bool wait = true);

        /// <summary>
        /// Signals the status of the step that runs on the calling thread; CANCELED from outside a step
        /// ends every running flow.
        /// </summary>
        /// <param name="status">Status.</param>
        void SignalStepStatusChaged(string status);
    }

    /// <summary>
    /// Runs flows, one thread each.
    /// </summary>
    public class FlowManager : IFlowManager
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(FlowManager));
        private static readonly object _lock = new();
        private static readonly List<RunningFlow> _running = [];
        private static int _started;

        [ThreadStatic]
        private static RunningFlow _current;

        /// <inheritdoc/>
        public void Start(List<IFlowStep> steps, IMessageRouterManager router, bool wait = true)
        {
            var flow = new RunningFlow();
            lock (_lock)
            {
                _running.Add(flow);
                _started++;
            }

            if (wait)
            {
                Run(flow, steps, router);
            }
            else
            {
                new Thread(() => Run(flow, steps, router)) { IsBackground = true }.Start();
            }
        }

        /// <inheritdoc/>
        public void SignalStepStatusChaged(string status)
        {
            if (_current != null)
            {
                _current.Signal(status);
                return;
            }

            if (status == nameof(FlowStateSignalStatus.CANCELED))
            {
                lock (_lock)
                {
                    _running.ForEach(flow => flow.Signal(status, cancel: true));
                }
            }
        }

        /// <summary>
        /// Waits until no flow has run for a second.
        /// </summary>
        public static void WaitUntilIdle()
        {
            int started;
            do
            {
                started = _started;
                while (_running.Count > 0)
                {
                    Thread.Sleep(100);
                }

                Thread.Sleep(1000);
            }
            while (started != _started || _running.Count > 0);
        }

        private static void Run(RunningFlow flow, List<IFlowStep> steps, IMessageRouterManager router)
        {
            var previous = _current;
            _current = flow;
            try
            {
                for (int index = 0; index < steps.Count && !flow.Canceled; index++)
                {
                    var step = steps[index];
                    _logger.Info($"Step {step.Name} ({step.Command.Command}) >>");
                    flow.Reset();
                    router.RouteMessage(step.Command);
                    string status = flow.WaitForStatus(step.MaxExecutionTime);
                    _logger.Info($"Step {step.Name} << {status ?? "no status"}");

                    if (status == nameof(FlowStateSignalStatus.Success) || status == nameof(FlowStateSignalStatus.Reboot))
                    {
                        continue;
                    }

                    int next = steps.FindIndex(index + 1, s => s.Name == status);
                    if (next < 0)
                    {
                        _logger.Info("Flow ended.");
                        return;
                    }

                    index = next - 1;
                }

                _logger.Info(flow.Canceled ? "Flow canceled." : "Flow completed.");
            }
            finally
            {
                _current = previous;
                lock (_lock)
                {
                    _running.Remove(flow);
                }
            }
        }

        private sealed class RunningFlow
        {
            private readonly SemaphoreSlim _signaled = new(0);
            private string _status;

            public bool Canceled { get; private set; }

            public void Reset()
            {
                _status = null;
                while (_signaled.CurrentCount > 0)
                {
                    _signaled.Wait();
                }
            }

            public void Signal(string status, bool cancel = false)
            {
                Canceled |= cancel;
                _status = status;
                _signaled.Release();
            }

            public string WaitForStatus(int seconds)
            {
                _signaled.Wait(TimeSpan.FromSeconds(seconds));
                return _status;
            }
        }
    }
}

namespace Torritix.SupportAssist.Client.MessageRouter
{
    /// <summary>
    /// Delivers commands to handlers.
    /// </summary>
    public interface IMessageRouterManager
    {
        /// <summary>
        /// Delivers a command to the handler whose name, less a trailing "Api", is its MessageId.
        /// </summary>
        /// <param name="command">Command.</param>
        void RouteMessage(BaseCommand command);
    }

    /// <summary>
    /// Sets up the message router.
    /// </summary>
    public static class MessageRouterContainer
    {
        /// <summary>
        /// Registers the message router.
        /// </summary>
        /// <param name="services">Services.</param>
        /// <param name="sources">Client sources the router serves.</param>
        public static void InitializeMessageRouter(ServiceCollection services, List<EClientSource> sources)
        {
            services.AddSingleton<IMessageRouterManager, MessageRouterManager>();
        }
    }

    /// <summary>
    /// Delivers commands to the handlers of the service provider, resolved when first needed.
    /// </summary>
    public class MessageRouterManager(IServiceProvider serviceProvider) : IMessageRouterManager
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(MessageRouterManager));
        private List<IBaseHandler> _handlers;

        /// <inheritdoc/>
        public void RouteMessage(BaseCommand command)
        {
            _handlers ??= serviceProvider.GetServices<IBaseHandler>().ToList();
            var handler = _handlers.FirstOrDefault(h => HandlerName(h) == command.MessageId);
            if (handler == null)
            {
                _logger.Error($"No handler for {command.MessageId}.");
                return;
            }

            handler.Invoke(command);
        }

        private static string HandlerName(IBaseHandler handler)
        {
            string name = handler.GetType().Name;
            return name.EndsWith("Api") ? name[..^3] : name;
        }
    }
}

namespace Torritix.SupportAssist.Client.MessageRouter.Handler
{
    /// <summary>
    /// A handler of routed commands.
    /// </summary>
    public interface IBaseHandler
    {
        /// <summary>Handles a command.</summary>
        void Invoke(BaseCommand message);
    }

    /// <summary>
    /// Base of the handlers.
    /// </summary>
    public abstract class BaseHandler(IMessageRouterManager messageRouterManager) : IBaseHandler
    {
        /// <summary>The router that delivers to this handler.</summary>
        protected IMessageRouterManager MessageRouterManager { get; } = messageRouterManager;

        /// <inheritdoc/>
        public abstract void Invoke(BaseCommand message);
    }
}

// Stand-in for agent services that the plug-in only registers and never calls: the native imports,
// the service window launcher, the key code converter and the client source names.
namespace Discovery.DCF.Interfaces
{
    /// <summary>Native imports of the agent.</summary>
    public interface IDllImports
    {
    }

    /// <summary>Native imports of the agent.</summary>
    public class DllImports : IDllImports
    {
    }
}

namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    /// <summary>Launches the agent's service window.</summary>
    public interface IServiceWindowLauncher
    {
    }

    /// <summary>Launches the agent's service window.</summary>
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
    }
}

namespace Torritix.SupportAssist.Client.Utilities.KeyCodeConverters
{
    /// <summary>Converts key codes.</summary>
    public interface IKeyCodeConverter
    {
    }

    /// <summary>Converts key codes.</summary>
    public class KeyCodeConverter : IKeyCodeConverter
    {
    }
}

namespace Torritix.SupportAssist.Client.WebServiceInfrastructure.Enum
{
    /// <summary>Sources of client messages.</summary>
    public enum EClientSource
    {
        /// <summary>The data sanitization plug-in.</summary>
        DdacPlugin
    }
}

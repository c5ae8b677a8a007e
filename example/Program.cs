// Example host: plays the client agent that loads the data sanitization plug-in. It starts the stand-in
// host, loads and starts the plug-in, prints its status and agent events, then reads one command a line.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Sanitization;
using Torritix.SupportAssist.Client.Host;
using Torritix.SupportAssist.Client.Plugin.DataSanitization;

const string Usage = "commands: sanitize [unix-seconds] | action <ESanitizationAction> | notify <ENotificationName> <ESanitizationNotificationAction> | info | stop";

using var host = StandInHost.Start();
// Handlers are attached before OnStartPlugin, so agent events and status changes raised while the
// plug-in starts are printed too.
host.Agent.EventRaised += (name, args) => Console.WriteLine($"AGENT EVENT {name}");
IDataSanitization plugin = new DataSanitizationManager(host.Agent);
plugin.OnStatusChanged += (sender, args) => Console.WriteLine($"STATUS {args}");
plugin.OnStartPlugin();

string line;
// The loop ends only when input ends, since ReadLine returns null; "stop" stops the plug-in but
// keeps reading commands.
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces give no empty words, so "sanitize   1700" matches the two-word pattern.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words)
    {
        case ["sanitize"]:
            await plugin.SanitizeAsync(null);
            break;
        // A time that does not parse as a long, such as "sanitize soon", matches no case and
        // prints the usage.
        case ["sanitize", var time] when long.TryParse(time, out long commandTime):
            await plugin.SanitizeAsync(new SanitizationParameters { CommandTime = commandTime });
            break;
        case ["action", var name] when Enum.TryParse(name, out ESanitizationAction action):
            await plugin.HandleSanitizationActionAsync(action);
            break;
        // Both names must parse, or the line falls through to the usage text.
        case ["notify", var name, var button] when Enum.TryParse(name, out ENotificationName notification) && Enum.TryParse(button, out ESanitizationNotificationAction action):
            await plugin.HandleNotificationActionAsync(notification, action);
            break;
        case ["info"]:
            var info = plugin.GetAgentPluginInfo();
            Console.WriteLine($"PLUGIN {info.PluginName} {info.PluginGuid} v{info.PluginVersion} enabled={info.PluginEnabled} service={await plugin.GetServiceTypeAsync()}");
            break;
        case ["stop"]:
            plugin.OnStopPlugin();
            break;
        default:
            Console.WriteLine(Usage);
            break;
    }
}

// This runs before the host declared with "using var" is disposed at the end of the program.
StandInHost.WaitUntilIdle();

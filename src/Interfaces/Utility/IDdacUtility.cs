namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
/// Marks a DDAC utility that the utility manager hands out.
///</summary>
public interface IDdacUtility
{
}

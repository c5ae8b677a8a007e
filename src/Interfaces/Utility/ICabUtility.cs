namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
///To hold all methods regarding decompression of Cab files.
///</summary>
public interface ICabUtility : IDdacUtility
{
    /// <summary>
    /// Decompresses the cab file.
    /// </summary>
    /// <param name="cabFilePath">Cab File Path.</param>
    /// <param name="targetLocation">Target Location.</param>
    /// <returns>Decompression is Successful (True) or Failed (False) .</returns>
    bool DecompressCabFile(string cabFilePath, string targetLocation);
}

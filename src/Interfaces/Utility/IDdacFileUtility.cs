using System.IO;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
///Performs file related actions
///</summary>
public interface IDdacFileUtility : IDdacUtility
{
    /// <summary>
    /// Check if Directory Exists.
    /// </summary>
    /// <param name="path">Path to the Directory.</param>
    /// <returns>True OR False</returns>
    bool DirectoryExists(string path);

    /// <summary>
    /// Creates Directory.
    /// </summary>
    /// <param name="path">Path to the Directory.</param>
    /// <returns>Directory Info.</returns>
    DirectoryInfo CreateDirectory(string path);

    /// <summary>
    /// Deletes Directory.
    /// </summary>
    /// <param name="path">Path to the Directory.</param>
    /// <param name="recursive">Flag to perform recursive delete.</param>
    /// <returns>True OR False</returns>
    bool DeleteDirectory(string path, bool recursive);

    /// <summary>
    /// Checks if File Exists.
    /// </summary>
    /// <param name="fileName">Name and Path of the File.</param>
    /// <returns>True OR False</returns>
    bool FileExists(string fileName);

    /// <summary>
    /// Deletes File.
    /// </summary>
    /// <param name="fileName">Name and Path of the File.</param>
    bool DeleteFile(string fileName);

    /// <summary>
    /// Returns the Product Version of the file.
    /// </summary>
    /// <param name="fileName">File Path.</param>
    /// <returns>Product Version.</returns>
    /// <remarks>VersionInfo.ProductVersion will return Git Hash as well. This method is used to omit Git Hash.</remarks>
    public string GetProductVersion(string fileName);
}

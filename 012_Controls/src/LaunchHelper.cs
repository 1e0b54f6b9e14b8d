/*
 * Unpacks every entry of an archive in the product data folder into a new random temp folder and
 * starts a program from there. Returns null on success, or an error key naming the stage that
 * failed.
 */
using System;
using System.IO;
using PlatformTools.ext;

internal static class LaunchHelper
{
    private static readonly string SourceArchivePath = Program.GetProductDataPath() + "BinApp.map";

    public static string ExtractAndLaunch()
    {
        string tempPath;
        try
        {
            tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempPath);
        }
        catch
        {
            return "Cantsetupworkenvironment";
        }

        try
        {
            // Entries go into a fixed subfolder of the new temp folder.
            tempPath += "\\538572";
            ZipPackage package = new ZipPackage(SourceArchivePath);
            for (int i = 0; i < package.GetEntryCount(); ++i)
                package[i].Unpack(tempPath, true);
        }
        catch
        {
            return "Cantextractresfromarchive";
        }

        // The architecture string selects the x64 or x86 variant in the launch command.
        bool started = ProcessHelper.ExecuteProgramAsync(
            string.Format(StringLookup.Get(-1511623080), tempPath,
                Environment.Is64BitOperatingSystem ? "x64" : "x86"), null, null);
        if (!started) return "CantprefetchreportApp";
        return null;
    }

    /// <summary>
    /// Always returns false.
    /// </summary>
    public static bool IsEnabled()
    {
        return false;
    }
}

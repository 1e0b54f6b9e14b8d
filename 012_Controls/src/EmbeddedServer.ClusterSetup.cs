using System;
using System.IO;
using System.Text;
using PlatformTools.ext;

internal static partial class EmbeddedServer
{
    /// <summary>
    /// Creates the database cluster; returns the error text, or null.
    /// </summary>
    private static string InitializeClusterAlt(string binPath, string dataPath)
    {
        // The admin password reaches the init program in a file, which is removed once it ended.
        var passwordFile = Path.GetTempFileName();
        try
        {
            File.WriteAllText(passwordFile, sAdminPassword, new UTF8Encoding(bStripBOM));
            var output = string.Empty;
            if (ProcessHelper.ExecuteProgram(string.Concat(binPath, StringLookup.Get(-1511622780)),
                string.Format(StringLookup.Get(-1511622759), dataPath, sAdminLogin, passwordFile), null, ref output) != 0)
                return output;
            return null;
        }
        finally
        {
            File.Delete(passwordFile);
        }
    }

    private sealed partial class ConfigFile
    {
        /// <summary>
        /// Sets the key's value on its active line, or, without one, on its first commented-out
        /// line, which so becomes active; a key the file does not name is not added.
        /// </summary>
        public void SetValue(string key, string value)
        {
            var index = -1;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].TrimStart('#').TrimStart();
                var separator = line.IndexOf('=');
                if (separator < 0 || line.Substring(0, separator).Trim() != key)
                    continue;
                if (!lines[i].StartsWith("#"))
                {
                    index = i;
                    break;
                }
                if (index < 0)
                    index = i;
            }
            if (index >= 0)
                lines[index] = string.Concat(key, " = ", value);
        }

        public void Save()
        {
            File.WriteAllLines(filePath, lines, new UTF8Encoding(bStripBOM));
        }
    }
}

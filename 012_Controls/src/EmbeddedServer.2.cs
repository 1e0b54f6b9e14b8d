using System;

internal static partial class EmbeddedServer
{
    /// <summary>
    /// Creates the database cluster; returns the error text, or null.
    /// </summary>
    private static string InitializeClusterAlt(string binPath, string dataPath) => throw new NotImplementedException();

    private sealed partial class ConfigFile
    {
        public void SetValue(string key, string value) => throw new NotImplementedException();
        public void Save() => throw new NotImplementedException();
    }
}

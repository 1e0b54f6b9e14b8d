using System;

namespace PlatformTools.ext
{
    /// <summary>
    /// Settings shared by the launcher and IASKUE_lite, kept in the same XmlSettings file.
    /// </summary>
    public static class LiteSharedTools
    {
        /// <summary>
        /// The launcher names the flags after its choices, the main program after what it does with
        /// them: an external database is allowed, and its structure may be updated as a part of the
        /// online assessment.
        /// </summary>
        [Flags]
        public enum DatabaseState
        {
            ExternalDB = 1,
            Allowed = ExternalDB,
            ExecuteScripts = 2,
            PartOfAssessmentOnline = ExecuteScripts
        }

        private const string SHELL_ELEVATE_KEY = "ShellElevate";
        private const string DATABASE_STATE_KEY = "ExternalDatabaseState";
        private const string DATABASE_PARAMS_KEY = "ExternalDatabase";

        public static bool GetShellElevate(this XmlSettings settings)
        {
            return settings.GetKeyBool(SHELL_ELEVATE_KEY, false);
        }

        public static void SetShellElevate(this XmlSettings settings, bool value)
        {
            settings.SetKeyValue(SHELL_ELEVATE_KEY, value);
        }

        /// <summary>
        /// Returns null when no external database was chosen.
        /// </summary>
        public static Database.ConnectionParameters GetExternalDatabaseParams(this XmlSettings settings, out DatabaseState state)
        {
            state = (DatabaseState)settings.GetKeyInt(DATABASE_STATE_KEY, 0);
            return settings.DeserializeObject<Database.ConnectionParameters>(DATABASE_PARAMS_KEY);
        }

        public static void SetExternalDatabaseParams(this XmlSettings settings, DatabaseState state, Database.ConnectionParameters parameters)
        {
            settings.SetKeyValue(DATABASE_STATE_KEY, (int)state);
            settings.SetKeyValue(DATABASE_PARAMS_KEY, parameters);
        }
    }
}

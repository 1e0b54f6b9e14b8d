#region Using


#endregion

namespace BELRINIA.Office
{
    /// <summary>
    /// Атрибуты, часто используемые в модуле
    /// Их можно переопреелить
    /// </summary>
    public static class AttributeNames
    {
        /// <summary>
        /// Reserve is initialised before ID and Name are declared, but both are const, so their
        /// values are fixed at compile time and the array always holds "id" and "name".
        /// </summary>
        internal static readonly string[] Reserve = new string[] { ID, Name };
        public const string ID = "id";
        public const string Name = "name";
        /// <summary>
        /// Value and Properties are static fields rather than consts, so they can be reassigned at
        /// run time, as the summary says.
        /// </summary>
        public static string Value = "value";
        public static string Properties="properties";
    }
}

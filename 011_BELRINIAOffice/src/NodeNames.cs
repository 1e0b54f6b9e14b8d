#region Using


#endregion

namespace BELRINIA.Office
{
    /// <summary>
    /// Названия Xml-элементов, которых можно использовать в Xml-источнике для экспорта в DOC, XLS
    /// </summary>
    public static class NodeNames
    {
        /// <summary>
        /// These are the element names used in the XML input.
        /// </summary>
        public const string Root = "root";
        public const string Head = "head";
        public const string Body = "body";
        public const string Group = "group";

        public const string Element = "element";
        public const string Value = "value";
        public const string Date = "date";
        /// <summary>
        /// Parameter is a static field rather than a const, so it can be changed at run time.
        /// </summary>
        public static string Parameter = "parameter";
    }
}

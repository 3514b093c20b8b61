namespace JSParser.Definitions
{
    /// <summary>
    /// Fixed name lists of the JavaScript language.
    /// </summary>
    internal static class JavaScriptDefinitions
    {
        /// <summary>
        /// Built-in global names, never declared as variables.
        /// </summary>
        public static readonly string[] KnownSymbols =
        {
            "window", "document", "navigator", "location", "history", "screen", "console", "self",
            "globalThis", "Math", "JSON", "Date", "Object", "Array", "String", "Number", "Boolean",
            "Function", "RegExp", "Error", "Symbol", "Promise", "undefined", "NaN", "Infinity",
            "arguments", "eval", "isNaN", "isFinite", "parseInt", "parseFloat", "alert"
        };
    }
}

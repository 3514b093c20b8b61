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

        /// <summary>
        /// The reserved words; the lexer marks them as keywords, true and false aside.
        /// </summary>
        public static readonly string[] Keywords =
        {
            "break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete",
            "do", "else", "enum", "export", "extends", "finally", "for", "function", "if",
            "implements", "import", "in", "instanceof", "interface", "let", "new", "null",
            "package", "private", "protected", "public", "return", "static", "super", "switch",
            "this", "throw", "try", "typeof", "var", "void", "while", "with", "yield"
        };
    }
}

using System;
using System.IO;
using JSParser.Parser;

namespace JSParser.Example
{
    /// <summary>
    /// Usage: FILE OFFSET IDENTIFIER. Parses FILE and prints the completions for IDENTIFIER at
    /// OFFSET (-1: at document level), one a line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: FILE OFFSET IDENTIFIER");
                return 2;
            }
            var doc = JsParser.Parse(File.ReadAllText(args[0]));
            foreach (var item in doc.GetIntelliSense(int.Parse(args[1]), args[2], null))
            {
                var parameters = item.Parameters.Length > 0 ? "(" + string.Join(", ", item.Parameters) + ")" : "";
                Console.WriteLine(item.Type + " " + item.Name + parameters);
            }
            return 0;
        }
    }
}

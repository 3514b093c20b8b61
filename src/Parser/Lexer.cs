using System;
using JSParser.DataStructures;

namespace JSParser.Parser
{
    /// <summary>
    /// Splits source text into lexemes. Offsets are character indexes: StartOffset is the first
    /// character, EndOffset the index just past the last. It never fails: a character it does not
    /// know becomes a one-character punctuator, and an unclosed string or comment ends with the
    /// line or the text.
    /// </summary>
    internal static class Lexer
    {
        /// <summary>
        /// Multi-character operators, longest first so the longest match wins.
        /// </summary>
        private static readonly string[] Operators =
        {
            ">>>=", "===", "!==", ">>>", "<<=", ">>=", "**=", "...", "&&=", "||=", "??=",
            "==", "!=", "<=", ">=", "&&", "||", "??", "?.", "++", "--", "+=", "-=", "*=", "/=",
            "%=", "&=", "|=", "^=", "<<", ">>", "**", "=>"
        };

        public static TokenList Tokenize(string source)
        {
            var tokens = new TokenList();
            var i = 0;
            while (i < source.Length)
            {
                var start = i;
                var c = source[i];
                TokenType type;
                if (IsLineTerminator(c))
                {
                    type = TokenType.LineTerminator;
                    i += (c == '\r' && i + 1 < source.Length && source[i + 1] == '\n') ? 2 : 1;
                }
                else if (char.IsWhiteSpace(c))
                {
                    type = TokenType.WhiteSpace;
                    while (i < source.Length && char.IsWhiteSpace(source[i]) && !IsLineTerminator(source[i])) i++;
                }
                else if (c == '/' && i + 1 < source.Length && source[i + 1] == '/')
                {
                    type = TokenType.Comment;
                    while (i < source.Length && !IsLineTerminator(source[i])) i++;
                }
                else if (c == '/' && i + 1 < source.Length && source[i + 1] == '*')
                {
                    type = TokenType.Comment;
                    var end = source.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? source.Length : end + 2;
                }
                else if (c == '"' || c == '\'')
                {
                    type = TokenType.Token;
                    i++;
                    while (i < source.Length && source[i] != c && !IsLineTerminator(source[i]))
                    {
                        i += (source[i] == '\\' && i + 1 < source.Length) ? 2 : 1;
                    }
                    if (i < source.Length && source[i] == c) i++;
                }
                else if (IsWordPart(c) || (c == '.' && i + 1 < source.Length && char.IsDigit(source[i + 1])))
                {
                    // Identifiers, reserved words and numbers; a number keeps its dots.
                    type = TokenType.Token;
                    var isNumber = !char.IsLetter(c) && c != '_' && c != '$';
                    i++;
                    while (i < source.Length && (IsWordPart(source[i]) || (isNumber && source[i] == '.'))) i++;
                }
                else
                {
                    type = TokenType.Punctuator;
                    var op = Array.Find(Operators, o => string.CompareOrdinal(source, i, o, 0, o.Length) == 0);
                    i += op == null ? 1 : op.Length;
                }
                tokens.Add(type, source.Substring(start, i - start), start, i);
            }
            return tokens;
        }

        private static bool IsLineTerminator(char c)
        {
            return c == '\n' || c == '\r' || c == '\u2028' || c == '\u2029';
        }

        private static bool IsWordPart(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$';
        }
    }
}

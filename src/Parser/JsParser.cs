using System;
using System.Security.Cryptography;
using System.Text;
using JSParser.DataStructures;
using JSParser.Definitions;
using JSParser.JSObjects;

namespace JSParser.Parser
{
    /// <summary>
    /// The library's start: JavaScript text in, the parsed document out.
    /// </summary>
    public static class JsParser
    {
        /// <summary>
        /// Parses the text into a document; half-typed code parses as far as it goes. The
        /// document's ContentHash is the same for the same text.
        /// </summary>
        public static JsDoc Parse(string source)
        {
            var doc = ParserIntern.ParseDocument(BuildAst(Lexer.Tokenize(source)).Nodes);
            doc.ContentHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)));
            return doc;
        }

        /// <summary>
        /// Keeps the lexemes the parser reads: white space, line terminators and comments are
        /// dropped, and each word is classified.
        /// </summary>
        internal static Ast BuildAst(TokenList tokens)
        {
            var ast = new Ast();
            foreach (var token in tokens.Tokens)
            {
                NodeType type;
                var value = token.Value;
                if (token.Type == TokenType.Punctuator) type = NodeType.Punctuator;
                else if (token.Type != TokenType.Token) continue;
                else if (value == "true" || value == "false") type = NodeType.Boolean;
                else if (Array.IndexOf(JavaScriptDefinitions.Keywords, value) >= 0) type = NodeType.Keyword;
                else if (value[0] == '"' || value[0] == '\'') type = NodeType.String;
                else if (char.IsDigit(value[0]) || value[0] == '.') type = NodeType.Number;
                else type = NodeType.Identifier;
                ast.Nodes.Add(new Node(type, value, token.StartOffset, token.EndOffset));
            }
            return ast;
        }
    }
}

using System.Collections.Generic;

namespace JSParser.DataStructures
{
    // The TokenList represents a collection of tokens - i.e. lexemes
    //           A Token is a data structure that encapsulates the value of a lexeme
    //           and its position in character terms in the document string
    //           Lexemes are the basic "building blocks" of syntax, configured from groups
    //           of characters in the document string
    internal class TokenList
    {
        private readonly List<Token> _tokens;

        public TokenList()
        {
            _tokens = new List<Token>();
        }
        public List<Token> Tokens
        {
            get { return _tokens; }
        }
        /// <summary>
        /// The index is passed straight to the list, so an index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Token this[int index]
        {
            get { return _tokens[index]; }
        }
        /// <summary>
        /// Tokens are appended in the order they are lexed, so the list stays sorted by start
        /// offset as long as the lexer moves forward.
        /// </summary>
        public void Add(TokenType type, string value, int startOffset, int endOffset)
        {
            var t = new Token(type, value);
            t.StartOffset = startOffset;
            t.EndOffset = endOffset;
            _tokens.Add(t);
        }
    }
}

using System;
namespace JSParser.DataStructures
{
    // A Token is a data structure that encapsulates the value of a lexeme
    // and its position in character terms in the document string
    internal class Token
    {
        /// <summary>
        /// Type and value are fixed at construction; offsets are assigned afterwards by the token
        /// list.
        /// </summary>
        private readonly TokenType _type;

        private readonly string _value;

        private int startOffset;

        private int endOffset;

        /// <summary>
        /// Offsets start at zero until set, so tokens built outside Add must have their offsets
        /// assigned.
        /// </summary>
        public Token(TokenType type, string value)
        {
            _type = type;
            _value = value;
        }
        public TokenType Type { get { return _type; } }
        public string Value { get { return _value; } }
		
        public int StartOffset 
        { 
        	get { return startOffset; } 
        	set { startOffset = value; }
        }

        public int EndOffset 
        { 
        	get { return endOffset; } 
        	set { endOffset = value; }
        }
    }
}

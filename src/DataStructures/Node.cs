using System;
namespace JSParser.DataStructures
{
    // A node is an element of an abstract syntax tree (AST)
    // they are separated from the original Javascript base, so that
    // we may parse what we understand, straight juicy Javascript,
    // while ignoring whitespace, punctuators, terminators, and comments
    internal class Node
    {
        private readonly NodeType _type;

        private readonly string _value;

        private int startOffset;

        private int endOffset;

        /// <summary>
        /// Offsets are character positions in the document string, copied from the tokens this node
        /// was built from.
        /// </summary>
        public Node(NodeType type, string value, int start, int end)
        {
            _type = type;
            _value = value;
            StartOffset = start;
            EndOffset = end;
        }

        public NodeType Type { get { return _type; } }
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

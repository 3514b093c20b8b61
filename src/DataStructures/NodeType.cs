namespace JSParser.DataStructures
{
    // A node is an element of an abstract syntax tree (AST)
    // they are separated from the original Javascript base, so that
    // we may parse what we understand, straight juicy Javascript,
    // while ignoring whitespace, punctuators, terminators, and comments
    internal enum NodeType
    {
        /// <summary>
        /// Node categories the parser keeps from the token stream.
        /// </summary>
        Keyword, Identifier, Number, String, Class, Punctuator, LineTerminator, Boolean
    }
}

/*
 * Lexeme categories stored on each Token added through TokenList.Add.
 */
namespace JSParser.DataStructures
{
    internal enum TokenType
    {
        Token, LineTerminator, Comment, WhiteSpace, Punctuator
    }
}

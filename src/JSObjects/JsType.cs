/*
 * Kinds of literal value, including regular expressions and null.
 */
namespace JSParser.JSObjects
{
    internal enum JsType
    {
        String, Numeric, RegExp, Boolean, Null
    }
}

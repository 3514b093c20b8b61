/*
 * Kinds of IntelliSense entries: GetIntelliSense marks properties Property and methods Function.
 */
namespace JSParser.DataStructures
{
    public enum IntelliSenseItemType
    {
        Function, Object, Property
    }
}

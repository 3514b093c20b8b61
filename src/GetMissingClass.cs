/*
 * Host callback that maps a placeholder's class name to a JsClass, or returns null.
 */
namespace JSParser
{
    using JSObjects;

    public delegate JsClass GetMissingClass(string name);
}

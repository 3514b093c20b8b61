/*
 * Internal identifier tracking; JsDoc.GetToken checks identifiers only after variables, functions,
 * objects and classes.
 */
using JSParser.JSObjects;

namespace JSParser.Interfaces
{
    internal interface IScopeInternal : IScope
    {
        void AddIdentifier(JsIdentifier identifier);

        JsIdentifier[] GetIdentifiersInScope();
        JsIdentifier[] Identifiers { get; }
    }
}

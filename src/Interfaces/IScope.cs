/*
 * Contract for nested scopes (document, function, class, object) covering a character range and
 * holding declarations. JsDoc recurses through these collections, comparing StartOffset and
 * EndOffset, to find the innermost scope at a cursor.
 */
using JSParser.JSObjects;

namespace JSParser.Interfaces
{
    public interface IScope
    {
        bool IsVariableNameInScope(string name);
        JsVariable[] GetVariablesInScope();
        JsFunction[] GetFunctionsInScope();
        JsClass[] GetClassesInScope();
        JsObject[] GetObjectsInScope();

        IScope ParentScope { get; set; }
        JsDoc GetDocument();
        /// <summary>
        /// JsDoc matches the start offset exactly and returns null when nothing matches.
        /// </summary>
        JsToken GetToken(int startOffset);

        void RemoveVariable(JsVariable var);
        JsVariable[] Variables { get; }
        void AddVariable(JsVariable var);

        JsObject[] Objects { get; }
        void AddObject(JsObject obj);

        JsClass[] Classes { get; }
        void AddClass(JsClass @class);

        JsFunction[] Functions { get; }
        void AddFunction(JsFunction func);

        int StartOffset { get; }
        int EndOffset { get; }
    }
}

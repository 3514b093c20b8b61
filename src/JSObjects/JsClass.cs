using JSParser.Interfaces;

namespace JSParser.JSObjects
{
    /// <summary>
    /// A constructor function, one that assigns members through this.
    /// </summary>
    public class JsClass : JsObject
    {
        /// <summary>
        /// Promotes a function to a class; the class takes over everything the function had so
        /// far.
        /// </summary>
        public JsClass(JsFunction function) : base(function.Name)
        {
            StartOffset = function.StartOffset;
            EndOffset = function.EndOffset;
            ParentScope = function.ParentScope;
            foreach (var param in function.Parameters) AddParameter(param);
            foreach (var variable in function.Variables) AddVariable(variable);
            foreach (var func in function.Functions) AddFunction(func);
            foreach (var obj in function.Objects) AddObject(obj);
            foreach (var @class in function.Classes) AddClass(@class);
            _identifiers.AddRange(((IScopeInternal)function).Identifiers);
        }
    }
}

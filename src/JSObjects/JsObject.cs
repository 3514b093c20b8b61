using System.Collections.Generic;

namespace JSParser.JSObjects
{
    /// <summary>
    /// An object literal, or an object made with new from a class; its members are listed by
    /// GetIntelliSense.
    /// </summary>
    public class JsObject : JsFunction
    {
        protected List<JsVariable> _properties = new List<JsVariable>();
        protected List<JsFunction> _methods = new List<JsFunction>();

        public JsObject(string name) : base(name)
        {
        }

        /// <summary>
        /// An object made from a class takes that class's properties and methods.
        /// </summary>
        public JsObject(JsClass jsClass) : base(jsClass.Name)
        {
            _properties.AddRange(jsClass.Properties);
            _methods.AddRange(jsClass.Methods);
        }

        public JsVariable[] Properties { get { return _properties.ToArray(); } }
        public JsFunction[] Methods { get { return _methods.ToArray(); } }

        public void AddProperty(JsVariable property)
        {
            property.ParentScope = this;
            _properties.Add(property);
        }

        /// <summary>
        /// A method is also one of the owner's Functions, so the scope and function searches find
        /// it.
        /// </summary>
        public void AddMethod(JsFunction method)
        {
            AddFunction(method);
            _methods.Add(method);
        }
    }
}

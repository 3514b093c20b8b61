/*
 * Models a JavaScript function as a lexical scope that holds its parameters, variables, nested
 * functions, objects, classes and identifiers, each in its own list. The Add methods set each
 * child's ParentScope to this function, so the children are linked into a chain of scopes. The
 * lookup methods walk that chain from this scope outward through ParentScope until it runs out.
 * Results from inner scopes come before those from outer ones. Offset and name searches therefore
 * find the innermost match first.
 */
using System;
using System.Collections.Generic;
using JSParser.Interfaces;

namespace JSParser.JSObjects
{
    public class JsFunction : JsIdentifier, IScopeInternal, IScope
    {
        protected List<JsVariable> _params;
        protected List<JsVariable> _variables;
        protected List<JsFunction> _functions;
        protected List<JsObject> _objects;
        protected List<JsClass> _classes;
        protected List<JsIdentifier> _identifiers;
        protected IScope _parentScope = null;

        /// <summary>
        /// A parameterless function has a null name, and all its lists start empty with no parent
        /// scope.
        /// </summary>
        public JsFunction() : this(null) {}
        public JsFunction(string name) : base(name)
        {
            _params = new List<JsVariable>();
            _variables = new List<JsVariable>();
            _objects = new List<JsObject>();
            _functions = new List<JsFunction>();
            _classes = new List<JsClass>();
            _identifiers = new List<JsIdentifier>();
        }

        #region IScope Members

        public IScope ParentScope
        {
            get { return _parentScope; }
            set { _parentScope = value; }
        }

        /// <summary>
        /// Searches in a fixed order and returns the first token whose StartOffset equals offset:
        /// variables and parameters first, then functions, objects, classes and finally
        /// identifiers. It returns null when nothing matches.
        /// </summary>
        public JsToken GetToken(Int32 offset)
        {
            JsToken token = Array.Find(this.GetVariablesInScope(), (@var) => { return @var.StartOffset.Equals(offset); });
            if (token != null)
                return token;

            token = Array.Find(this.GetFunctionsInScope(), (func) => { return func.StartOffset.Equals(offset); });
            if (token != null)
                return token;

            token = Array.Find(this.GetObjectsInScope(), (obj) => { return obj.StartOffset.Equals(offset); });
            if (token != null)
                return token;

            token = Array.Find(this.GetClassesInScope(), (c) => { return c.StartOffset.Equals(offset); });
            if (token != null)
                return token;

            token = Array.Find(((IScopeInternal)this).GetIdentifiersInScope(), (idn) => { return idn.StartOffset.Equals(offset); });
            if (token != null)
                return token;

            return null;
        }
        
        /// <summary>
        /// Asks VariableDefined about each scope from this one outward, so an override of
        /// VariableDefined changes the test for the whole chain.
        /// </summary>
        public Boolean IsVariableNameInScope(String name)
        {
            IScope scope = this;

            do
            {
                if (this.VariableDefined(scope, name))
                    return true;

                scope = scope.ParentScope;
            } 
            while (scope != null);

            return false;
        }

        /// <summary>
        /// For each scope it adds the variables before the parameters, so a variable shadows a
        /// parameter of the same function in later searches. Duplicate names from different scopes
        /// are all kept.
        /// </summary>
        public JsVariable[] GetVariablesInScope()
        {
            List<JsVariable> result = new List<JsVariable>();

            IScope scope = this;
            do
            {
                result.AddRange(scope.Variables);
                // Only function scopes have parameters; other IScope kinds contribute variables
                // alone.
                JsFunction tempFunc = scope as JsFunction;
                if (tempFunc != null)
                    result.AddRange(tempFunc.Parameters);

                scope = scope.ParentScope;
            } while (scope != null);

            return result.ToArray();
        }

        public JsFunction[] GetFunctionsInScope()
        {
            List<JsFunction> result = new List<JsFunction>();

            IScope scope = this;
            do
            {
                result.AddRange(scope.Functions);
                scope = scope.ParentScope;
            } while (scope != null);

            return result.ToArray();
        }

        public JsClass[] GetClassesInScope()
        {
            List<JsClass> result = new List<JsClass>();

            IScope scope = this;
            do
            {
                result.AddRange(scope.Classes);
                scope = scope.ParentScope;
            } while (scope != null);

            return result.ToArray();
        }

        public JsObject[] GetObjectsInScope()
        {
            List<JsObject> result = new List<JsObject>();

            IScope scope = this;
            do
            {
                result.AddRange(scope.Objects);
                scope = scope.ParentScope;
            } while (scope != null);

            return result.ToArray();
        }

        /// <summary>
        /// Compares names with InvariantCulture and checks the scope's variables first, then its
        /// parameters if it is a function.
        /// </summary>
        protected virtual Boolean VariableDefined(IScope scope, String name)
        {
            if (Array.Exists(scope.Variables, (@var) => { return @var.Name.Equals(name, StringComparison.InvariantCulture); }))
                return true;
            JsFunction tempFunc = scope as JsFunction;
            if ((tempFunc != null) && Array.Exists(tempFunc.Parameters, (param) => { return param.Name.Equals(name, StringComparison.InvariantCulture); }))
                    return true;

            return false;
        }

        public void AddParameter(JsVariable param)
        {
            // Parenting the child to this function is what lets its own scope walks reach this
            // function and its ancestors.
            param.ParentScope = this;
            _params.Add(param);
        }
        public void AddVariable(JsVariable var)
        {
            var.ParentScope = this;
            _variables.Add(var);
        }
        public void AddObject(JsObject obj)
        {
            obj.ParentScope = this;
            _objects.Add(obj);
        }
        public void AddFunction(JsFunction func)
        {
            func.ParentScope = this;
            _functions.Add(func);
        }
        public void AddClass(JsClass @class)
        {
            @class.ParentScope = this;
            _classes.Add(@class);
        }
        /// <summary>
        /// Does nothing unless the variable is in this function's own list; only then is its
        /// ParentScope cleared.
        /// </summary>
        public void RemoveVariable(JsVariable var)
        {
            if (_variables.Contains(var))
            {
                var.ParentScope = null;
                _variables.Remove(var);
            }
        }

        /// <summary>
        /// Each getter returns a new array, so changing the array does not change this scope's
        /// lists.
        /// </summary>
        public JsVariable[] Parameters { get { return _params.ToArray(); } }
        public JsVariable[] Variables { get { return _variables.ToArray(); } }
        /// <summary>
        /// Only named functions are listed, so functions whose Name is null are left out of
        /// Functions and of GetFunctionsInScope.
        /// </summary>
        public JsFunction[] Functions { get { return _functions.FindAll((func) => (func.Name != null)).ToArray(); } }
        public JsObject[] Objects { get { return _objects.ToArray(); } }
        public JsClass[] Classes { get { return _classes.ToArray(); } }

        #endregion

        #region IScopeInternal Members

        /// <summary>
        /// Every scope in the parent chain must implement IScopeInternal; otherwise the cast throws
        /// InvalidCastException when the walk reaches it.
        /// </summary>
        JsIdentifier[] IScopeInternal.GetIdentifiersInScope()
        {
            List<JsIdentifier> result = new List<JsIdentifier>();
            IScopeInternal scope = this;
            while (scope != null)
            {
                result.AddRange(scope.Identifiers);
                scope = (IScopeInternal)scope.ParentScope;
            }
            return result.ToArray();
        }

        JsIdentifier[] IScopeInternal.Identifiers
        {
            get { return _identifiers.ToArray(); }
        }

        void IScopeInternal.AddIdentifier(JsIdentifier identifier)
        {
            _identifiers.Add(identifier);
        }

        #endregion

        #region Document

        /// <summary>
        /// Passes the request up the parent chain, so a parent scope must be set before this is
        /// called.
        /// </summary>
        public JsDoc GetDocument()
        {
            return this.ParentScope.GetDocument();
        }
        #endregion
    }
}

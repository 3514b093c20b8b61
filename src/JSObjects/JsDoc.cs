using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JSParser.JSObjects
{
    /// <summary>
    /// Root scope for one parsed document; its offset range starts at zero and every top-level
    /// variable, function, class, object and identifier hangs off it.
    /// </summary>
    public class JsDoc : Interfaces.IScopeInternal
    {
        #region Private variables
        /// <summary>
        /// The hash value of the document that this JsScope
        /// object represents; generated elsewhere (wherever
        /// the JsScope object gets parsed), the hash value
        /// will be the same for duplicate documents; useful
        /// for knowing whether an already-parsed scope exists
        /// for a particular document
        /// </summary>
        private string contentHash = string.Empty;
        /// <summary>
        /// An object list of all variables that have been forwardly declared in the JsScope
        /// </summary>
        private readonly List<JsVariable> _variables;
        /// <summary>
        /// A list of all functions that have been forwardly declared in the JsScope
        /// </summary>
        private readonly List<JsFunction> _functions;
        /// <summary>
        /// A list of all class definitions in the JsScope
        /// </summary>
        private readonly List<JsClass> _classes;
        /// <summary>
        /// A list of all objects defined in the JsScope
        /// </summary>
        private readonly List<JsObject> _objects;
        /// <summary>
        /// A list of all identifiers defined in the JsScope
        /// </summary>
        private readonly List<JsIdentifier> _identifiers;
        /// <summary>
        /// The filename of the document represented by this JsScope object
        /// (Primarily used for enriching IntelliSense datatips)
        /// </summary>
        private string filename = string.Empty;
        #endregion

        /// <summary>
        /// The constructor for the JsScope object; also intialises all the private member variables
        /// </summary>
        public JsDoc()
        {
            _variables = new List<JsVariable>();
            _functions = new List<JsFunction>();
            _classes = new List<JsClass>();
            _objects = new List<JsObject>();
            _identifiers = new List<JsIdentifier>();
        }

        /// <summary>
        /// The scope that contains this document
        /// </summary>
        public Interfaces.IScope ParentScope { get; set; }

        /// <summary>
        /// The start offset of the document; always zero
        /// </summary>
        public int StartOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// The end offset of the document
        /// </summary>
        public int EndOffset { get; internal set; }

        #region Public Methods
        /// <summary>
        /// Determines whether a variable name exists in the current JsScope
        /// </summary>
        /// <param name="name">The name of the variable to search for</param>
        /// <returns>True if the variable is found</returns>
        public bool IsVariableNameInScope(string name)
        {
            if (_variables.Exists(var => var.Name.Equals(name, StringComparison.InvariantCulture))) return true;
            return false;
        }

        /// <summary>
        /// Returns the current IntelliSense items by offset in the JsScope
        /// </summary>
        /// <param name="offset">The intellisense offset (index) in the code string</param>
        /// <param name="identifier">The identifier (name) of the class that is being invoked</param>
        /// <param name="getMissingClass">In the event that we want to use 'this' within javascript that references a missing class
        /// We allow our consumers to pass in a function chain which will in turn retrieve missing class definitions</param>
        /// <returns>A collection of IntelliSense</returns>
        public Collection<DataStructures.IntelliSenseItem> GetIntelliSense(int offset, string identifier, GetMissingClass getMissingClass)
        {
            var list = new Collection<DataStructures.IntelliSenseItem>();
            Interfaces.IScope scopeToList = this;
            // A negative offset means "no cursor position", so the lookup runs against the
            // document itself instead of the innermost scope.
            if (offset > -1) scopeToList = GetScopeAtOffset(offset);
            // Inside a function defined on an object literal, "this" lists that object's
            // properties and methods, not the function's own members.
            if (identifier.Equals("this") && scopeToList is JsFunction && scopeToList.ParentScope != null && scopeToList.ParentScope is JsObject)
            {
                var jsObj = scopeToList.ParentScope as JsObject;
                foreach (var prop in jsObj.Properties) list.Add(new DataStructures.IntelliSenseItem(prop.Name, DataStructures.IntelliSenseItemType.Property));
                foreach (var method in jsObj.Methods) list.Add(new DataStructures.IntelliSenseItem(method.Name, DataStructures.IntelliSenseItemType.Function));
            }
            else if (identifier.Equals("this") && scopeToList is JsClass)
            {
                var thisClass = (JsClass)scopeToList;
                foreach (var prop in thisClass.Properties) list.Add(new DataStructures.IntelliSenseItem(prop.Name, DataStructures.IntelliSenseItemType.Property));
                foreach (var method in thisClass.Methods) list.Add(new DataStructures.IntelliSenseItem(method.Name, DataStructures.IntelliSenseItemType.Function));
            }
            else if (scopeToList.IsVariableNameInScope(identifier))
            {
                // get the variable by its identifier/name/"text" that we are firing intellisense for
                var jsVar = Array.Find(scopeToList.GetVariablesInScope(), jsvar => jsvar.Name.Equals(identifier));
                // A declared variable with no value gives no suggestions; the list is returned
                // empty.
                if (jsVar.Value != null)
                {
                    var varType = jsVar.Value.GetType();
                    // Check to see if the variable is a MissingClassObject, we should allow the consumer to request
                    // the javascript class that the missing class object references
                    if ((jsVar.Value is MissingClassObject) && getMissingClass != null)
                    {
                        // The host resolves the class by the placeholder's class name; a null
                        // result leaves the placeholder in place.
                        var jsClass = getMissingClass(((MissingClassObject)jsVar.Value).ClassName);
                        if (jsClass != null)
                        {
                            // We were able to resolve the difference, continue with process
                            jsVar.Value = new JsObject(jsClass);
                            varType = jsVar.Value.GetType();
                        }
                    }
                    // The exact type is compared, not "is", so subclasses of JsObject such as an
                    // unresolved placeholder fall through and add nothing.
                    if (varType.Equals(typeof(JsObject)))
                    {
                        var obj = (JsObject)jsVar.Value;
                        foreach (var prop in obj.Properties) list.Add(new DataStructures.IntelliSenseItem(prop.Name, DataStructures.IntelliSenseItemType.Property));
                        foreach (var method in obj.Methods) list.Add(new DataStructures.IntelliSenseItem(method.Name, DataStructures.IntelliSenseItemType.Function));
                    }
                    else if (varType.Equals(typeof(JsFunction)))
                    {
                        var function = jsVar.Value;
                        // A function value yields a single item carrying its parameter names, for
                        // example "f(a, b)" gives the item "f" with parameters a and b.
                        list.Add(new DataStructures.IntelliSenseItem(function.Name, DataStructures.IntelliSenseItemType.Function, Array.ConvertAll(function.Parameters, param => param.Name)));
                    }
                }

            }
            else if (Array.Exists(scopeToList.GetObjectsInScope(), jsObj => jsObj.Name.Equals(identifier)))
            {
                // Unlike the variable branch, the resolved object replaces only the local
                // reference and is not stored back in the document.
                var jsObj = Array.Find(scopeToList.GetObjectsInScope(), obj => obj.Name.Equals(identifier));
                // Check to see if the variable is a MissingClassObject, we should allow the consumer to request
                // the javascript class that the missing class object references
                if ((jsObj is MissingClassObject) && getMissingClass != null)
                {
                    var jsClass = getMissingClass(((MissingClassObject)jsObj).ClassName);
                    if (jsClass != null)
                    {
                        // We were able to resolve the difference, continue with process
                        jsObj = new JsObject(jsClass);
                    }
                }

                foreach (var prop in jsObj.Properties) list.Add(new DataStructures.IntelliSenseItem(prop.Name, DataStructures.IntelliSenseItemType.Property));
                foreach (var method in jsObj.Methods) list.Add(new DataStructures.IntelliSenseItem(method.Name, DataStructures.IntelliSenseItemType.Function));
            }
            return list;
        }
        #endregion
        /// <summary>
        /// Retrieves the IScope object that references the code at the current
        /// cursor position
        /// </summary>
        /// <param name="offset">The current IntelliSense offset (index) position</param>
        /// <returns>IScope object</returns>
        public Interfaces.IScope GetScopeAtOffset(int offset)
        {
            // Functions are searched before classes and objects, so where ranges overlap the first
            // match in that order wins.
            Interfaces.IScope retVal = null;
            if (IsScopeAtOffset(Functions, offset, ref retVal)) return retVal;
            if (IsScopeAtOffset(Classes, offset, ref retVal)) return retVal;
            if (IsScopeAtOffset(Objects, offset, ref retVal)) return retVal;
            return this;
        }

        /// <summary>
        /// Returns a token that has the specified offset
        /// </summary>
        /// <param name="offset">Offset to search for</param>
        /// <returns>Token if found, null if not</returns>
        public JsToken GetToken(int offset)
        {
            // Lookup order is variables, functions, objects, classes, then identifiers; the first
            // token starting exactly at the offset is returned.
            JsToken token = Array.Find(GetVariablesInScope(), var => var.StartOffset.Equals(offset));
            if (token != null) return token;
            token = Array.Find(GetFunctionsInScope(), func => func.StartOffset.Equals(offset));
            if (token != null) return token;
            token = Array.Find(GetObjectsInScope(), obj => obj.StartOffset.Equals(offset));
            if (token != null) return token;
            token = Array.Find(GetClassesInScope(), c => c.StartOffset.Equals(offset));
            if (token != null) return token;
            token = Array.Find(((Interfaces.IScopeInternal)this).GetIdentifiersInScope(), idn => idn.StartOffset.Equals(offset));
            if (token != null) return token;
            return null;
        }

        /// <summary>
        /// Depth-first search for the innermost scope whose inclusive range holds the offset; on
        /// success the scope argument holds that innermost match.
        /// </summary>
        private static bool IsScopeAtOffset(IEnumerable<Interfaces.IScope> scopes, int offset, ref Interfaces.IScope scope)
        {
            foreach (var sc in scopes)
            {
                // Both bounds are inclusive, so an offset sitting on an opening or closing
                // position still counts as inside.
                if (sc.StartOffset <= offset && sc.EndOffset >= offset)
                {
                    if (IsScopeAtOffset(sc.Functions, offset, ref scope)) return true;
                    if (IsScopeAtOffset(sc.Classes, offset, ref scope)) return true;
                    if (IsScopeAtOffset(sc.Objects, offset, ref scope)) return true;
                    if (sc is JsClass && IsScopeAtOffset((sc as JsClass).Methods, offset, ref scope)) return true;
                    if (sc is JsObject && IsScopeAtOffset((sc as JsObject).Methods, offset, ref scope)) return true;
                    if (sc is JsFunction && IsScopeAtOffset((sc as JsFunction).Functions, offset, ref scope))
                        return true;
                    // No nested scope matched, so this scope is the innermost one.
                    scope = sc;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieves the current class which the provided code offset resides in
        /// </summary>
        /// <param name="selStart">The current code offset</param>
        /// <returns>JsClass if one exists; otherwise null</returns>
        public JsClass GetCurrentClass(int selStart)
        {
            // Bounds here are exclusive, unlike the scope search. A negative end offset counts as
            // a class still open, so an unterminated class at the cursor is found.
            foreach (var c in Classes) if (c.StartOffset < selStart && (c.EndOffset > selStart || c.EndOffset < 0)) return c;
            return null;
        }
        /// <summary>
        /// Retrieve the "current" function within a JsScope; i.e. which function are we currently inside of
        /// </summary>
        /// <param name="selStart">Selection start - the current code index where the user is "at"</param>
        /// <returns>JsFunction object if one is found, otherwise null</returns>
        public JsFunction GetCurrentFunction(int selStart)
        {
            var thisClass = GetCurrentClass(selStart);
            // When the cursor is inside a class, only that class's functions are searched;
            // otherwise the functions of the innermost scope are used.
            var funcs = (thisClass != null) ? thisClass.Functions : GetScopeAtOffset(selStart).GetFunctionsInScope();
            foreach (var f in funcs) if (f.StartOffset < selStart && (f.EndOffset > selStart || f.EndOffset < 0)) return f;
            return null;
        }

        #region Implementation of Interfaces.IScope
        /// <summary>
        /// Retrieves a collection of the variables organized in this JsScope object
        /// </summary>
        /// <returns>Array of IVariables</returns>
        public JsVariable[] GetVariablesInScope()
        {
            return Variables;
        }
        /// <summary>
        /// Retrieves a collection of the functions organized in the JsScope object
        /// </summary>
        /// <returns>Array of IFunctions</returns>
        public JsFunction[] GetFunctionsInScope()
        {
            return Functions;
        }
        /// <summary>
        /// Retrieves a collection of the classes organized in the JsScope object
        /// </summary>
        /// <returns>Array of IClasses</returns>
        public JsClass[] GetClassesInScope()
        {
            return Classes;
        }
        /// <summary>
        /// Retrieves a collection of the objects in the JsScope object
        /// </summary>
        /// <returns>Array of IObjects</returns>
        public JsObject[] GetObjectsInScope()
        {
            return Objects;
        }

        /// <summary>
        /// Adds an object to the current JsScope object
        /// </summary>
        /// <param name="obj">The object to add to the JsScope object</param>
        public void AddObject(JsObject obj)
        {
            // Adding takes ownership by setting the parent scope, so a scope search can climb back
            // up to this document.
            obj.ParentScope = this;
            _objects.Add(obj);
        }

        internal void RemoveObject(JsObject obj)
        {
            // The parent scope is left pointing at this document, unlike RemoveVariable.
            _objects.Remove(obj);
        }

        /// <summary>
        /// The objects organized in this JsScope object
        /// </summary>
        public JsObject[] Objects
        {
            // Each read copies the list, so callers cannot change the document's contents through
            // the returned array.
            get { return _objects.ToArray(); }
        }

        /// <summary>
        /// Adds a function to the current JsScope object
        /// </summary>
        /// <param name="func">The function to add to the JsScope Object</param>
        public void AddFunction(JsFunction func)
        {
            func.ParentScope = this;
            _functions.Add(func);
        }

        /// <summary>
        /// The functions organized in this JsScope object
        /// </summary>
        public JsFunction[] Functions
        {
            // Anonymous functions, with a null or empty name, are kept in the document but never
            // returned here or from GetFunctionsInScope.
            get { return _functions.FindAll(func => func.Name != null && !func.Name.Equals(string.Empty)).ToArray(); }
        }

        /// <summary>
        /// Adds a variable to the current JsScope object
        /// </summary>
        /// <param name="var">The variable to add</param>
        public void AddVariable(JsVariable var)
        {
            var.ParentScope = this;
            _variables.Add(var);
        }

        /// <summary>
        /// Removes a variable from the current JsScope object
        /// </summary>
        /// <param name="var">The variable to remove</param>
        public void RemoveVariable(JsVariable var)
        {
            if (_variables.Contains(var))
            {
                // The parent link is cleared only when the variable really belonged here.
                var.ParentScope = null;
                _variables.Remove(var);
            }
        }
        /// <summary>
        /// The variables organized in this JsScope object
        /// </summary>
        public JsVariable[] Variables
        {
            get { return _variables.ToArray(); }
        }

        /// <summary>
        /// Adds a class to the current JsScope object
        /// </summary>
        /// <param name="class">The JsClass object to add</param>
        public void AddClass(JsClass @class)
        {
            @class.ParentScope = this;
            _classes.Add(@class);
        }

        /// <summary>
        /// The classes organized in this JsScope object
        /// </summary>
        public JsClass[] Classes
        {
            get { return _classes.ToArray(); }
        }

        /// <summary>
        /// Retrieves the document that this scope object belongs to
        /// </summary>
        /// <returns>JsScope</returns>
        public JsDoc GetDocument()
        {
            return this;
        }
        #endregion

        /// <summary>
        /// The hash value of the document that this JsScope
        /// object represents; generated elsewhere (wherever
        /// the JsScope object gets parsed), the hash value
        /// will be the same for duplicate documents; useful
        /// for knowing whether an already-parsed scope exists
        /// for a particular document
        /// </summary>
        public string ContentHash
        {
            get { return contentHash; }
            set { contentHash = value; }
        }

        #region Implementation of IScopeInternal

        JsIdentifier[] Interfaces.IScopeInternal.GetIdentifiersInScope()
        {
            // Exposed only through the internal interface, so identifiers stay hidden from library
            // consumers.
            return ((Interfaces.IScopeInternal)this).Identifiers;
        }

        JsIdentifier[] Interfaces.IScopeInternal.Identifiers
        {
            get { return _identifiers.ToArray(); }
        }

        void Interfaces.IScopeInternal.AddIdentifier(JsIdentifier identifier)
        {
            // Unlike the other adders, this one sets no parent scope on the identifier.
            _identifiers.Add(identifier);
        }

        #endregion
        /// <summary>
        /// The filename of the document represented by this JsScope object
        /// (Primarily used for enriching IntelliSense datatips)
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }
    }
}

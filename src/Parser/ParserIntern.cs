/*
 * Builds a JsDoc model of functions, classes, object literals, variables and identifier references
 * from a flat list of lexer nodes. ParseDocument walks the nodes once and hands each construct to
 * a sub-parser that shares its position through a ref index. Sub-parsers mostly stop on the last
 * token they consumed, because every calling loop increments afterwards; where one steps back with
 * index-- it hands that token to the caller. Functions that assign members through this are turned
 * into JsClass instances, and what each parser finds is added to the scope it was given. After the
 * walk, ParseDocument resolves new-expressions against classes that were declared later and sets
 * the Document back-reference on the items it holds. Only the parenthesised headers of control
 * statements are skipped; their bodies are walked by the enclosing loop, which keeps the brace
 * counts.
 */
using System;
using System.Collections.Generic;
using JSParser.DataStructures;
using JSParser.Definitions;
using JSParser.Interfaces;
using JSParser.JSObjects;
using JSParser.JsClassImplementations;

namespace JSParser.Parser
{
    /// <summary>
    /// Holds no state of its own; all parsing state lives in locals and in the index that the
    /// methods pass to each other by ref.
    /// </summary>
    internal static class ParserIntern
    {
        /// <summary>
        /// Runs the single top-level pass and then the fix-up passes, returning one JsDoc for the
        /// whole node list. An empty list yields an empty document with EndOffset 0.
        /// </summary>
        public static JsDoc ParseDocument(List<Node> nodes)
        {
            var doc = new JsDoc();
            // Counts braces that are not consumed by an object literal; a stray '}' never pushes
            // it below zero.
            var braceDepth = 0;
            // Set by '=' at this level and cleared by the next identifier or ';', so it only
            // covers the token right after the '='.
            var isAssignment = false;
            // Set by '.', so the next identifier is read as a member name and not as the start of
            // a new declaration.
            var isNameSpacing = false;
            // The variable returned by the last ParseVariableDeclaration call; it stays pending
            // until a ';', a function or an object literal settles it.
            JsVariable localVar = null;
            for (var i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                switch (node.Type)
                {
                    case NodeType.Keyword:
                        switch (node.Value)
                        {
                            case "function":
                                // ParseFunction returns with i on the function's closing '}', or
                                // null when no body was opened, so the for loop resumes after the
                                // function.
                                var parsedFunction = ParseFunction(nodes, ref i, doc);
                                if (parsedFunction != null)
                                {
                                    // An anonymous function that follows a pending named variable
                                    // and an '=' takes that variable's name and becomes its value.
                                    // Clearing localVar and isAssignment keeps the same variable
                                    // from being claimed again by the next ';' or function.
                                    if (isAssignment && localVar != null && !string.IsNullOrEmpty(localVar.Name) && string.IsNullOrEmpty(parsedFunction.Name))
                                    {
                                        parsedFunction.Name = localVar.Name; 
                                        localVar.Value = parsedFunction;
                                        localVar = null;
                                        isAssignment = false;
                                    }
                                    // GetType().Equals matches only the exact JsClass type; a
                                    // function turns into a JsClass once it assigns this-members,
                                    // and such a function is listed as a class instead of a
                                    // function.
                                    if (parsedFunction.GetType().Equals(typeof(JsClass)))
                                    {
                                        doc.AddClass(parsedFunction as JsClass);
                                    }
                                    else
                                    {
                                        doc.AddFunction(parsedFunction);
                                    }
                                }
                                break;
                            case "var":
                                // The declaration parser may stop before the statement's ';' and
                                // return a still-pending variable, which the ';' case below can
                                // register.
                                localVar = ParseVariableDeclaration(nodes, ref i, doc);
                                break;
                        }
                        break;
                    case NodeType.Identifier:
                        // A call such as f(...) is skipped up to its closing ')'. Function
                        // expressions inside the arguments are still parsed into the document.
                        if (IsFunctionCall(nodes, i))
                        {
                            SkipFunctionCall(nodes, ref i, doc);
                        }
                        else if (!isAssignment && !isNameSpacing)
                        {
                            localVar = ParseVariableDeclaration(nodes, ref i, doc);
                        }
                        // Both flags apply to a single following identifier only, so they are
                        // dropped once that identifier has been handled.
                        if (isAssignment)
                        {
                            isAssignment = false;
                        }
                        if (isNameSpacing)
                        {
                            isNameSpacing = false;
                        }
                        break;
                    case NodeType.Punctuator:
                        switch (node.Value)
                        {
                            case "=":
                                isAssignment = true;
                                break;
                            case "{":
                                // With a pending variable, x = { ... } gives the object the
                                // variable's name and makes it the variable's value. Without one,
                                // the object is still added to the document, but with the empty
                                // name ParseObject gives it.
                                if (isAssignment)
                                {
                                    var obj = ParseObject(nodes, ref i, doc);
                                    if (localVar != null)
                                    {
                                        obj.Name = localVar.Name;
                                        localVar.Value = obj;
                                        localVar = null;
                                    }
                                    doc.AddObject(obj);
                                }
                                else
                                {
                                    // A brace that opens a block, not a literal, is only counted
                                    // here.
                                    braceDepth++;
                                }
                                break;
                            case "}":
                                if (braceDepth > 0)
                                {
                                    braceDepth--;
                                }
                                break;
                            case ";":
                                // A pending variable is registered only when it has a name, an '='
                                // has been seen at this level, and no document variable has the
                                // same name yet. Duplicates by name are dropped, so the first
                                // declaration wins.
                                if (localVar != null && isAssignment && !string.IsNullOrEmpty(localVar.Name))
                                {
                                    if (Array.Exists(doc.Variables, var => var.Name == localVar.Name) == false)
                                    {
                                        doc.AddVariable(localVar);
                                    }
                                }
                                // Each ';' ends the statement, so pending state never carries into
                                // the next one.
                                localVar = null;
                                isAssignment = false;
                                break;
                            case ".":
                                isNameSpacing = true;
                                break;
                        }
                        break;
                }
            }
            // The document spans up to the end of the last node; with no nodes it ends at 0.
            doc.EndOffset = nodes.Count > 0 ? nodes[nodes.Count - 1].EndOffset : 0 ;
            // This is the second pass. A MissingClassObject whose class name matches a class
            // declared anywhere in the document is swapped for a real JsObject of the same name,
            // and variables holding it are pointed at the replacement. Objects is a copy, so the
            // swaps do not disturb the loop.
            foreach (var obj in doc.Objects)
            {
                if (obj is MissingClassObject)
                {
                    var jsClass = Array.Find(doc.GetClassesInScope(), candidate => candidate.Name.Equals(((MissingClassObject)obj).ClassName));
                    if (jsClass != null)
                    {
                        var newObj = new JsObject(jsClass) { Name = obj.Name };
                        // Every in-scope variable whose Value equals the placeholder is
                        // redirected, so several variables bound to one new-expression all move to
                        // the resolved object.
                        foreach (var variable in doc.GetVariablesInScope())
                        {
                            if (variable.Value != null && variable.Value.Equals(obj))
                            {
                                variable.Value = newObj;
                            }
                        }
                        // The placeholder is removed before the replacement is added, so the
                        // document never lists both objects under the same name.
                        doc.RemoveObject(obj);
                        doc.AddObject(newObj);
                    }
                }
            }
            // Only items held directly in the document's collections get the back-reference here;
            // members nested inside functions, classes or objects are not visited by these loops.
            foreach (JsClass jsClass in doc.Classes)
            {
                jsClass.Document = doc;
            }
            foreach (var jsFunction in  doc.Functions)
            {
                jsFunction.Document = doc;
            }
            foreach (var jsObject in  doc.Objects)
            {
                jsObject.Document = doc;
            }
            foreach (var jsVariable in  doc.Variables)
            {
                jsVariable.Document = doc;
            }
            return doc;
        }

        /// <summary>
        /// Reads the expression after 'new' in the current scope. It returns a JsObject bound to a
        /// known class or, failing that, a MissingClassObject that carries the text of the class
        /// expression. It returns null when the node is not 'new' or nothing follows it.
        /// </summary>
        private static JsObject ParseNewExpression(IList<Node> nodes, ref int i, IScope scope)
        {
            if (nodes[i].Value != "new" || nodes.Count <= i + 1)
                return null;
            // Moves i onto the class name. When the class is found, i stays on that name, so the
            // caller's increment continues at the argument list.
            i += 1;

            // A ref parameter cannot be captured by a lambda, so the index is copied to a local
            // before the lookup.
            int nextIndex = i;
            var jsClass = Array.Find(scope.GetClassesInScope(), candidate => candidate.Name.Equals(nodes[nextIndex].Value));
            if (jsClass == null)
            {
                // With no matching class, the tokens up to '(' or ';' are joined without spaces;
                // for example new a.B(1) yields "a.B". The loop stops with i on that '(' or ';'.
                var name = "";
                while (i < nodes.Count)
                {
                    if (nodes[i].Value == ";")
                    {
                        break;
                    }
                    if (nodes[i].Value == "(")
                    {
                        break;
                    }
                    name += nodes[i++].Value;
                }
                // The text is handed to the MissingClassObject constructor; the "new" case in
                // ParseVariableDeclaration copies the object's Name into ClassName before renaming
                // it to the variable.
                return new MissingClassObject(name);
            }
            return new JsObject(jsClass);
        }

        /// <summary>
        /// Parses one declaration or statement that starts at index. It records variables, assigned
        /// objects, functions and identifier references into scope, and returns the last variable
        /// still being assigned when it stops before the statement's ';', or null.
        /// </summary>
        private static JsVariable ParseVariableDeclaration(List<Node> nodes, ref int index, IScope scope)
        {
            // True only when the statement began with 'var'. It decides whether a new name is
            // declared locally or only kept as a pending variable.
            var isLocal = false;
            var isAssignment = false;
            // True right after a '.', so the next identifier is looked up as a member of
            // lastReference. Most later tokens reset it.
            var isMethodCall = false;
            // Collects the right-hand side text, with no spaces, from the first '=' onward.
            var localValue = string.Empty;
            // Counts the parentheses and brackets open on the right-hand side; a ',' inside them
            // separates no declarators.
            var nesting = 0;

            var nodeValue = nodes[index].Value;
            // check for var keyword
            if (nodeValue.Equals("var", StringComparison.InvariantCulture))
            {
                // Skips 'var' so the loop starts at the first declared name.
                index++;
                isLocal = true;
            }
            // function calls
            else if (IsFunctionCall(nodes, index))
            {
                // A statement that is just a call is consumed whole. Null tells the caller that
                // nothing is pending.
                SkipFunctionCall(nodes, ref index, scope);
                return null;
            }
            // check if it is just a known symbol
            else if (Array.Exists(JavaScriptDefinitions.KnownSymbols, s => s.Equals(nodeValue)))
            {
                // Returns without moving index, so the caller's increment steps over the known
                // symbol.
                return new JsVariable(nodeValue);
            }

            // prevVar is the variable the current right-hand side will be bound to. lastReference
            // is the variable or property last resolved by name, used to follow chains such as
            // a.b.c.
            JsVariable prevVar = null;
            JsVariable lastReference = null;
            while (index < nodes.Count)
            {
                var node = nodes[index];
                switch (node.Type)
                {
                    case NodeType.Keyword:
                        switch (node.Value)
                        {
                            case "function":
                                // 'function' with no '=' before it is a declaration. Stepping back
                                // lets the caller's loop meet the keyword again and parse it
                                // there.
                                if (!isAssignment)
                                {
                                    index--;
                                    return null;
                                }
                                isAssignment = false;
                                // On return, index is on the function's closing '}', so the loop
                                // continues after the body.
                                var function = ParseFunction(nodes, ref index, scope);
                                if (function != null)
                                {
                                    // var f = function () {} names the anonymous function "f" and
                                    // stores it as f's value. prevVar is then cleared, so a later
                                    // literal cannot overwrite that value.
                                    if (string.IsNullOrEmpty(function.Name) && prevVar != null)
                                    {
                                        function.Name = prevVar.Name;
                                        prevVar.Value = function;
                                    }
                                    prevVar = null;
                                    if (function.GetType().Equals(typeof(JsClass)))
                                    {
                                        scope.AddClass(function as JsClass);
                                    }
                                    else
                                    {
                                        scope.AddFunction(function);
                                    }
                                }
                                break;
                            case "new":
                                // x = new C() replaces the pending variable x in its parent scope
                                // with an object named "x". A variable with no parent scope is
                                // left as it is.
                                if (prevVar != null)
                                {
                                    var newObj = ParseNewExpression(nodes, ref index, scope);
                                    if (newObj != null)
                                    {
                                        var newObjScope = prevVar.ParentScope;
                                        if (newObjScope != null)
                                        {
                                            newObjScope.RemoveVariable(prevVar);
                                            var missingClassObject = newObj as MissingClassObject;
                                            if (missingClassObject != null)
                                            {
                                                // The class text is copied into ClassName before
                                                // Name is overwritten with the variable name;
                                                // ParseDocument's second pass needs it to find the
                                                // class later.
                                                missingClassObject.ClassName = newObj.Name;
                                            }
                                            newObj.Name = prevVar.Name;
                                            newObjScope.AddObject(newObj);
                                        }
                                    }
                                }
                                if (isMethodCall)
                                {
                                    isMethodCall = false;
                                }
                                break;
                            // These keywords start a new statement. Stepping back hands the
                            // keyword to the caller and returns the variable that is still
                            // pending.
                            case "do":
                            case "while":
                            case "for":
                            case "if":
                            case "throw":
                            case "catch":
                            case "break":
                            case "continue":
                            case "default":
                            case "case":
                            case "else":
                            case "finally":
                            case "in":
                            case "return":
                            case "switch":
                            case "try":
                            case "var":
                            case "with":
                            case "void":
                                index--;
                                return prevVar;
                        }
                        break;
                    case NodeType.Punctuator:
                        switch (node.Value)
                        {
                            case "=":
                                isAssignment = true;
                                // An assignment to a name that is not var-declared, not after a
                                // '.', and equal to the name of a class in scope puts that pending
                                // variable into the document itself.
                                if (!isLocal && !isMethodCall && prevVar != null)
                                {
                                    if (Array.Find(scope.GetClassesInScope(), o => o.Name.Equals(prevVar.Name)) != null)
                                    {
                                        scope.GetDocument().AddVariable(prevVar);
                                    }
                                }
                                // The right-hand side starts fresh: no member chain and no
                                // resolved reference carry across the '='.
                                if (isMethodCall)
                                {
                                    isMethodCall = false;
                                }
                                if (lastReference != null)
                                {
                                    lastReference = null;
                                }
                                break;
                            case ".":
                                // Only a '.' inside the right-hand side is added to localValue; a
                                // '.' on the left only marks the next name as a member.
                                isMethodCall = true;
                                if (isAssignment)
                                {
                                    localValue += node.Value;
                                }
                                break;
                            // Nesting keeps a ',' inside call arguments or an index from being
                            // read as a declarator separator.
                            case "(":
                            case "[":
                                nesting++;
                                localValue += node.Value;
                                break;
                            case ")":
                            case "]":
                                nesting--;
                                localValue += node.Value;
                                break;
                            case "{":
                                // On the right of '=', a literal replaces the pending variable in
                                // that variable's parent scope with an object under the same name.
                                // With no pending variable, the object is added to the current
                                // scope.
                                if (isAssignment)
                                {
                                    var obj = ParseObject(nodes, ref index, scope);
                                    if (prevVar != null)
                                    {
                                        var varScope = prevVar.ParentScope;
                                        if (varScope != null)
                                        {
                                            varScope.RemoveVariable(prevVar);
                                            obj.Name = prevVar.Name;
                                            varScope.AddObject(obj);
                                        }
                                    }
                                    else
                                    {
                                        scope.AddObject(obj);
                                    }
                                    isAssignment = false;
                                }
                                if (isMethodCall)
                                {
                                    isMethodCall = false;
                                }
                                if (lastReference != null)
                                {
                                    lastReference = null;
                                }
                                break;
                            // Any ',' breaks a member chain and drops the resolved reference; only
                            // the nesting check decides whether the declarator itself ends.
                            case ",":
                                if (isMethodCall)
                                {
                                    isMethodCall = false;
                                }
                                if (lastReference != null)
                                {
                                    lastReference = null;
                                }
                                // A ',' outside parentheses and brackets starts the next
                                // declarator, as in var a = 1, b;.
                                if (nesting == 0)
                                {
                                    isAssignment = false;
                                    localValue = string.Empty;
                                }
                                break;
                            case ";":
                                // On ';', the dotted or called right-hand side joined in
                                // localValue, for example "a.b()", is stored as the assignment
                                // path. The statement is finished, so no variable is left pending.
                                if (!string.IsNullOrEmpty(localValue) && prevVar != null)
                                {
                                    prevVar.AssignmentPath = localValue;
                                }
                                return null;
                            // A '}' closes the block that contains this statement. Stepping back
                            // lets the enclosing ParseFunction or ParseObject see it and balance
                            // its braces; the pending variable is returned.
                            case "}":
                                index--;
                                return prevVar;
                        }
                        break;
                    case NodeType.Identifier:
                        // Names on the left of '=' and outside a member chain: declared names,
                        // references to known variables, or new pending variables.
                        if (!isAssignment && !isMethodCall)
                        {
                            // Under 'var', a name that is not yet visible in scope and is not a
                            // known symbol becomes a new local variable that keeps its source
                            // offsets.
                            if (isLocal && !scope.IsVariableNameInScope(node.Value))
                            {
                                if (!Array.Exists(JavaScriptDefinitions.KnownSymbols, known => known.Equals(node.Value, StringComparison.InvariantCulture)))
                                {
                                    var variable = new JsVariable(node.Value)
                                    {
                                        StartOffset = node.StartOffset,
                                        EndOffset = node.EndOffset,
                                        Local = isLocal
                                    };
                                    IScope variableScope = scope;
                                    if (!isLocal)
                                    {
                                        variableScope = scope.GetDocument();
                                    }
                                    // The variable is not added when the scope already holds an
                                    // object with that name, for example after x = {...} replaced
                                    // an earlier x. It still becomes prevVar either way.
                                    if (Array.Find(variableScope.Objects, i => i.Name == variable.Name) == null)
                                    {
                                        variableScope.AddVariable(variable);
                                    }
                                    prevVar = variable;
                                }
                            }
                            else if (!isLocal && scope.IsVariableNameInScope(node.Value) && lastReference == null)
                            { 
                                // Outside 'var', a name already visible in scope is recorded as a
                                // JsIdentifier pointing at that variable. Only the first such name
                                // counts until '=', '{' or ',' clears lastReference.
                                var found = Array.Find(scope.GetVariablesInScope(), var => var.Name.Equals(node.Value));
                                if (found != null)
                                {
                                    var identifier = new JsIdentifier(found.Name)
                                    {
                                        StartOffset = node.StartOffset,
                                        EndOffset = node.EndOffset,
                                        Value = found
                                    };
                                    ((IScopeInternal)scope).AddIdentifier(identifier);
                                    lastReference = found;
                                }
                            }
                            else if (!isLocal)
                            {
                                // An unknown name outside 'var' becomes a pending variable that is
                                // not added to any scope here; it only serves as prevVar for the
                                // value that follows.
                                prevVar = new JsVariable(node.Value);
                            }
                        }
                        else if (isAssignment && !isMethodCall)
                        {
                            // On the right of '=', a name that resolves to a variable in scope is
                            // recorded as a reference and becomes the base of any member chain
                            // that follows.
                            var assigned = Array.Find(scope.GetVariablesInScope(), var => var.Name.Equals(node.Value));
                            if (assigned != null)
                            {
                                var identifier = new JsIdentifier(assigned.Name)
                                {
                                    StartOffset = node.StartOffset,
                                    EndOffset= node.EndOffset,
                                    Value = assigned
                                };
                                ((IScopeInternal)scope).AddIdentifier(identifier);
                                lastReference = assigned;
                            }
                        }
                        else if (isMethodCall && lastReference != null && lastReference.Value != null && lastReference.Value.GetType() == typeof(JsObject))
                        {
                            // After '.', a member is resolved only when the previous reference
                            // holds exactly a JsObject, not a derived type, and has a property of
                            // that name.
                            var referencedObject = lastReference.Value as JsObject;
                            if (Array.Exists(referencedObject.Properties, var => var.Name.Equals(node.Value)))
                            {
                                var property =
                                    Array.Find(referencedObject.Properties, var => var.Name.Equals(node.Value));
                                JsIdentifier identifier = new JsIdentifier(property.Name)
                                {
                                    StartOffset = node.StartOffset,
                                    EndOffset = node.EndOffset,
                                    Value = property.Value
                                };
                                ((IScopeInternal)scope).AddIdentifier(identifier);
                                // Moving lastReference onto the property lets a further '.'
                                // resolve the next level.
                                lastReference = property;
                            }
                        }
                        // For example, var x = a.b(c); builds "a", "a.", "a.b", "a.b(", "a.b(c"
                        // and finally "a.b(c)", which the ';' case stores as x's AssignmentPath.
                        if (isAssignment)
                        {
                            localValue += node.Value;
                        }
                        // A member name is used once, so the chain needs another '.' to go on.
                        if (isMethodCall)
                        {
                            isMethodCall = false;
                        }
                        break;
                    case NodeType.String:
                        // A string, number or boolean literal gives the pending variable the
                        // matching built-in type as its value. Clearing prevVar means a later ';'
                        // records no AssignmentPath for it.
                        if (prevVar != null)
                        {
                            prevVar.Value = JsImplementations.String;
                            prevVar = null;
                        }
                        break;
                    case NodeType.Number:
                        if (prevVar != null)
                        {
                            prevVar.Value = JsImplementations.Number;
                            prevVar = null;
                        }
                        break;
                    case NodeType.Boolean:
                        if (prevVar != null)
                        {
                            prevVar.Value = JsImplementations.Boolean;
                            prevVar = null;
                        }
                        break;
                }
                // Every branch that does not return falls through to this step, so each token is
                // visited once.
                index++;
            }
            // Running out of nodes without a ';' leaves the last variable pending for the caller.
            return prevVar;
        }

        /// <summary>
        /// Consumes one call, name through closing ')', leaving index on that ')'. It does nothing
        /// when index is not at a name followed by '('.
        /// </summary>
        private static void SkipFunctionCall(List<Node> nodes, ref int index, IScope scope)
        {
            if (IsFunctionCall(nodes, index))
            {
                // Skips the name and the '(', so depth starts at 1 for the open argument list.
                index += 2;
                var parensDepth = 1;
                while (nodes.Count > index)
                {
                    switch (nodes[index].Value)
                    {
                        // Callbacks passed as arguments are parsed into the calling scope. After
                        // the call, index is on their '}', which also keeps their parentheses out
                        // of this depth count.
                        case "function":
                            var function = ParseFunction(nodes, ref index, scope);
                            if (function != null)
                            {
                                scope.AddFunction(function);
                            }
                            break;
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            // The ')' that brings depth back to zero closes the call. Unbalanced
                            // input runs to the end of the list with index equal to nodes.Count.
                            if (parensDepth == 0)
                            {
                                return;
                            }
                            break;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Parses a function from its 'function' keyword to the '}' that closes its body,
        /// collecting name, parameters, nested functions, object literals, local declarations and
        /// this-members. It returns the function, or a JsClass built from it, with index on that
        /// '}'. It returns null when the keyword is missing or no body was ever opened.
        /// </summary>
        private static JsFunction ParseFunction(List<Node> nodes, ref int index, IScope scope)
        {
            // The start offset is taken from the 'function' keyword itself.
            var offset = nodes[index].StartOffset;
            if (!nodes[index].Type.Equals(NodeType.Keyword) || !nodes[index].Value.Equals("function", StringComparison.InvariantCulture))
            {
                return null;
            }
            index++;
            var identifier = string.Empty;
            var hasIdentifier = false;
            // Marks the name slot as used even when no name was written, so later identifiers are
            // not taken as the name.
            var hasFunctionName = false;
            var hasVariableAssignment = false;
            // Only the first '(' opens the parameter list; later parentheses in the body leave it
            // alone.
            var isBeforeParameters = true;
            var isParam = false;
            var isAssignment = false;
            var isNameSpacing = false;
            var braceDepth = 0;
            // Set once a '{' is seen at depth zero. Input that ends before any body makes the
            // method return null.
            var hasFinished = false;
            var function = new JsFunction()
            {
                StartOffset = offset,
                ParentScope = scope
            };
            // The variable left pending by the last 'var' statement; a nested function that
            // follows becomes its value.
            JsVariable jsVariable = null;
            while (index < nodes.Count)
            {
                var node = nodes[index];
                switch (node.Type)
                {
                    case NodeType.Identifier:
                        // The name check comes before the parameter check; that is why the '('
                        // case sets hasFunctionName for anonymous functions.
                        if (!hasIdentifier && !hasFunctionName)
                        {
                            function.Name = node.Value;
                            hasIdentifier = true;
                        }
                        else if (isParam)
                        {
                            // Each identifier inside the first parentheses becomes a parameter;
                            // defaults or other tokens are not interpreted.
                            function.AddParameter(new JsVariable(node.Value));
                        }
                        else if (!isNameSpacing && !isAssignment)
                        {
                            // Body statements that start with a plain name go through the
                            // declaration parser with this function as their scope; whatever it
                            // leaves pending is not used here.
                            ParseVariableDeclaration(nodes, ref index, function);
                        }
                        break;
                    case NodeType.Punctuator:
                        switch (node.Value)
                        {
                            case "(":
                                if (isBeforeParameters)
                                {
                                    isBeforeParameters = false;
                                    // For function (a, b) no name came before '(', so
                                    // hasFunctionName becomes true and "a" is read as a parameter.
                                    // For function f(a), hasIdentifier is already true and the
                                    // name stays "f".
                                    hasFunctionName = !hasIdentifier;
                                    isParam = true;
                                }
                                break;
                            case ")":
                                isParam = false;
                                break;
                            case "=":
                                // Marks the right side of an assignment, so the next identifier is
                                // not parsed as a new declaration and a following '{' is read as
                                // an object literal.
                                isAssignment = true;
                                break;
                            case ";":
                                bool predicate(JsVariable var) => var.Name == identifier;
                                if (isAssignment && !string.IsNullOrEmpty(identifier))
                                {
                                    if (!hasVariableAssignment && !Array.Exists(function.Variables, predicate) && !Array.Exists(function.Parameters, predicate) && !Array.Exists(scope.Variables, predicate))
                                    {
                                        scope.AddVariable(new JsVariable(identifier));
                                    }
                                    else if (hasVariableAssignment)
                                    {
                                        function.AddVariable(new JsVariable(identifier));
                                    }
                                }
                                // A ';' ends the statement, so all per-statement flags are
                                // dropped.
                                if (isAssignment)
                                {
                                    isAssignment = false;
                                }
                                if (hasVariableAssignment)
                                {
                                    hasVariableAssignment = false;
                                }
                                if (isNameSpacing)
                                {
                                    isNameSpacing = false;
                                }
                                break;
                            case "{":
                                // The first '{' at depth zero is the body, and it marks the
                                // function as complete enough to return.
                                if (braceDepth == 0) hasFinished = true;
                                if (!isAssignment)
                                {
                                    braceDepth++;
                                }
                                else
                                {
                                    // An object literal after '=' is parsed whole and does not
                                    // change braceDepth. It goes to this function when
                                    // hasVariableAssignment is set and to the document otherwise.
                                    var obj = ParseObject(nodes, ref index, function);
                                    if (!string.IsNullOrEmpty(identifier))
                                    {
                                        obj.Name = identifier;
                                    }
                                    if (hasVariableAssignment)
                                    {
                                        function.AddObject(obj);
                                    }
                                    else
                                    {
                                        scope.GetDocument().AddObject(obj);
                                    }
                                }
                                // Reaching a brace before any name means the function stays
                                // anonymous; later identifiers must not become its name.
                                if (!hasIdentifier)
                                {
                                    hasFunctionName = true;
                                }
                                break;
                            case "}":
                                // The brace that returns depth to zero closes the body; index
                                // stays on it for the caller's increment.
                                braceDepth--;
                                if (braceDepth == 0)
                                {
                                    function.EndOffset = node.EndOffset;
                                    return function;
                                }
                                break;
                            // The identifier after a '.' is a member access and is not parsed as a
                            // declaration.
                            case ".":
                                isNameSpacing = true;
                                break;
                        }
                        break;
                    case NodeType.Keyword:
                        switch (node.Value)
                        {
                            case "function":
                                // Nested functions are scoped to this function. A JsClass goes to
                                // its classes, anything else to its functions, and either becomes
                                // the value of a pending var.
                                var parsedFunction = ParseFunction(nodes, ref index, function);
                                if (parsedFunction != null)
                                {
                                    if (parsedFunction.GetType().Equals(typeof(JsClass)))
                                    {
                                        function.AddClass(parsedFunction as JsClass);
                                        if (jsVariable != null)
                                        {
                                            jsVariable.Value = parsedFunction;
                                        }
                                        jsVariable = null;
                                    }
                                    else
                                    {
                                        function.AddFunction(parsedFunction);
                                        if (jsVariable != null)
                                        {
                                            jsVariable.Value = parsedFunction;
                                        }
                                        jsVariable = null;
                                    }
                                }
                                break;
                            case "this":
                                // When the enclosing scope is already a class, 'this' inside this
                                // function adds no members. index stays on 'this', and the '.' and
                                // name that follow are handled as a member access.
                                if (scope is JsClass) break;
                                // ParseThis returns a JsVariable for this.x = value; or a named
                                // JsFunction for this.f = function..., and returns null for method
                                // calls and plain reads.
                                var jsToken = ParseThis(nodes, ref index, function);
                                if (jsToken != null)
                                {
                                    if (function.GetType() != typeof(JsClass))
                                    {
                                        // The first this-member turns the function into a JsClass
                                        // built from it. The rest of the body then works on that
                                        // class, and it is what the method returns.
                                        function = new JsClass(function);
                                    }
                                    if (jsToken.GetType() == typeof(JsFunction))
                                    {
                                        // Members are deduplicated by name, so repeated
                                        // assignments to this.x in one constructor yield a single
                                        // method or property.
                                        if (!Array.Exists(((JsClass) function).Methods, method => method.Name == jsToken.Name))
                                        {
                                            ((JsClass) function).AddMethod(jsToken as JsFunction);
                                        }
                                    }
                                    else if (jsToken.GetType() == typeof(JsVariable))
                                    {
                                        if (
                                            !Array.Exists(((JsClass) function).Properties,
                                                variable => variable.Name == jsToken.Name))
                                            ((JsClass) function).AddProperty(jsToken as JsVariable);
                                    }
                                }
                                break;
                            case "if":
                            case "while":
                            case "do":
                            case "switch":
                            case "for":
                                // Only the parenthesised header is skipped; the body's braces and
                                // statements are handled by this same loop.
                                ParseConditionalStatements(nodes, ref index, function);
                                break;
                            case "catch":
                                // Skips the catch parameter list; the catch body is walked by this
                                // loop like any other block.
                                ParseCatchStatement(nodes, ref index, function);
                                break;
                            case "var":
                                // The pending variable is kept so that a function parsed next can
                                // become its value.
                                jsVariable = ParseVariableDeclaration(nodes, ref index, function);
                                break;
                        }
                        break;
                }
                index++;
            }
            // With no closing brace, the end offset falls back to the node at index or, past the
            // end, to the last node.
            function.EndOffset = (nodes.Count > index)
                ? nodes[index].EndOffset
                : nodes[nodes.Count - 1].EndOffset;
            // A function whose body never opened is dropped. One whose body opened but never
            // closed is still returned.
            return hasFinished
                ? function
                : null;
        }

        /// <summary>
        /// Consumes 'catch (...)' and leaves index on the closing ')'. It does nothing when the
        /// node is not 'catch'.
        /// </summary>
        private static void ParseCatchStatement(IList<Node> nodes, ref int index, IScope scope)
        {
            if (!nodes[index].Value.Equals("catch", StringComparison.InvariantCulture))
            {
                return;
            }
            index++;
            var parensDepth = 0;
            while (nodes.Count > index)
            {
                var node = nodes[index];
                var value = node.Value;
                if (node.Type == NodeType.Punctuator)
                {
                    switch (value)
                    {
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            if (parensDepth == 0)
                            {
                                return;
                            }
                            break;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Dispatches on the keyword; each branch skips only the statement's header parentheses and
        /// leaves index on the matching ')'.
        /// </summary>
        private static void ParseConditionalStatements(IList<Node> nodes, ref int index, IScope scope)
        {
            switch (nodes[index].Value)
            {
                case "if":
                    ParseIfStatement(nodes, ref index, scope);
                    break;
                case "while":
                    ParseWhileStatement(nodes, ref index, scope);
                    break;
                case "do":
                    ParseDoStatement(nodes, ref index, scope);
                    break;
                case "switch":
                    ParseSwitchStatement(nodes, ref index, scope);
                    break;
                case "for":
                    ParseForStatement(nodes, ref index, scope);
                    break;
            }
        }

        /// <summary>
        /// Skips the for header, including its ';' separators, so they are not read as statement
        /// ends; index is left on the closing ')'.
        /// </summary>
        private static void ParseForStatement(IList<Node> nodes, ref int index, IScope scope)
        {
            if (!nodes[index].Value.Equals("for", StringComparison.InvariantCulture))
            {
                return;
            }
            var parensDepth = 0;
            index++;
            while (nodes.Count > index)
            {
                var node = nodes[index];
                if (node.Type == NodeType.Punctuator)
                {
                    switch (node.Value)
                    {
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            if (parensDepth == 0)
                            {
                                return;
                            }
                            break;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Skips the switch discriminant; the case labels and braces that follow are left to the
        /// caller's loop.
        /// </summary>
        private static void ParseSwitchStatement(IList<Node> nodes, ref int index, IScope scope)
        {
            if (!nodes[index].Value.Equals("switch", StringComparison.InvariantCulture))
            {
                return;
            }
            var parensDepth = 0;
            index++;
            while (nodes.Count > index)
            {
                var node = nodes[index];
                if (node.Type == NodeType.Punctuator)
                {
                    switch (node.Value)
                    {
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            if (parensDepth == 0)
                            {
                                return;
                            }
                            break;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// For "do" the body comes before any parenthesis. A braced body is left whole to the
        /// caller, with index back on "do"; its trailing while is then parsed on its own.
        /// </summary>
        private static void ParseDoStatement(IList<Node> nodes, ref int index, IScope scope)
        {
            if (!nodes[index].Value.Equals("do", StringComparison.InvariantCulture))
            {
                return;
            }
            var parensDepth = 0;
            index++;
            while (nodes.Count > index)
            {
                var node = nodes[index];
                if (node.Type == NodeType.Punctuator)
                {
                    switch (node.Value)
                    {
                        case "{":
                            if (parensDepth == 0)
                            {
                                // With index one step before '{', the caller's increment lands on
                                // the brace, so the caller counts the body's braces itself.
                                index--;
                                return;
                            }
                            break;
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            if (parensDepth == 0)
                            {
                                return;
                            }
                            break;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Skips the while condition, both for a loop's header and for the while that trails a do
        /// body; index ends on the closing ')'.
        /// </summary>
        private static void ParseWhileStatement(IList<Node> nodes, ref int index, IScope scope)
        {
            if (!nodes[index].Value.Equals("while", StringComparison.InvariantCulture))
            {
                return;
            }
            var parensDepth = 0;
            index++;
            while (nodes.Count > index)
            {
                var node = nodes[index];
                if (node.Type == NodeType.Punctuator)
                {
                    switch (node.Value)
                    {
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            if (parensDepth == 0)
                            {
                                return;
                            }
                            break;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Skips the if condition and leaves index on its ')'. The branches and any else are walked
        /// by the caller.
        /// </summary>
        private static void ParseIfStatement(IList<Node> nodes, ref int index, IScope scope)
        {
            if (!nodes[index].Value.Equals("if", StringComparison.InvariantCulture))
            {
                return;
            }
            var parensDepth = 0;
            index++;
            while (nodes.Count > index)
            {
                var node = nodes[index];
                if (node.Type == NodeType.Punctuator)
                {
                    switch (node.Value)
                    {
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            if (parensDepth == 0)
                            {
                                return;
                            }
                            break;
                    }
                }
                index++;
            }
        }
        
        /// <summary>
        /// Recognises this.name( with all four tokens in range. When it matches, it also moves
        /// index onto the call's closing ')', so a caller that gets true already stands past the
        /// call.
        /// </summary>
        private static bool IsMethodCall(IList<Node> nodes, ref int index)
        {
            if (index + 3 < nodes.Count &&
                nodes[index].Value.Equals("this", StringComparison.InvariantCulture) &&
                nodes[index + 1].Value.Equals(".", StringComparison.InvariantCulture) &&
                nodes[index + 2].Type.Equals(NodeType.Identifier) &&
                nodes[index + 3].Value.Equals("(", StringComparison.InvariantCulture))
            {
                index += GetMethodCallLength(nodes, index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A call is an identifier directly followed by '('; member calls such as a.b() match on b
        /// only.
        /// </summary>
        private static bool IsFunctionCall(IList<Node> nodes, int index)
        {
            if (index + 1 < nodes.Count && nodes[index].Type.Equals(NodeType.Identifier) && nodes[index + 1].Value.Equals("(", StringComparison.InvariantCulture))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns how many tokens separate the 'this' at index from the call's closing ')'. For
        /// this . f ( a ), it starts at '(' with length 3, counts up to 5 at ')', and the caller's
        /// index moves from 0 to 5.
        /// </summary>
        private static int GetMethodCallLength(IList<Node> nodes, int index)
        {
            index += 3;
            if (nodes[index].Value.Equals("(", StringComparison.InvariantCulture))
            {
                var parensDepth = 0;
                // The count starts at 3 for 'this', '.' and the name already passed; the closing
                // ')' itself is not counted.
                var length = 3;
                while (index < nodes.Count)
                {
                    switch (nodes[index].Value)
                    {
                        case "(":
                            parensDepth++;
                            break;
                        case ")":
                            parensDepth--;
                            if (parensDepth == 0)
                            {
                                return length;
                            }
                            break;
                    }
                    index++;
                    length++;
                }
            }
            // 0 means no '(' at that spot or parentheses that never close, so the caller's index
            // does not move.
            return 0;
        }

        /// <summary>
        /// Reads one this-member statement starting at 'this'. It returns a JsVariable for a value
        /// assignment, a JsFunction for a function assignment, or null. index ends on the ';' or on
        /// the assigned function's '}'.
        /// </summary>
        private static JsToken ParseThis(List<Node> nodes, ref int index, IScope scope)
        {
            // The || stops at the first true test, so IsMethodCall runs, and may move index, only
            // when the node is 'this' followed by '.' and at least one more node. A matched call
            // returns null with index already on its ')'.
            if ((nodes.Count <= index + 2 || !nodes[index].Value.Equals("this", StringComparison.InvariantCulture) || !nodes[index + 1].Value.Equals(".", StringComparison.InvariantCulture)) || IsMethodCall(nodes, ref index))
            {
                return null;
            }
            JsToken jsToken = null;
            var isAssignment = false;
            // Moves to the member name right after 'this.'.
            index += 2;
            while ( index < nodes.Count)
            {
                Node node = nodes[index];
                switch(node.Type)
                {
                    case NodeType.Identifier:
                        // Only the first name becomes the member; in this.a.b = 1 the token is
                        // "a", and "b" is ignored.
                        if (jsToken == null)
                        {
                            jsToken = new JsVariable(node.Value);
                        }
                        break;
                    case NodeType.Punctuator:
                        switch (node.Value)
                        {
                            case "=":
                                isAssignment = true;
                                break;
                            // A ';' ends the statement. Without an '=' before it, as in
                            // this.x; or this.x.push(1);, there is no member to record.
                            case ";":
                                if (isAssignment)
                                {
                                    return jsToken;
                                }
                                return null;
                        }
                        break;
                    case NodeType.Keyword:
                        switch (node.Value)
                        {
                            case "function":
                                // The assigned function is scoped to the enclosing function and
                                // takes the member's name; for this.run = function () {}, the
                                // token becomes a JsFunction named "run".
                                if (isAssignment)
                                {
                                    var function = ParseFunction(nodes, ref index, scope);
                                    if (function != null && jsToken != null)
                                    {
                                        function.Name = jsToken.Name;
                                        jsToken = function;
                                    }
                                }
                                // The method returns as soon as it meets 'function', so index is
                                // left on that function's '}' when one was parsed.
                                return jsToken;
                        }
                        break;
                }
                index++;
            }
            return jsToken;
        }
 
        /// <summary>
        /// Parses an object literal that starts at index, which must be on its '{'. It collects
        /// identifier keys as properties, function values as methods and nested literals as child
        /// objects. It returns with index on the matching '}'.
        /// </summary>
        private static JsObject ParseObject(List<Node> nodes, ref int index, IScope scope)
        {
            // The object starts unnamed; callers give it the name of the variable or key it is
            // assigned to.
            var obj = new JsObject(string.Empty)
            {
                StartOffset = nodes[index].StartOffset,
                ParentScope = scope
            };

            // The opening '{' at index raises braceDepth from 0 to 1, so the '}' that brings it
            // back to 0 closes this literal.
            var braceDepth = 0;
            var parensDepth = 0;

            var isAssignment = false;
            var isIdentifier = false;

            JsVariable variable = null;

            while (index < nodes.Count)
            {
                var node = nodes[index];
                switch (node.Type)
                {
                    case NodeType.Punctuator:
                        switch (node.Value)
                        {
                            // A literal after 'key:' is parsed recursively. It becomes the key's
                            // value and a child object, and the key stays pending until the next
                            // ',' or '}'. isAssignment can only be true after an identifier key,
                            // so variable is set here.
                            case "{":
                                if (isAssignment)
                                {
                                    var objNested = ParseObject(nodes, ref index, obj);
                                    variable.Value = objNested;
                                    obj.AddObject(objNested);
                                }
                                else
                                {
                                    braceDepth++;
                                }                                
                                break;
                            case "}":
                                // Before returning, the last property is added when it is still
                                // pending, since a literal may have no trailing comma.
                                braceDepth--;
                                if (braceDepth == 0)
                                {
                                    if (isAssignment)
                                    {
                                        obj.AddProperty(variable);
                                    }
                                    obj.EndOffset = node.EndOffset;
                                    return obj;
                                }
                                break;
                            // ':' only begins a value after an identifier key. For quoted or
                            // numeric keys isIdentifier is false, so no property is created for
                            // them.
                            case ":":
                                if (isIdentifier)
                                {
                                    isAssignment = true;
                                    isIdentifier = false;
                                }
                                break;
                            case "(":
                                parensDepth++;
                                break;
                            case ")":
                                if (parensDepth > 0)
                                {
                                    parensDepth--;
                                }
                                break;
                            // A ',' after a value adds the pending property; the next identifier
                            // then starts a new key.
                            case ",":
                                if (isAssignment)
                                {
                                    obj.AddProperty(variable);
                                    isAssignment = false;
                                }
                                break;
                        }
                        break;
                    case NodeType.Identifier:
                        // Identifiers that are part of a value are ignored; only a name outside a
                        // value creates a new pending key.
                        if (!isAssignment)
                        {
                            isIdentifier = true;
                            variable = new JsVariable(node.Value);
                        }
                        break;
                    case NodeType.Keyword:
                        switch (node.Value)
                        {
                            // A function value becomes a method named after its key, scoped to
                            // this object. Clearing isAssignment keeps the key from also being
                            // added as a property at the next ',' or '}'.
                            case "function":
                                if (isAssignment)
                                {
                                    var function = ParseFunction(nodes, ref index, obj);
                                    if (function != null)
                                    {
                                        function.Name = variable.Name;
                                        obj.AddMethod(function);
                                        isAssignment = false;
                                    }
                                }
                                break;
                        }
                        break;
                }
                index++;
            }
            // An unterminated literal is still returned, ending at the node at index or, past the
            // end, at the last node.
            obj.EndOffset = nodes.Count > index ? nodes[index].EndOffset : nodes[nodes.Count - 1].EndOffset;
            return obj;
        }
    }
}

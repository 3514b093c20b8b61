/*
 * Checks completion lists, cursor-scope lookups, token lookups, outline sorting and change
 * notification. Most checks query one document parsed from a shared sample and place the cursor by
 * finding a text snippet in it. The Slip tests instead parse small separate sources that target
 * single parsing cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JSParser.JSObjects;
using JSParser.Parser;
using Xunit;

namespace JSParser.Tests
{
    public class JobTests
    {
        /// <summary>
        /// The sample declares count and reassigns it at the end, so a declaration and a later use
        /// both exist. Later is used with new before its declaration, and helper is nested inside
        /// Person.
        /// </summary>
        private const string Sample =
            "var count = 0;\n" +
            "var add = function(a, b) { return a + b; };\n" +
            "var cfg = { name: 'x', inner: { w: 2 }, run: function(n) { var k = 1; } };\n" +
            "function Person(name) {\n" +
            "    this.name = name;\n" +
            "    this.age = 0;\n" +
            "    this.greet = function() { var z = 2; return this.name; };\n" +
            "    function helper() { var y = 3; }\n" +
            "}\n" +
            "var p = new Person(\"bob\");\n" +
            "var q = new Later();\n" +
            "function Later() { this.v = 1; }\n" +
            "count = 5;\n";

        /// <summary>
        /// Static, so the sample is parsed once and every test shares it; J5 sets an entry's
        /// IsHidden and ends with it false again.
        /// </summary>
        private static readonly JsDoc Doc = JsParser.Parse(Sample);

        /// <summary>
        /// Returns the first occurrence, so each snippet must be unique in Sample or the check
        /// lands earlier; At("count") is 4, inside "var count".
        /// </summary>
        private static int At(string text) => Sample.IndexOf(text);

        /// <summary>
        /// A null getMissingClass, the default, gives the document no host to ask for unknown
        /// classes.
        /// </summary>
        private static string[] Names(JsDoc doc, int offset, string identifier, GetMissingClass getMissingClass = null)
        {
            return doc.GetIntelliSense(offset, identifier, getMissingClass).Select(item => item.Name).ToArray();
        }

        [Fact]
        public void J2_CompletionsListTheMembersOfWhatTheIdentifierHolds()
        {
            var person = new[] { "name", "age", "greet" };
            // An offset of -1 asks at document level; inner's own member w does not appear among
            // cfg's entries.
            Assert.Equal(new[] { "name", "inner", "run" }, Names(Doc, -1, "cfg"));
            var add = Doc.GetIntelliSense(-1, "add", null).Single();
            Assert.Equal("add", add.Name);
            Assert.Equal(new[] { "a", "b" }, add.Parameters);
            // Inside run's body, this resolves to cfg, the object literal that holds the method.
            Assert.Equal(new[] { "name", "inner", "run" }, Names(Doc, At("var k"), "this"));
            // Both inside Person's body and inside greet nested in it, this gives Person's
            // members.
            Assert.Equal(person, Names(Doc, At("this.age"), "this"));
            Assert.Equal(person, Names(Doc, At("var z"), "this"));
            Assert.Equal(person, Names(Doc, -1, "p"));
            // q is made with new before Later is declared, yet it still gets Later's member v.
            Assert.Equal(new[] { "v" }, Names(Doc, -1, "q"));
            // Unknown and empty identifiers give an empty list rather than throwing.
            Assert.Empty(Names(Doc, -1, "nothing"));
            Assert.Empty(Names(Doc, -1, ""));
        }

        [Fact]
        public void J3_CursorContextFindsTheInnermostScopeAndWhatIsVisible()
        {
            var scope = Doc.GetScopeAtOffset(At("var z"));
            Assert.Equal("greet", ((JsFunction)scope).Name);
            Assert.Equal("Person", Doc.GetCurrentClass(At("var z")).Name);
            Assert.Equal("greet", Doc.GetCurrentFunction(At("var z")).Name);
            // helper is nested in the class Person, but at its body it is the current function.
            Assert.Equal("helper", Doc.GetCurrentFunction(At("var y")).Name);
            Assert.Equal("run", ((JsFunction)Doc.GetScopeAtOffset(At("var k"))).Name);
            Assert.Equal("run", Doc.GetCurrentFunction(At("var k")).Name);
            // At top-level code the document itself is the scope, with no current class or
            // function.
            Assert.Same(Doc, Doc.GetScopeAtOffset(At("var count")));
            Assert.Null(Doc.GetCurrentClass(At("var count")));
            Assert.Null(Doc.GetCurrentFunction(At("var count")));
            // Visible from greet: its own local z, the enclosing class's member name and the
            // global count; not y, which is local to the sibling helper.
            Assert.True(scope.IsVariableNameInScope("z"));
            Assert.True(scope.IsVariableNameInScope("name"));
            Assert.True(scope.IsVariableNameInScope("count"));
            Assert.False(scope.IsVariableNameInScope("y"));
            Assert.Contains(scope.GetFunctionsInScope(), f => f.Name == "helper");
            Assert.Contains(scope.GetClassesInScope(), c => c.Name == "Later");
            // An anonymous function passed as a call argument still gets its own scope for inner.
            const string callback = "function f() { call(function(e) { var inner = 1; }); }";
            scope = JsParser.Parse(callback).GetScopeAtOffset(callback.IndexOf("inner"));
            Assert.True(scope.IsVariableNameInScope("inner"));
        }

        [Fact]
        public void J4_GetTokenFindsTheLocalDeclaredInAFunction()
        {
            var helper = Doc.GetCurrentFunction(At("var y"));
            // "y = 3" first occurs in "var y = 3", so the offset falls on the declared local.
            var y = helper.GetToken(At("y = 3"));
            Assert.IsType<JsVariable>(y);
            Assert.Equal("y", y.Name);
        }

        [Fact]
        public void J5_OutlineEntriesSortByNameAndNotifyRealChangesOnly()
        {
            var items = new List<JsIdentifier>(Doc.Variables);
            items.Sort();
            // The test expects exactly these two document variables, sorted by name so add comes
            // before count.
            Assert.Equal(new[] { "add", "count" }, items.Select(v => v.Name));
            // Comparing with a plain string throws.
            Assert.Throws<ArgumentException>(() => items[0].CompareTo("add"));
            var raised = 0;
            items[0].PropertyChanged += (sender, e) => raised++;
            items[0].IsHidden = true;
            items[0].IsHidden = true;
            items[0].IsHidden = false;
            // The repeated true sets nothing new, so only the first set and the reset to false are
            // counted.
            Assert.Equal(2, raised);
        }

        [Fact]
        public void Slip1_ClassesDeclaredAfterTheirNewAreBound()
        {
            // Both classes are declared after their new, and each variable must bind to its own
            // class.
            var doc = JsParser.Parse("var A = new A2(); var B = new B2();\nfunction A2() { this.a = 1; }\nfunction B2() { this.b = 1; }");
            Assert.Equal(new[] { "a" }, Names(doc, -1, "A"));
            Assert.Equal(new[] { "b" }, Names(doc, -1, "B"));
        }

        [Fact]
        public void Slip2_TheHostIsAskedForTheClassName()
        {
            // Widget comes from a separate parse; the callback supplies it because the second
            // document has no Widget class.
            var widget = JsParser.Parse("function Widget() { this.size = 1; }").Classes.Single();
            var asked = new List<string>();
            var doc = JsParser.Parse("var w = new Widget();");
            Assert.Equal(new[] { "size" }, Names(doc, -1, "w", name => { asked.Add(name); return name == "Widget" ? widget : null; }));
            // The host is asked once, with the name written after new.
            Assert.Equal(new[] { "Widget" }, asked);
        }

        [Fact]
        public void Slip3_AUseOfAVariableLeavesItsDeclarationInPlace()
        {
            // The first "count" is the declaration; the last is the use in "count = 5", whose
            // Value must be that same declared variable.
            var count = Doc.GetToken(At("count"));
            Assert.IsType<JsVariable>(count);
            var use = Doc.GetToken(Sample.LastIndexOf("count"));
            Assert.IsType<JsIdentifier>(use);
            Assert.Same(count, ((JsIdentifier)use).Value);
            // Inside a function, the later assignment to loc leaves the declaration as the token
            // at its first occurrence.
            const string local = "function f() { var loc = 1; loc = 2; }";
            var f = JsParser.Parse(local).Functions.Single();
            Assert.IsType<JsVariable>(f.GetToken(local.IndexOf("loc")));
        }

        [Fact]
        public void Slip4_AFinishedStatementLeavesItsVariableAlone()
        {
            // A member assignment on a call result starts a new statement and adds no variable,
            // and its function does not become x's Value.
            Assert.Single(JsParser.Parse("var x = a.b;\nfoo().bar = 5;").Variables);
            var x = JsParser.Parse("var x = a.b;\nfoo().bar = function(z) { };").Variables.Single();
            Assert.Null(x.Value);
            // helper2 must stay a function of outer and not become the value of x2.
            var outer = JsParser.Parse("function outer() { var x2 = getIt(); function helper2(p) { } }").Functions.Single();
            Assert.Null(outer.Variables.Single().Value);
            Assert.Equal("helper2", outer.Functions.Single().Name);
        }

        [Fact]
        public void Slip5_ThisOutsideAMemberAssignmentEndsAtItsStatement()
        {
            // Reading this in a return does not make g a class, and parsing continues to after.
            var doc = JsParser.Parse("function g() { return this.v; }\nvar after = 1;");
            Assert.Equal("g", doc.Functions.Single().Name);
            Assert.Empty(doc.Classes);
            Assert.Equal("after", doc.Variables.Single().Name);
            // this.items.push(1) adds no member and return this ends the constructor, so only
            // items and size are properties and b2 is still found.
            doc = JsParser.Parse("function Box() { this.items = []; this.items.push(1); this.size = 0; return this; }\nvar b2 = 2;");
            Assert.Equal(new[] { "items", "size" }, doc.Classes.Single().Properties.Select(v => v.Name));
            Assert.Equal("b2", doc.Variables.Single().Name);
        }

        [Fact]
        public void Slip6_AConstructorAssignedToAVariableIsAClass()
        {
            // A function expression that assigns through this becomes the class Shape, so s gets
            // kind.
            var doc = JsParser.Parse("var Shape = function(k) { this.kind = k; };\nvar s = new Shape(1);");
            Assert.Equal("Shape", doc.Classes.Single().Name);
            Assert.Equal(new[] { "kind" }, Names(doc, -1, "s"));
        }
    }
}

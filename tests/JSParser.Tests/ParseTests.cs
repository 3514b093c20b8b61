/*
 * Checks that parsing builds the document model: literal types, functions, classes, object
 * literals, offsets and content hash. A second test checks that the lexer keeps operators, strings
 * and offsets and that comments are dropped.
 */
using System;
using System.Linq;
using JSParser.DataStructures;
using JSParser.JsClassImplementations;
using JSParser.JSObjects;
using JSParser.Parser;
using Xunit;

namespace JSParser.Tests
{
    public class ParseTests
    {
        private const string Source =
            "var count = 0;\n" +
            "var greeting = \"hi\";\n" +
            "var add = function(a, b) { return a + b; };\n" +
            "function Person(name) { this.name = name; this.greet = function() { }; }\n" +
            "var cfg = { name: 'x', run: function(n) { } };";

        [Fact]
        public void J1_ParseBuildsTheDocumentModel()
        {
            var doc = JsParser.Parse(Source);

            // Literal values map to the shared Number and String implementations, checked by
            // reference.
            Assert.Same(JsImplementations.Number, doc.Variables.Single(v => v.Name == "count").Value);
            Assert.Same(JsImplementations.String, doc.Variables.Single(v => v.Name == "greeting").Value);
            var add = doc.Variables.Single(v => v.Name == "add").Value;
            Assert.Equal(new[] { "a", "b" }, add.Parameters.Select(p => p.Name));
            // The function expression assigned to add is the very object listed as the document's
            // only function.
            Assert.Same(add, doc.Functions.Single());
            var person = doc.Classes.Single();
            Assert.Equal("Person", person.Name);
            Assert.Equal("name", person.Properties.Single().Name);
            // greet, assigned through this, is counted as a method and not as a second property.
            Assert.Equal("greet", person.Methods.Single().Name);
            var cfg = doc.Objects.Single();
            Assert.Equal("cfg", cfg.Name);
            Assert.Equal("name", cfg.Properties.Single().Name);
            Assert.Equal("run", cfg.Methods.Single().Name);
            Assert.Same(doc, person.Document);
            Assert.Equal(Source.Length, doc.EndOffset);
            // The hash depends only on the text: the same source gives the same hash, and one
            // trailing space changes it.
            Assert.Equal(doc.ContentHash, JsParser.Parse(Source).ContentHash);
            Assert.NotEqual(doc.ContentHash, JsParser.Parse(Source + " ").ContentHash);
            Assert.Empty(JsParser.Parse("").Variables);
            // Commas inside a call's arguments or an array literal do not start new declarations;
            // only a, b, c and d do.
            Assert.Equal(new[] { "a", "b", "c", "d" }, JsParser.Parse("var a = 1, b;\nvar c = f(x, [y, z]), d;").Variables.Select(v => v.Name));
            // The do-while body must not end w early: k belongs to w, and after stays outside it.
            var loop = JsParser.Parse("function w() { do { g(); } while (x); var k = 1; }\nvar after = 1;");
            Assert.Equal("k", loop.Functions.Single().Variables.Single().Name);
            // Every prefix of the source, from empty to one character short, must parse without
            // throwing.
            for (var n = 0; n < Source.Length; n++)
            {
                JsParser.Parse(Source.Substring(0, n));
            }
        }

        [Fact]
        public void LexerKeepsOperatorsStringsAndOffsetsAndDropsComments()
        {
            // The escaped quote stays inside the string lexeme, and both comment kinds are left
            // out of the nodes.
            var source = "a === 'it\\'s' /* c */ += b // d\nx";
            var list = Lexer.Tokenize(source);
            var tokens = list.Tokens;
            Assert.Equal(new[] { "a", "===", "'it\\'s'", "+=", "b", "x" },
                JsParser.BuildAst(list).Nodes.Select(n => n.Value));
            var str = tokens.Single(t => t.Value.StartsWith("'"));
            Assert.Equal(source.IndexOf('\''), str.StartOffset);
            // EndOffset is exclusive: the string ends at the space just before the block comment.
            Assert.Equal(source.IndexOf(" /*"), str.EndOffset);
            Assert.Equal(TokenType.Comment, tokens.Single(t => t.Value == "// d").Type);
            Assert.Equal(TokenType.LineTerminator, tokens.Single(t => t.Value == "\n").Type);
        }
    }
}

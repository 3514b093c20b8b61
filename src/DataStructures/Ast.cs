using System.Collections.Generic;
namespace JSParser.DataStructures
{
    // An Ast represents the Abstract Syntax Tree
    // The AST is a data structure that represents the structure of the Javascript
    // in an abstract way, full of only "important" (non-whitespace/punctuator) nodes
    internal class Ast
    {
        /// <summary>
        /// Nodes are kept in source order; the list is handed out directly, so callers can change
        /// it.
        /// </summary>
        private readonly List<Node> _nodes;

        public Ast()
        {
            _nodes = new List<Node>();
        }

        public List<Node> Nodes
        {
            get { return _nodes; }
        }
    }
}

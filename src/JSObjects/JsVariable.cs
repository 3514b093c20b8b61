using System;

namespace JSParser.JSObjects
{
    /// <summary>
    /// A declared or assigned name; its Value holds what was assigned to it, if known.
    /// </summary>
    public class JsVariable : JsFunction
    {
        private string assignmentPath = String.Empty;

        public JsVariable(string name) : base(name)
        {
        }

        /// <summary>
        /// True when the variable was declared with the var keyword.
        /// </summary>
        public bool Local { get; set; }

        /// <summary>
        /// The dotted or called right-hand side of the assignment, for example "a.b()".
        /// </summary>
        public string AssignmentPath
        {
            get { return assignmentPath; }
            set { assignmentPath = value; }
        }
    }
}

/*
 * Serves as the base for named parse tokens, exposing a name that reads as empty instead of null.
 */
using System;

namespace JSParser.JSObjects
{
    public abstract class JsToken
    {
        protected string _name = String.Empty;

        public string Name
        {
            get
            {
                // Setting Name to null is allowed, but reading it yields an empty string.
                if (_name == null)
                    return String.Empty;
                else
                    return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Unnamed and empty-named tokens both print the same placeholder text.
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(Name))
                return "Unnamed token";
            else
                return Name;
        }
    }
}

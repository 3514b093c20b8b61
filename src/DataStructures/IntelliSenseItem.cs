/*
 * Holds one completion entry: a name, its kind and the parameter names of a function. All three
 * are set only by the constructors.
 */
namespace JSParser.DataStructures
{
    /// <summary>
    /// One completion entry; Parameters holds a function's parameter names.
    /// </summary>
    public class IntelliSenseItem
    {
        /// <summary>
        /// Passes an empty array, so an entry built this way has zero Parameters rather than null.
        /// </summary>
        public IntelliSenseItem(string name, IntelliSenseItemType type) : this(name, type, new string[0])
        {
        }

        public IntelliSenseItem(string name, IntelliSenseItemType type, string[] parameters)
        {
            Name = name;
            Type = type;
            Parameters = parameters;
        }

        public string Name { get; private set; }
        public IntelliSenseItemType Type { get; private set; }
        public string[] Parameters { get; private set; }
    }
}

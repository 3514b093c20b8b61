namespace JSParser.JSObjects
{
    /// <summary>
    /// Stands for new X() where no class X is known yet; ClassName keeps X.
    /// </summary>
    public class MissingClassObject : JsObject
    {
        public MissingClassObject(string name) : base(name)
        {
            ClassName = name;
        }

        public string ClassName { get; set; }
    }
}

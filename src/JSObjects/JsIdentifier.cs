/*
 * Holds one named JavaScript identifier together with its source offsets, the JsFunction bound to
 * it, its JsDoc and its documentation text. Identifiers sort by Name, and only the IsHidden
 * property reports its changes to PropertyChanged listeners.
 */
using System;
using System.ComponentModel;

namespace JSParser.JSObjects
{
    public class JsIdentifier : JsToken, IComparable, INotifyPropertyChanged
    {
        /// <summary>
        /// Both offsets start at -1 until a caller assigns them, and the setters store any value
        /// without checking it against the other offset.
        /// </summary>
        private int startOffset = -1;
        private int endOffset = -1;
        private JsFunction _value;
        private JsDoc document;
        /// <summary>
        /// The text fields start as empty strings, so their getters return "" rather than null
        /// unless a caller assigns null.
        /// </summary>
        private string description = String.Empty;
        private string documentationUrl = String.Empty;
        private string version = String.Empty;
        private bool isHidden;

        public JsIdentifier(String name) {
            this.Name = name;
        }

        public int StartOffset
        {
            get
            {
                return startOffset; 
            }
            set
            {
                startOffset = value;
            }
        }

        public int EndOffset
        {
            get
            {
                return endOffset;
            }
            set
            {
                endOffset = value;
            }
        }

        public JsFunction Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public int CompareTo(object obj)
        {
            // A null argument also fails this test and throws, so only JsIdentifier instances
            // compare. The order comes from the string comparison of the two names, so "alpha"
            // sorts before "beta".
            if (obj is JsIdentifier)
            {
                return Name.CompareTo((obj as JsIdentifier).Name);
            }
            else
            {
                throw new ArgumentException("Object is not a JsIdentifier");
            }
        }

        public JsDoc Document
        {
            get { return document; }
            set { document = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string DocumentationUrl
        {
            get { return documentationUrl; }
            set { documentationUrl = value; }
        }

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public bool IsHidden
        {
            get { return isHidden; }
            set
            {
                // Setting the current value again raises no event, so assigning true twice
                // notifies only once.
                if (value != isHidden)
                {
                    isHidden = value;
                    NotifyPropertyChanged("IsHidden");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            // The event is null while it has no subscribers, and this check skips the call in that
            // case.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion
    }
}

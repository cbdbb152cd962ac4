using System;

namespace OSLoader
{
    /// <summary>
    /// Attaches a text value to an enumeration member
    /// </summary>
    public class EnumTextValue : Attribute
    {
        #region constructors

        /// <summary>
        /// To construct enumeration text value.
        /// </summary>
        /// <param name="strValue">Text value on which attribute is to be used. </param>
        public EnumTextValue(string strValue)
        {
            // The text is the short tag shown for a level, such as "ERR".
            Value = strValue;
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Gets text value.
        /// </summary>
        public string Value
        {
            get;
            private set;
        }

        #endregion properties
    }
}

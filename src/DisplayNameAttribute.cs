using System;
using System.Linq;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// The Display Name attribute.
    /// Attaches a display name to a field or other target.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DisplayNameAttribute : Attribute
    {
        readonly string m_DisplayName;

        /// <summary>
        /// The DisplayName property represents the display name value.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }

        /// <summary>
        /// Static Method to get value
        /// </summary>
        /// <param name="fieldName">fieldName</param>
        /// <param name="type">type</param>
        /// <returns>Display Name</returns>
        public static string GetDisplayName(string fieldName, Type type)
        {
            // A null fieldName throws here, while an empty one falls through and returns an empty
            // string.
            if (fieldName == null)
            {
                throw new ArgumentNullException("fieldName");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            string displayName = string.Empty;

            if (!string.IsNullOrEmpty(fieldName))
            {
                // GetField finds only public fields. A name that does not match any of them
                // returns null, and the next line then throws NullReferenceException.
                System.Reflection.FieldInfo info = type.GetField(fieldName);
                object[] attributes = info.GetCustomAttributes(typeof(DisplayNameAttribute), false);

                // Fields without the attribute give an empty string. When there are several
                // attributes only the first is used, and inherited ones are ignored.
                if ((attributes != null) && (attributes.Length > 0))
                {
                    DisplayNameAttribute attribute = (DisplayNameAttribute)attributes[0];
                    displayName = attribute.DisplayName;
                }
            }

            return displayName;
        }

        /// <summary>
        /// The constructor is called when the attribute is set.
        /// </summary>
        /// <param name="displayName">display name</param>
        public DisplayNameAttribute(string displayName)
        {
            m_DisplayName = displayName;
        }
    }
}

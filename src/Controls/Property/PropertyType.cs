using System;
using System.Web;
using System.Web.UI;

namespace Norvano.VW.RT.Web.Controls.Property
{
    /// <summary>
    /// Actual class where tbe property type values are stored
    /// </summary>
    [Serializable]
    sealed class PropertyType
    {
        internal PropertyNames Name { get; set; }
        /// <summary>
        /// To store the shortname given for the property
        /// </summary>
        internal string ShortName { get; set; }
        /// <summary>
        /// Value of the property
        /// </summary>
        internal string Value { get; set; }
        /// <summary>
        /// To know whether the property value has been changed / has been set
        /// </summary>
        internal bool Rendered { get; set; }
        /// <summary>
        /// To understand whether the property is set by developer or designer
        /// </summary>
        internal PropertySetter Setter { get; set; }

        /// <summary>
        /// Nothing here checks the arguments, so a null value or short name is kept as given.
        /// </summary>
        internal PropertyType(PropertySetter setter, PropertyNames propertyName, string shortName, string value)
        {
            Setter = setter;
            Name = propertyName;
            Value = value;
            ShortName = shortName;
            // Every new value starts out as not yet rendered, whichever setter supplied it; the
            // setter and short name are stored exactly as passed.
            Rendered = false;
        }
    }
}

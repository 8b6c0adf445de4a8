namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
    using System;
    using Norvano.VW.RT.Web.Controls;

    /// <summary>
    /// Class TabControlStatement. Used to build a control statement,which represents how a tab behaves
    /// </summary>
    public sealed class TabControlStatement : ITabControlStatement
    {
        /// <summary>
        /// The _property name
        /// </summary>
        PropertyNames _propertyName = PropertyNames.None;

        /// <summary>
        /// The _property value
        /// </summary>
        String _propertyValue = string.Empty;

        /// <summary>
        /// Gets the name of the tab.
        /// </summary>
        /// <value>The name of the tab.</value>
        public String TabName { get; set; }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public PropertyNames PropertyName
        {
            get
            {
                return _propertyName;
            }
        }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        /// <value>The property value.</value>
        public string PropertyValue
        {
            get
            {
                return _propertyValue;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TabControlStatement"/> class.
        /// </summary>
        public TabControlStatement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TabControlStatement"/> class.
        /// </summary>
        /// <param name="tabName">Name of the tab.</param>
        public TabControlStatement(String tabName)
        {
            TabName = tabName;
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        public void SetProperty(PropertyNames propertyName, String propertyValue)
        {
            // Only one property is held at a time; setting a new one replaces the previous pair.
            _propertyName = propertyName;
            _propertyValue = propertyValue;
        }

        /// <summary>
        /// Resets the property.
        /// </summary>
        public void ResetProperty()
        {
            // Returns the statement to the same empty state that a new instance starts in.
            _propertyName = PropertyNames.None;
            _propertyValue = string.Empty;
        }
    }
}

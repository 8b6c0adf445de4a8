/*
 * Records the name of a target layout control together with at most one property name and value
 * pair. SetProperty replaces the pair as a whole, and ResetProperty returns it to None and an
 * empty string.
 */
using Norvano.VW.RT.Web.Controls;

namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
    public sealed class LayoutControlStatement : ILayoutControlStatement
    {
        /// <summary>Name of the layout control in which a control has to be assigned.</summary>
        public string ControlName
        {
            get;
            set;
        }
        public PropertyNames PropertyName
        {
            get { return _propertyName; }
        }
        public string PropertyValue
        {
            get { return _propertyValue; }
        }

        private PropertyNames _propertyName = PropertyNames.None;
        private string _propertyValue = string.Empty;
        /// <summary>
        /// Leaves ControlName null until it is set.
        /// </summary>
        public LayoutControlStatement()
        {
        }
        public LayoutControlStatement(string laoutControlName)
        {
            ControlName = laoutControlName;
        }
        /// <summary>
        /// A second call overwrites the earlier pair; neither argument is checked, so a null value
        /// is stored as given.
        /// </summary>
        public void SetProperty(PropertyNames propertyName, string propertyValue)
        {
            _propertyName = propertyName;
            _propertyValue = propertyValue;
        }
        public void ResetProperty()
        {
            _propertyName = PropertyNames.None;
            _propertyValue = string.Empty;
        }
    }
}

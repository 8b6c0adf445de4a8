/*
 * Records one change a rule set makes to a control: the control and view it targets, a property
 * with its type and value, and optionally an assignment given as a left-hand view name and a
 * right-hand expression. The view name and the left-hand view fall back to the control name when
 * no specific one has been set. The reset methods clear the property and view parts so one
 * instance can be reused.
 */
using System;
using Norvano.VW.RT.Web.Controls;

namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
    /// <summary>
    /// To hold the Property Change Information for a given control, due to Execution of a Rule Set.
    /// </summary>
    public sealed class ControlStatement : IControlStatement
    {
        #region Private Members
        private String _viewName = String.Empty;
        private PropertyNames _propertyName = PropertyNames.None;
        private Core.DIPropertyType _propertyType;
        private String _propertyValue = String.Empty;
        private String _lhsViewName = String.Empty;
        private String _rhsExpression = String.Empty;
        #endregion

        #region IControlStatement Interface Implementation
        public String ControlName { get; set; }

        public Core.iRuleControlType ControlType { get; set; }

        /// <summary>
        /// Falls back to ControlName when no view was set or after ResetViewInfo; with the
        /// parameterless constructor and no ControlName assigned, this is null.
        /// </summary>
        public String ViewName
        {
            get
            {
                if (!String.IsNullOrEmpty(_viewName))
                {
                    return _viewName;
                }
                else
                {
                    return ControlName;
                }
            }
        }

        public Core.DIPropertyType PropertyType
        {
            get
            {
                return _propertyType;
            }
        }

        public PropertyNames PropertyName
        {
            get
            {
                return _propertyName;
            }
        }

        public String PropertyValue
        {
            get
            {
                return _propertyValue;
            }
        }

        /// <summary>
        /// Same fallback as ViewName: an empty or unset left-hand view name yields ControlName.
        /// </summary>
        public String LHSViewName
        {
            get
            {
                if (!String.IsNullOrEmpty(_lhsViewName))
                {
                    return _lhsViewName;
                }
                else
                {
                    return ControlName;
                }
            }
            private set
            {
                _lhsViewName = value;
            }
        }

        public String RHSExpression
        {
            get
            {
                return _rhsExpression;
            }
            private set
            {
                _rhsExpression = value;
            }
        }


        #endregion

        #region Public Constructors

        /// <summary>
        /// ControlName and ControlType stay unset until assigned through their properties.
        /// </summary>
        public ControlStatement()
        {
        }

        public ControlStatement(String controlName, Core.iRuleControlType controlType)
        {
            ControlName = controlName;
            ControlType = controlType;
        }

        #endregion

        #region Public Methods

        public void SetViewInfo(String viewName)
        {
            _viewName = viewName;
        }

        public void ResetViewInfo()
        {
            _viewName = String.Empty;
        }

        /// <summary>
        /// Replaces any earlier property, so only the latest call is kept.
        /// </summary>
        public void SetProperty(Norvano.VW.RT.Web.Controls.PropertyNames propertyName, Core.DIPropertyType propertyType, String propertyValue)
        {
            _propertyName = propertyName;
            _propertyType = propertyType;
            _propertyValue = propertyValue;
        }

        /// <summary>
        /// Sets the name back to None and the value to empty; the property type keeps its last
        /// value.
        /// </summary>
        public void ResetProperty()
        {
            _propertyName = PropertyNames.None;
            _propertyValue = String.Empty;
        }

        /// <summary>
        /// Clears the property and view parts; the left-hand view and right-hand expression from
        /// SetValueInfo are not reset.
        /// </summary>
        public void ResetAll()
        {
            ResetProperty();
            ResetViewInfo();
        }

        /// <summary>
        /// Passing an empty lhsViewName makes LHSViewName fall back to ControlName.
        /// </summary>
        public void SetValueInfo(String lhsViewName, String rhsExpression)
        {
            LHSViewName = lhsViewName;
            RHSExpression = rhsExpression;
        }

        #endregion
    }
}

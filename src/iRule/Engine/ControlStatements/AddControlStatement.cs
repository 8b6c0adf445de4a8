/*
 * Declares the statement shapes the rule engine works with. A control statement names a control
 * and its iRuleControlType. It then holds a view, a property setting (PropertyNames,
 * DIPropertyType, value), or a value assignment of a right-hand expression to a left-hand view,
 * each with its own reset. Tab and layout statements carry only a property name and value. A
 * separate TemplateType is declared here as well, distinct from the one in Norvano.VW.RT.Web.Core.
 */
using System;

using Norvano.VW.RT.Web.Core;

namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
    public enum ControlDataType
    {
        boolean,
        /// <summary>
        /// The @ prefix lets the C# keywords double, long and char serve as member names.
        /// </summary>
        @double,
        @long,
        integer,
        @char,
        date,
        time,
        datetime,
        numeric,
        enumerated
    }

    public enum ControlInstance
    {
        Single,
        Multiple
    }

    /// <summary>
    /// Pairs a raw string value with its ControlDataType; as a struct it is copied by value.
    /// </summary>
    public struct ControlData
    {
        public String Value;
        public ControlDataType Datatype;
    }
    public interface IControlStatement
    {
        String ControlName { get; set; }
        iRuleControlType ControlType { get; set; }

        String ViewName { get; }
        DIPropertyType PropertyType { get; }
        Norvano.VW.RT.Web.Controls.PropertyNames PropertyName { get; }
        String PropertyValue { get; }
        void SetViewInfo(String viewName);
        void ResetViewInfo();
        void SetProperty(Norvano.VW.RT.Web.Controls.PropertyNames propertyName, DIPropertyType propertyType,
                        String propertyValue);
        void ResetProperty();

        void ResetAll();

        string LHSViewName { get; }
        string RHSExpression { get; }
        void SetValueInfo(string lhsViewName, string RHSExpression);
    }
}

namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{

    public interface ITabControlStatement
    {
        
        String   TabName     { get; set;}

        Norvano.VW.RT.Web.Controls.PropertyNames PropertyName    { get;}
        String PropertyValue   { get; }
        void SetProperty(Norvano.VW.RT.Web.Controls.PropertyNames propertyName, String propertyValue);
        void ResetProperty();
        
    }
    public interface ILayoutControlStatement
    {

        String   ControlName     { get; set;}

        Norvano.VW.RT.Web.Controls.PropertyNames PropertyName    { get;}
        String PropertyValue   { get; }
        void SetProperty(Norvano.VW.RT.Web.Controls.PropertyNames propertyName,  String propertyValue);
        void ResetProperty();
        
    }
}
namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
   
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly.
    /// </summary>
    interface IStatement
    {
        StatementType StatementType { get; set; }
    }
}
namespace Norvano.VW.RT.Web.iRule.Engine.ControlStatements
{
    /// <summary>
    /// Norvano.VW.RT.Web.Core also defines a TemplateType, so code that imports both namespaces
    /// must qualify the name to avoid ambiguity.
    /// </summary>
    public enum TemplateType
    {
        SystemState,
        EnterprisePersonalization,
        ApplicationState,
        ApplicationExtnState,
        UserPersonalization,
        UserDefaults
    }
}

/*
 * Has the same shape as the service executor, but for task callouts. A context names the
 * component, activity, ILBO and callout method. Segments and data item bindings to control views
 * or to control, layout or tab properties are then set, and ExecuteCalloutService runs the callout
 * and returns a bool. Unlike IServiceExecutor, it has no variable or key sources and no
 * asynchronous form.
 */
using System;
using Norvano.VW.RT.Web.Controls;

namespace Norvano.VW.RT.Web.Core
{
    public interface ITaskCalloutExecutor
    {
        void SetCalloutContext(string componentName, string activityName, string ilboCode, string calloutMethodName);
        void SetCalloutSegment(string segmentName, string sequenceNumber, bool multipleInstance, 
            FlowAttribute flowDirection, bool filling);
        void SetCalloutDataSource(string dataitemName, FlowAttribute flowAttribute, string controlID, string viewName);
        void SetCalloutDataSource(string dataitemName, FlowAttribute flowAttribute, string controlID,
                                  string viewName, string precisionType);

        void SetCalloutPropertySource(string dataitemName, FlowAttribute flowAttribute,
            String controlID, String viewName, DIPropertyType propertyType, PropertyNames propertyName);

        void SetCalloutLayoutPropertySource(string dataitemName, FlowAttribute flowAttribute,
            String layoutControlID, DIPropertyType propertyType, PropertyNames propertyName);

        void SetCalloutTabPropertySource(string dataitemName, FlowAttribute flowAttribute,
            String tabControlID,  DIPropertyType propertyType, PropertyNames propertyName);
        bool ExecuteCalloutService();
    }
}

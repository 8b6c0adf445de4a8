/*
 * Declares the contract for a control's data model: a set of named views, each registered with
 * visibility, data type, help view and precision, and each holding a string value. The model also
 * carries context data and a property set, and it writes control properties into an XML element
 * chosen by RenderType. Because it extends IDisposable, whoever holds a model is expected to
 * dispose it.
 */
using System;
using System.Xml;
using System.Collections;
using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Property;
using Norvano.VW.RT.Web.Utility;
namespace Norvano.VW.RT.Web.Controls.Data
{
    public interface IDataModel : IDisposable
    {
        bool Updatable { get; }
        bool Renderable { get; }
        bool Initializable { get; }
        bool ReRenderable { get; }
        Hashtable ContextData { get; set; }
        Norvano.VW.RT.Web.Controls.Property.PropertySet PropertySet { get; set; }

        void AddViewInfo(String viewName, bool visible,
                String dataType, String helpView, String precisionValue);
        ViewInfo GetViewInfo();
        ViewInfo GetViewInfo(String viewName);
        String GetDataType(String viewName);
        bool IsViewExists(String viewName);
        void SetViewData(String value);
        void SetViewData(String viewName, String value);
        String GetVisibleViewData();
        String GetViewData(String viewName);
        String GetPrecision(String viewName);
        void SetControlProperty(PropertySetter setterType, PropertyNames propertyName,String value);
        void AddControlPropertiesToXml(XmlElement xmlElement, RenderType renderType);
        void ClearData();
        void ClearAll();
    }
}

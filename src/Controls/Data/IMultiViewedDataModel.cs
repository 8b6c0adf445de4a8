/*
 * Exposes a model's views as a dictionary keyed by view name, with per-view column defaults, a
 * ViewType and linked view, and column properties set through a PropertySetter.
 */
using System;
using System.Collections.Generic;
using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Property;
using Norvano.VW.RT.Web.Utility;
namespace Norvano.VW.RT.Web.Controls.Data
{
    public interface IMultiViewedDataModel
    {
        Dictionary<string, ViewInfo> Views { get; }

        string GetColumnDefault(string viewName);
        void SetViewAttributes(string viewName, ViewType columnType, String linkedView);
        void SetColumnProperty(PropertySetter setter,
                PropertyNames propertyName, String value, String viewName);
    }



}

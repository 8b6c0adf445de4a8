/*
 * Extends the single-value model so that each view also holds list entries and values addressed by
 * a long instance, plus a default per instance, with linked views that can be synchronized from a
 * named view.
 */
using System;
namespace Norvano.VW.RT.Web.Controls.Data
{
    public interface IMultiValuedDataModel : IDataModel , IDisposable
    {
        void SetListData(string viewName, long instance, string listValue);
        string GetListData(string viewName, long instance);
        long GetNumberOfListData(string viewName);
        void SetViewData(long instance, string viewName, string value);
        string GetViewData(long instance, string viewName);
        string GetDefaultViewData(long instance, String viewName);
        String[] GetLinkedViewNames(String viewName);
        void SynchronizeLinkedView(String viewName);
        void SynchronizeViews(String basedOnViewName);
        void ClearListData();
        void ClearListData(string viewName);
    }
}

/*
 * Declares the row-based data contract for grids. Rows are addressed by a long instance number,
 * and cells by instance plus view name. Row data also travels as RowInstanceData objects, which
 * can be added, fetched, tested for membership and sorted with a comparer the caller supplies.
 * Selection, mode flags and a separate collection of deleted instances are kept per instance.
 * Column, row and cell properties are written into XML elements per RenderType. IGridDataModel
 * adds reading and replacing the whole row list as cloned RowInstanceData.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Core;
using Norvano.VW.RT.Web.Controls.Property;

namespace Norvano.VW.RT.Web.Controls.Data
{
    public interface IMultiInstanceDataModel
    {
        void SetDefaultValue(String viewName, string value, bool overwritable);
        String GetDefaultValue(String viewName);
        bool GetOverwriteFlag(String viewName);
        void SetColumnProperties(String viewName, String columnType, String linkedView);

        /// <summary>
        /// A row can be added from a bare instance number or from a RowInstanceData, which is the
        /// type GetInstanceData returns.
        /// </summary>
        void AddNewInstance(long instance);
        void AddNewInstance(RowInstanceData rowInstance);

        ViewData GetCellViewData(long instance, String viewName);
        string GetViewData(RowInstanceData rowInstance, String viewName);
        string GetViewData(long instance, String viewName);
        /// <summary>
        /// Int64 and long are the same C# type, so instance parameters mean the same thing
        /// whichever spelling a member uses.
        /// </summary>
        void SetViewData(Int64 instance, string viewName, string value);

        bool Contains(long instance);

        void SelectRow(long instance, bool selected);
        bool IsRowSelected(long instance);
        bool IsRowUpdatable(long instance);
        bool IsCellUpdatable(long instance, string viewName);

        void DeleteSelectedInstance(Int64 instance);
        /// <summary>
        /// Deleted rows form their own collection, with their own view data and mode flags; this
        /// overload records an instance together with a separate actual instance number.
        /// </summary>
        void AddNewDeletedInstance(long instance, long actualInstance);
        void AddDeletedInstance(Int64 instance);
        void SetDelInsViewData(Int64 instance, string viewName, string viewValue);
        void ClearDeletedInstances();
        Int64 GetNumDeletedInst();
        string GetDelInstViewData(Int64 instance, string viewName);
        string GetDelInstModeFlag(Int64 instance);
        void SetDelInstModeFlag(Int64 instance, string value);

        IEnumerable<long> GetSelectedRowIndices();
        long GetNumSelectedRows();
        long GetNthSelectedRow(long selectedInstance);
        void SortData(IComparer<RowInstanceData> comparer);

        String GetModeFlag(Int64 instance);
        void SetModeFlag(Int64 instance, string value);
        Int64 GetTotalNoOfInstances();
        Int64 GetNoOfInstances();

        void ClearRowSelection();
        void SetRowProperty(PropertySetter setter, PropertyNames propertyName, String value, long instance);
        void SetCellProperty(PropertySetter setter, PropertyNames propertyName, String value,  String viewName, long instance);
        void AddColumnPropertiesToXml(ViewInfo viewInfo, XmlElement xmlElement, RenderType renderType);
        void AddRowPropertiesToXml(long instance, XmlElement xmlElement, RenderType renderType);
        void AddCellPropertiesToXml(String viewName, long instance, XmlElement xmlElement, RenderType renderType);
        void RemoveRowInstance();
        /// <summary>
        /// Use this to clone an instance for conditional data binding rule.
        /// </summary>
        RowInstanceData GetInstanceData(long instance);
        bool Contains(RowInstanceData instanceData);
    }

    /// <summary>
    /// Layers whole-list access on top of the per-instance members, exchanging rows as a List of
    /// RowInstanceData.
    /// </summary>
    public interface IGridDataModel : IMultiInstanceDataModel
    {
        List<RowInstanceData> GetClonedInstanceDataList();
        void SetClonedInstanceDataList(List<RowInstanceData> ridList);
    }
}

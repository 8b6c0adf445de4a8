namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// Description:      Enumerator to indicate whether complete data needs to rendered or just changed data.
    // ChangeHistory:    314 - Unified render type for forms and grids
    ///                   376 - Added new render type for getting Chart FusionXML 
    /// </summary>
    public enum RenderType
    {
        /// <summary>
        /// renderNone is -1, so it falls outside the zero-based values.
        /// </summary>
        renderNone     = -1,
        renderComplete = 0,
        renderModified = 1,
        /// <summary>
        /// The export and pivot values ask for data in other shapes, not as a complete or
        /// changed-only render.
        /// </summary>
        renderForExport = 2,
        renderListItems = 3,
        renderPivotData = 4,
        /// <summary>
        /// The names the controls use for a full render: the same value as renderComplete,
        /// which is what every caller passes.
        /// </summary>
        renderAll = renderComplete,
        renderFull = renderComplete,
        renderInit = renderComplete,
        renderInitial = renderComplete,
    }
}

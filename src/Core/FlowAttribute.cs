namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// The direction of a data item relative to the screen.
    /// </summary>
    public enum FlowAttribute
    {
        flowIn,
        flowOut,
        flowInOut
    }
}

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// The direction of a data item relative to the screen.
    /// </summary>
    public enum FlowAttribute
    {
        flowIn,
        flowOut,
        flowInOut,

        // The names the screen code uses: for a service segment (Input, Output, Both) and for a
        // link's subscription (None: into the child only, TwoWay, Transfer: back to the parent).
        Input = flowIn,
        Output = flowOut,
        Both = flowInOut,
        None = flowIn,
        TwoWay = flowInOut,
        Transfer = flowOut
    }
}

using System;
using System.Collections;

namespace Norvano.VW.RT.Web.Core
{
    /// <summary>
    /// <b>Summary:</b> used to hold subscribe link info.
    /// </summary>
    [Serializable]
    public sealed class CSubscribeLinkInfo
    {
        public string m_bstParentActivity;
        public string m_bstParentILBO;
        public string m_bstLinkID;
        /// <summary>
        /// Created with an empty table so subscribe data can be added without a null check first.
        /// </summary>
        public Hashtable m_mapSubscribeData = new Hashtable();
    }
}

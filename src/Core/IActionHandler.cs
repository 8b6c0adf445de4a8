/*
 * Processes a ReqParams request into an XmlDocument, either directly or through Begin/End, where
 * EndProcessRequest takes the IAsyncResult that Begin returned.
 */
using System;
using System.Xml;

namespace Norvano.VW.RT.Web.Core
{
    public interface IActionHandler
    {
        IAsyncResult BeginProcessRequest(ReqParams reqParams, AsyncCallback cb, Object state);
        XmlDocument EndProcessRequest(IAsyncResult ar);
        XmlDocument ProcessRTRequest(ReqParams reqParams);
        void DisposeSession();
    }
}

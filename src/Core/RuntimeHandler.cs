/*
 * Serves every runtime request through a single handler that dispatches on the op query value.
 * State lives in the SessionManager kept in session, so every request after the first reuses the
 * same manager, its context values and its list of permitted activities. SignIn fills that state,
 * ListActivities reads it back, and Process and ExchangeGrid need the user to be signed in.
 * Answers are XML written to the response, except an export, which streams the workbook itself.
 */
namespace Norvano.VW.RT.Web.Core
{
    #region Using Directives

    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Web;
    using System.Web.SessionState;
    using System.Xml;
    using com.norvano.vw.config;
    using Norvano.VW.RT.Communicator;
    using Norvano.VW.RT.Web.Controls;
    using Norvano.VW.RT.Web.Core.DataTransformation;

    #endregion

    /// <summary>
    /// The web entry of the runtime, registered in web.config as rt.ashx. Per browser session it
    /// creates the SessionManager and keeps it as Session["SessionManager"]; per request it builds
    /// ReqParams from the query string (the &lt;trqi&gt; document is the request body), hands it to
    /// the SessionManager and writes its &lt;trpi&gt; answer. op=login signs in through the sign-in
    /// service, op=activities lists the activities the signed-in user may open.
    /// </summary>
    public sealed class RuntimeHandler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// The user's display formats, set with the signed-in context.
        /// </summary>
        private static readonly string[,] _userFormats =
        {
            { "SCT_DATEFORMAT", "d/m/y" }, { "SCT_DATEDAYSTYLE", "dd" }, { "SCT_DATEMONSTYLE", "mm" },
            { "SCT_DATEYEARSTYLE", "yyyy" }, { "SCT_DATESEP", "/" }, { "SCT_TIMEFMT", "hh:mm:ss" },
            { "SCT_TIMESEP", ":" }, { "SCT_TIMEHRSTYLE", "hh" }, { "SCT_TIMEMINSTYLE", "mm" },
            { "SCT_TIMESECSTYLE", "ss" }, { "SCT_TIMESYMBOL_AM", "AM" }, { "SCT_TIMESYMBOL_PM", "PM" },
            { "SCT_NUMDECSEP", "." }, { "SCT_NUMFORMAT", "#,###.##" }, { "SCT_NUMSYMBOL", "," },
            { "SCT_NUMNEGFORMAT", "-" }, { "SCT_FDOW", "1" }
        };

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request; the handler keeps
        /// no instance state, so nothing depends on reuse.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // A missing value, or one that is not a SessionManager, counts as a new session; the
            // manager is created once and every later request of that session reuses it.
            SessionManager sessionManager = context.Session["SessionManager"] as SessionManager;
            if (sessionManager == null)
            {
                sessionManager = new SessionManager();
                context.Session["SessionManager"] = sessionManager;
                // Called only for a newly created manager; SignIn later reads the segmentation
                // name from it into SCT_SEGMENT_ID.
                sessionManager.InitializeDeploymentationSegmentation();
            }

            NameValueCollection request = context.Request.QueryString;
            string op = request["op"];
            // Only login and activities are served without a signed-in user; any other op,
            // including a missing one, gets 403.
            if (op != "login" && op != "activities" && !sessionManager.IsUserAuthenticated())
                throw new HttpException(403, "Sign in first.");
            XmlDocument answer;
            switch (op)
            {
                case "login":
                    answer = SignIn(sessionManager, request["user"], request["password"]);
                    break;
                case "activities":
                    answer = ListActivities(sessionManager);
                    break;
                case "export":
                case "import":
                    // A null answer means ExchangeGrid has already written the workbook to the
                    // response, so no XML may follow it.
                    if ((answer = ExchangeGrid(sessionManager, context)) == null)
                        return;
                    break;
                default:
                    answer = Process(sessionManager, request, context.Request.InputStream);
                    break;
            }

            context.Response.ContentType = "text/xml";
            answer.Save(context.Response.Output);
        }

        private static XmlDocument Process(SessionManager sessionManager, NameValueCollection request, Stream body)
        {
            XmlDocument taskRequest = new XmlDocument();
            string xml = new StreamReader(body).ReadToEnd();
            // An empty body becomes an empty trqi request, so LoadXml never receives an empty
            // string; a malformed body still throws XmlException.
            taskRequest.LoadXml(string.IsNullOrEmpty(xml) ? "<trqi/>" : xml);

            int extendedActivityType, timeout;
            // TryParse leaves 0 when type or timeout is missing or is not an integer, so
            // timeout=abc gives 0.
            int.TryParse(request["type"], out extendedActivityType);
            int.TryParse(request["timeout"], out timeout);
            ReqParams reqParams = new ReqParams(request["comp"] ?? string.Empty, request["act"] ?? string.Empty,
                request["ilbo"] ?? string.Empty, request["tab"] ?? string.Empty, extendedActivityType,
                request["event"] ?? string.Empty, timeout, taskRequest, request["window"] ?? "DEFAULT");
            reqParams.ControlName = request["control"] ?? string.Empty;
            reqParams.ViewName = request["view"] ?? string.Empty;
            reqParams.EventDetails = request["details"] ?? string.Empty;
            // Unlike the other values, role and ou stay null when absent instead of becoming empty
            // strings.
            reqParams.RoleName = request["role"];
            reqParams.OuID = request["ou"];
            // A custom launch takes its plug-in from the session under "details": the plug-in
            // assembly of that name, type "<details>.CustomLaunch".
            if (reqParams.EventName == "tskstdcustomlaunch")
                HttpContext.Current.Session[reqParams.EventDetails] = Activator.CreateInstance(reqParams.EventDetails, reqParams.EventDetails + ".CustomLaunch").Unwrap();

            // Closing a window and tsksys events run synchronously. Every other event goes through
            // the asynchronous Begin/End pair, but this thread waits on the handle, so the request
            // still completes before the answer is written.
            if (reqParams.EventName == "tskstdclosewindow" || reqParams.EventName.StartsWith("tsksys"))
                return sessionManager.ProcessRTRequest(reqParams);

            IAsyncResult ar = sessionManager.BeginProcessRequest(reqParams, null, null);
            ar.AsyncWaitHandle.WaitOne();
            return sessionManager.EndProcessRequest(ar);
        }

        /// <summary>
        /// op=export writes the grid named by control as an .xlsm built from ~/Template/GridExportD1.xlsm
        /// (the body is &lt;trqi&gt;&lt;vi df="true|false"&gt; with a &lt;vw n c w dt/&gt; per column the
        /// client shows) and answers null; op=import reads the .xlsm posted as the body into the grid
        /// and answers &lt;import ok msg&gt; holding the grid. With appSettings ExpImpAuthentication "1"
        /// each needs the screen's grid export (first) or import (second) flag from the server.
        /// </summary>
        private static XmlDocument ExchangeGrid(SessionManager sessionManager, HttpContext context)
        {
            NameValueCollection request = context.Request.QueryString;
            bool export = request["op"] == "export";
            // The screen object is looked up by act and ilbo in the session's object broker. The
            // control is then fetched by name and cast to a grid, which throws
            // InvalidCastException if the control is not a grid.
            IILBO ilbo = sessionManager.GetObjectBroker().GetScreenObject(request["act"], request["ilbo"]);
            IGridControl grid = (IGridControl)ilbo.GetControl(request["control"]);
            // The permission check runs only when ExpImpAuthentication is exactly "1"; because &&
            // short-circuits, the security service is not called otherwise. The returned flags are
            // read by position, so "YN" permits export but not import.
            if (new Cwebconfig().GetAppSettings("ExpImpAuthentication") == "1" && ((ISecurityBroker)new ServiceExecutor()).IsILBOGridImpExpAuthorized(
                (string)ilbo.GetContextValue("ICT_COMPONENTNAME"), request["act"], request["ilbo"], (string)ilbo.GetContextValue("ICT_LAUNCHINGOU"), request["control"])[export ? 0 : 1] != 'Y')
                throw new HttpException(403, (export ? "Export" : "Import") + " of this grid is not permitted.");
            if (export)
            {
                // The content type is set before any bytes are written, so the browser treats the
                // stream as a macro-enabled workbook.
                context.Response.ContentType = "application/vnd.ms-excel.sheet.macroEnabled.12";
                // The using block disposes the exporter after its stream has been copied into the
                // response.
                using (ExportExcel excel = new ExportExcel(request["control"], grid, new StreamReader(context.Request.InputStream).ReadToEnd(), request["act"], request["ilbo"]))
                    excel.TransformData().WriteTo(context.Response.OutputStream);
                return null;
            }
            XmlDocument answer = new XmlDocument();
            XmlElement import = answer.CreateElement("import");
            answer.AppendChild(import);
            string message;
            using (ImportExcel excel = new ImportExcel())
                import.SetAttribute("ok", excel.ImportData(request["control"], context.Request.InputStream, grid, out message) ? "1" : "0");
            import.SetAttribute("msg", message);
            // The grid is rendered into the answer even when the import failed, so the client
            // always receives the grid's current state.
            grid.RenderAsXML(RenderType.renderComplete, import);
            return answer;
        }

        private static XmlDocument SignIn(SessionManager sessionManager, string user, string password)
        {
            SignOnResult signOn = new SignOnService().Authenticate(user, password);
            XmlDocument answer = new XmlDocument();
            XmlElement login = answer.CreateElement("login");
            answer.AppendChild(login);
            login.SetAttribute("ok", signOn.Authenticated ? "1" : "0");
            // On failure only ok="0" and the message are returned, and no context value or
            // permission changes.
            if (!signOn.Authenticated)
            {
                login.SetAttribute("msg", signOn.Message);
                return answer;
            }

            sessionManager.SetContextValue("SCT_LOGINUSER", signOn.UserName);
            sessionManager.SetContextValue("SCT_SESSIONTOKEN", signOn.SessionToken);
            sessionManager.SetContextValue("SCT_LOGINROLE", signOn.Role);
            sessionManager.SetContextValue("SCT_LOGINOU", signOn.OU);
            sessionManager.SetContextValue("SCT_LOGINLANGID", signOn.Language);
            sessionManager.SetContextValue("SCT_LOGINUSEREMAILID", signOn.EmailId);
            sessionManager.SetContextValue("SCT_SECURITYON", "TRUE");
            // Each successful sign-in gets a new lower-case GUID, so a second login in the same
            // session replaces the first id.
            sessionManager.SetContextValue("SCT_REQID", Guid.NewGuid().ToString().ToLower());
            sessionManager.SetContextValue("SCT_SEGMENT_ID", sessionManager.GetDeploymentSegmentationName());
            sessionManager.SetContextValue("SCT_2FACOLLECTION", signOn.SecondFactor);
            sessionManager.SetContextValue("SCT_RECENTACTCOUNT", new Cwebconfig().GetAppSettings("RecentActivityCount"));
            sessionManager.SetContextValue("SCT_RECENTILBOTYPE", string.Empty);
            // GetLength(0) is the row count of the two-column table, 17 here; each row sets the
            // key in column 0 to the default value in column 1.
            for (int i = 0; i < _userFormats.GetLength(0); i++)
                sessionManager.SetContextValue(_userFormats[i, 0], _userFormats[i, 1]);

            ISecurity security = sessionManager.GetSecurityObject();
            // The list is cleared before adding, so signing in again in the same session replaces
            // the permitted activities instead of adding to them.
            security.ClearComponentList();
            foreach (PermittedActivity activity in signOn.Activities)
                security.AddPermittedActivity(activity.ComponentName, activity.ComponentDesc, activity.ActivityName,
                    activity.SequenceNo, activity.ActivityDesc, activity.StartILBOCode, activity.ExtendedActivityType);

            login.SetAttribute("user", signOn.UserName);
            login.SetAttribute("role", signOn.Role);
            login.SetAttribute("ou", signOn.OU);
            return answer;
        }

        private static XmlDocument ListActivities(SessionManager sessionManager)
        {
            XmlDocument answer = new XmlDocument();
            XmlElement list = answer.CreateElement("activities");
            answer.AppendChild(list);
            ISecurity security = sessionManager.GetSecurityObject();
            string componentName, componentDesc, activityName, activityDesc, startILBO;
            long seqNo;
            int extendedType;
            // Components and activities are addressed by 1-based index, and the counts are read
            // again on each loop test.
            for (long c = 1; c <= security.GetNumPermittedComponents(); c++)
            {
                security.GetPermittedComponent(c, out componentName, out componentDesc);
                // Each component becomes one element with one child per permitted activity, in the
                // shape component name desc containing activity name desc ilbo type.
                XmlElement component = answer.CreateElement("component");
                component.SetAttribute("name", componentName);
                component.SetAttribute("desc", componentDesc);
                list.AppendChild(component);
                for (long a = 1; a <= security.GetNumPermittedActivities(componentName); a++)
                {
                    security.GetPermittedActivity(componentName, a, out activityName, out seqNo, out activityDesc, out startILBO, out extendedType);
                    XmlElement activity = answer.CreateElement("activity");
                    activity.SetAttribute("name", activityName);
                    activity.SetAttribute("desc", activityDesc);
                    activity.SetAttribute("ilbo", startILBO);
                    activity.SetAttribute("type", extendedType.ToString());
                    component.AppendChild(activity);
                }
            }
            return answer;
        }
    }
}

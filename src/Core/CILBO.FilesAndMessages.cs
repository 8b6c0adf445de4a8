/*
 * Turns grid column metadata into grid settings, maps data and view enums to lowercase names, and
 * adds the runtime context-switch edit controls. It also queues error messages, builds
 * personalization and state file paths, and reads XML templates from those files. Finally, it
 * fills and renders the language, role and OU combos for context switching. Each method follows
 * one pattern: build a trace string, write it, do the work, and on failure log through
 * LogTraceException and rethrow. LogTraceException queues a severity 5 message through
 * FillMessageObject, which gets the message object from the session on first use and keeps it in
 * _iMessageObj. ContextSwitchInitialize caches the broker data in uiCtxtSwData, and the three
 * combos are built together with that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.IO;
using System.Xml.Linq;
using com.norvano.vw.tp;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.IEDK;
using Norvano.VW.RT.Web.Utility;

namespace Norvano.VW.RT.Web.Core
{
    public partial class CILBO : IAsyncILBO, IILBOControls, IILBO, IContext
    {
        /// <summary>
        /// Reads the column metadata for one grid from _UI by page and control index, then walks
        /// the columns in order. When setProperty is true, each column's view type name and linked
        /// view are pushed to the grid. Checkbox columns always get their on, off and default
        /// values stored as grid context values. Combobox columns get their enumerated values added
        /// as list items. When no metadata comes back, the method only writes an info trace.
        /// </summary>
        private void SetColumnProperties(string controlName, int pageIndex, int controlIndex, bool setProperty)
        {
            // Declared outside the try so the catch can report it; if building the trace text
            // fails, the catch reports an empty string.
            string tracemessage = string.Empty;
            try
            {
                tracemessage = string.Format("SetColumnProperties(controlName=\"{0}\", pageIndex=\"{1}\", controlIndex=\"{2}\",setProperty=\"{3}\")", controlName, pageIndex, controlIndex, setProperty);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                // A null result takes the else branch and only logs; an empty array reaches the
                // loop, which then runs zero times.
                GridColumnAttributes[] arrGCA = _UI.GetColumnDetails(controlName, pageIndex, controlIndex);

                if (arrGCA != null)
                {
                    // Identify the GridControl using the GridControlName
                    IControl objGridControl = GetControl(controlName);

                    int columnsCount = arrGCA.Length;
                    for (int ctr = 0; ctr < columnsCount; ctr++)
                    {
                        // ctr is also passed to GetEnumValues below as the column position, so the
                        // order of arrGCA decides which enum list each column receives.
                        GridColumnAttributes objGridColumnAttributes = arrGCA[ctr];
                        string columnName = objGridColumnAttributes.ViewName;

                        // Setting the Column property
                        if (setProperty == true)
                        {
                            // Identifying the properties required
                            string viewType = GetViewType(objGridColumnAttributes.ViewType);
                            ((IGridControl)objGridControl).SetColumnProperties(columnName, viewType, objGridColumnAttributes.LinkedView);
                        }

                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Updating Grid ControlName:\"{0}\" ColumnName:\"{1}\" ColumnType:\"{2}\"", controlName, columnName, objGridColumnAttributes.ViewType));
                        // Context keys join a fixed prefix and the column name; a column "status"
                        // gets "CCT_ON_STATE_VALUE_status", "CCT_OFF_STATE_VALUE_status" and
                        // "CCT_DEFAULT_VALUE_status". These are written whether or not setProperty
                        // is true.
                        if (objGridColumnAttributes.ViewType == VIEWTYPE.VW_CHECKBOX)
                        {
                            objGridControl.SetContextValue("CCT_ON_STATE_VALUE_" + columnName, objGridColumnAttributes.OnStateValue);
                            objGridControl.SetContextValue("CCT_OFF_STATE_VALUE_" + columnName, objGridColumnAttributes.OffStateValue);
                            objGridControl.SetContextValue("CCT_DEFAULT_VALUE_" + columnName, objGridColumnAttributes.DefaultValue);
                        }
                        else if (objGridColumnAttributes.ViewType == VIEWTYPE.VW_COMBOBOX)
                        {
                            // Enum values are fetched by column name together with the page index,
                            // control index and column position.
                            string[] argEnumValues = _UI.GetEnumValues(columnName, false, pageIndex, controlIndex, ctr);

                            // Setting the List Box values
                            if (argEnumValues != null && argEnumValues.Length > 0)
                            {
                                // List items are numbered from 1; values "A", "B", "C" become
                                // items 1, 2 and 3 of this column. The default value is stored
                                // only when at least one enum value came back.
                                int enumListCtr = 1;
                                foreach (string enumValue in argEnumValues)
                                {
                                    ((IGridControl)objGridControl).AddListItem(columnName, enumListCtr, enumValue);
                                    enumListCtr++;
                                }

                                objGridControl.SetContextValue("CCT_DEFAULT_VALUE_" + columnName, objGridColumnAttributes.DefaultValue);
                            }
                        }
                    }
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Grid ControlName:\"{0}\" Column Metadata deos not found...", controlName));
                }
            }
            catch (Exception ex)
            {
                // LogTraceException writes the error trace and also queues a severity 5 message;
                // the bare throw then passes the original exception on with its stack intact.
                LogTraceException(tracemessage, "CILBO-SCP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Maps a DATATYPE to the lowercase name used for views, e.g. ILB_DATE_TIME gives
        /// "date-time" and ILB_INT gives "integer". Any value not listed throws, and the outer
        /// catch logs it under CILBO-GDT-10 and rethrows.
        /// </summary>
        private string GetDataType(DATATYPE dataType)
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = string.Format("GetDataType(dataType=\"{0}\")", dataType.ToString());
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                string strdataType = string.Empty;
                switch (dataType)// EnumDATATYPE Value
                {
                    case DATATYPE.ILB_CHAR:
                        strdataType = "char";
                        break;
                    case DATATYPE.ILB_DATE:
                        strdataType = "date";
                        break;
                    case DATATYPE.ILB_DATE_TIME:
                        strdataType = "date-time";
                        break;
                    case DATATYPE.ILB_ENUMERATED:
                        strdataType = "enumerated";
                        break;
                    case DATATYPE.ILB_INT:
                        strdataType = "integer";
                        break;
                    case DATATYPE.ILB_NUMERIC:
                        strdataType = "numeric";
                        break;
                    case DATATYPE.ILB_TIME:
                        strdataType = "time";
                        break;
                    default:
                        throw new Exception("Datatype does not exist");
                }
                return strdataType;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GDT-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Maps a VIEWTYPE to the lowercase name that SetColumnProperties passes to the grid, e.g.
        /// VW_LISTEDITBOX gives "listeditbox". Any value not listed throws, and the catch logs it
        /// under CILBO-GVT-10 and rethrows.
        /// </summary>
        private string GetViewType(VIEWTYPE viewType)
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = string.Format("GetViewType(viewType=\"{0}\")", viewType.ToString());
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                string strviewType = string.Empty;
                switch (viewType)// EnumVIEWTYPE Value
                {
                    case VIEWTYPE.VW_CHECKBOX:
                        strviewType = "checkbox";
                        break;
                    case VIEWTYPE.VW_COMBOBOX:
                        strviewType = "combobox";
                        break;
                    case VIEWTYPE.VW_DISPLAYONLY:
                        strviewType = "displayonly";
                        break;
                    case VIEWTYPE.VW_EDITBOX:
                        strviewType = "editbox";
                        break;
                    case VIEWTYPE.VW_LISTEDITBOX:
                        strviewType = "listeditbox";
                        break;
                    default:
                        throw new Exception("Viewtype does not exist");
                }
                return strviewType;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GVT-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Puts three Edit controls into _iEDKControls under fixed keys, then gives each an
        /// identity of type RSEdit and one view of the same name with data type "char".
        /// ContextSwitchInitialize later reads "rvwrt_lctxt_ou" to preselect the OU combo.
        /// </summary>
        private void AddRTControls()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "AddRTControls()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                // The controls must be stored first, because the SetIdentity and AddView calls
                // below look them up again by key.
                _iEDKControls["rvwrt_cctxt_component"] = new Edit();
                _iEDKControls["rvwrt_cctxt_ou"] = new Edit();
                _iEDKControls["rvwrt_lctxt_ou"] = new Edit();

                // Setting Identity for RT Component Context Switch Controls
                _iEDKControls["rvwrt_lctxt_ou"].SetIdentity("rvwrt_lctxt_ou", ControlType.RSEdit);
                _iEDKControls["rvwrt_cctxt_ou"].SetIdentity("rvwrt_cctxt_ou", ControlType.RSEdit);
                _iEDKControls["rvwrt_cctxt_component"].SetIdentity("rvwrt_cctxt_component", ControlType.RSEdit);

                //AddView for RT Component Context Switch Controls
                _iEDKControls["rvwrt_cctxt_component"].AddView("rvwrt_cctxt_component", false, "char", string.Empty, string.Empty);
                _iEDKControls["rvwrt_cctxt_ou"].AddView("rvwrt_cctxt_ou", false, "char", string.Empty, string.Empty);
                _iEDKControls["rvwrt_lctxt_ou"].AddView("rvwrt_lctxt_ou", false, "char", string.Empty, string.Empty);
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-ARTC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Appends one message to the session message object and reports whether processing may go
        /// on: it returns false only for severity 5 and true for any other value, so severity 3
        /// gives true. Severity is passed on as its decimal text.
        /// </summary>
        private Boolean FillMessageObject(string errorCode, string errorDesc, string errorSource, string correctiveAction, int severity)
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = string.Format("FillMessageObject(errorCode={0}, errorDesc={1}, errorSource= {2}, correctiveAction= {3}, severity={4})", errorCode, errorDesc, errorSource, correctiveAction, severity);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                // The message object is fetched from the "SessionManager" session entry on first
                // use and kept in _iMessageObj. This needs a current HTTP request with a session.
                if (_iMessageObj == null)
                {
                    var objsesMgr = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                    _iMessageObj = objsesMgr.GetMessageObject();
                }

                _iMessageObj.AddMessage(errorCode, errorDesc, errorSource, correctiveAction, severity.ToString());
                return (severity == 5) ? false : true;
            }
            catch (System.Exception ex)
            {
                // Writes the error itself instead of calling LogTraceException, because
                // LogTraceException calls this overload; routing through it would call back into
                // this method on every failure here.
                TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("{0} - {1}", tracemessage, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Same as the five-argument overload, but also passes the control, view and instance to
        /// focus. The instance is passed as its decimal text, and the return value again is false
        /// only for severity 5.
        /// </summary>
        private Boolean FillMessageObject(string errorCode, string errorDesc, string errorSource, string correctiveAction, int severity, string focusedCtrl, string focusedView, long focusedInst)
        {
            string tracemessage = string.Empty;
            try
            {
                // The trace text is built in two steps; the second step appends the focus fields
                // and the closing parenthesis.
                tracemessage = string.Format("FillMessageObject(errorCode={0}, errorDesc={1}, errorSource= {2}, correctiveAction= {3}, severity={4}", errorCode, errorDesc, errorSource, correctiveAction, severity);
                tracemessage = string.Format("{0}, focusedCtrl={1}, focusedView={2}, focusedInst={3})", tracemessage, focusedCtrl, focusedView, focusedInst);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                if (_iMessageObj == null)
                {
                    var objsesMgr = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                    _iMessageObj = objsesMgr.GetMessageObject();
                }

                _iMessageObj.AddMessageEx(errorCode, errorDesc, errorSource, correctiveAction, severity.ToString(), focusedCtrl, focusedView, focusedInst.ToString());
                return (severity == 5) ? false : true;
            }
            catch (System.Exception ex)
            {
                // Calling LogTraceException is fine here because it uses the five-argument
                // overload, not this one.
                LogTraceException(tracemessage, "CILBO-FMO-11", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the enterprise personalization file path from the segmentation key, component,
        /// activity and ILBO code. For example, "S1", "comp", "act", "ilb" give
        /// ~/Personalization/S1/Enterprise/comp/act_ilb.xml. That path is then mapped to a physical
        /// path. No folder is created here.
        /// </summary>
        private string GetEnterprisePersonalizationFilePath()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "GetEnterprisePersonalizationFilePath()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                var portletFilePath = string.Format("~/Personalization/{0}/Enterprise/{1}/{2}_{3}.xml", SegmentationKey, _componentName, _activityName, _ilboCode);
                // MapPath needs HttpContext.Current, so this only works while a request is being
                // handled.
                portletFilePath = HttpContext.Current.Server.MapPath(portletFilePath);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Enterprise Personalization File Path ::\"{0}\"", portletFilePath));

                return portletFilePath;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GEPFP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the per-user personalization path. The ~/Personalization/{key}/User/ root is
        /// mapped and created if missing, then "{LoginUser}\{component}\{activity}_{ilbo}.xml" is
        /// appended. Only the User root folder is created; the user and component subfolders are
        /// not.
        /// </summary>
        private string GetUserPersonalizationFilePath()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "GetUserPersonalizationFilePath()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                var portletFilePath = string.Format("~/Personalization/{0}/User/", SegmentationKey);
                portletFilePath = HttpContext.Current.Server.MapPath(portletFilePath);
                if (!Directory.Exists(portletFilePath))
                    Directory.CreateDirectory(portletFilePath);

                // The remainder is appended to the mapped root as-is with backslash separators,
                // e.g. "u1\comp\act_ilb.xml".
                portletFilePath += string.Format("{0}\\{1}\\{2}_{3}.xml", LoginUser, _componentName, _activityName, _ilboCode);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("User Personalization File Path ::\"{0}\"", portletFilePath));

                return portletFilePath;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GUPFP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// System state path: ~/State/{segmentation key}/{component}/{activity}_{ilbo}_Sys.xml,
        /// mapped to a physical path; no folder is created.
        /// </summary>
        private string GetSystemStateFilePath()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "GetSystemStateFilePath()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                var portletFilePath = string.Format("~/State/{0}/{1}/{2}_{3}_Sys.xml", SegmentationKey, _componentName, _activityName, _ilboCode);
                portletFilePath = HttpContext.Current.Server.MapPath(portletFilePath);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("System State File Path ::\"{0}\"", portletFilePath));

                return portletFilePath;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GSSFP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Same folder as the system state file but with the _App.xml suffix;
        /// IsApplicationStateExists checks this path.
        /// </summary>
        private string GetApplicationExtnStateFilePath()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "GetApplicationStateFilePath()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                var portletFilePath = string.Format("~/State/{0}/{1}/{2}_{3}_App.xml", SegmentationKey, _componentName, _activityName, _ilboCode);
                portletFilePath = HttpContext.Current.Server.MapPath(portletFilePath);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Application State Extn. File Path ::\"{0}\"", portletFilePath));

                return portletFilePath;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GAExSFP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other state paths, this one has no segmentation key and no suffix:
        /// ~/State/Enterprise/{component}/{activity}_{ilbo}.xml.
        /// </summary>
        private string GetApplicationStateFilePath()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "GetModeledStateFilePath()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                var portletFilePath = string.Format("~/State/Enterprise/{0}/{1}_{2}.xml", _componentName, _activityName, _ilboCode);
                portletFilePath = HttpContext.Current.Server.MapPath(portletFilePath);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Application State File Path ::\"{0}\"", portletFilePath));

                return portletFilePath;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GASFP-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns whether the enterprise personalization file is present; a missing file gives
        /// false rather than an exception.
        /// </summary>
        private bool IsEnterprisePersonalizationExists()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "IsEnterprisePersonalizationExists()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                string filepath = this.GetEnterprisePersonalizationFilePath();
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Enterprise Personalization File Exists ::\"{0}\"", File.Exists(filepath)));
                return File.Exists(filepath);
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-IsEPE-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Going through GetUserPersonalizationFilePath, this check also creates the User root
        /// folder when it is missing.
        /// </summary>
        private bool IsUserPersonalizationExists()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "IsUserPersonalizationExists()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                string filepath = this.GetUserPersonalizationFilePath();
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("User Personalization File Exists ::\"{0}\"", File.Exists(filepath)));
                return File.Exists(filepath);
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-IsUPE-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns whether the _Sys.xml system state file is present for the current component,
        /// activity and ILBO.
        /// </summary>
        private bool IsSystemStateExists()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "IsSystemStateExists()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                string filepath = this.GetSystemStateFilePath();
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("System State Definition File Exists ::\"{0}\"", File.Exists(filepath)));
                return File.Exists(filepath);
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-IsSSE-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks the _App.xml file from GetApplicationExtnStateFilePath, not the path from
        /// GetApplicationStateFilePath.
        /// </summary>
        private bool IsApplicationStateExists()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "IsApplicationStateExists()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                string filepath = this.GetApplicationExtnStateFilePath();
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Application State Definition File Exists ::\"{0}\"", File.Exists(filepath)));
                return File.Exists(filepath);
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-IsASE-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Copies the whole file into a new MemoryStream so the file handle is closed by the using
        /// block before returning. The caller receives the memory stream and is responsible for it.
        /// A missing file makes File.Open throw, which is logged and rethrown.
        /// </summary>
        private Stream GetTemplateDataAsStream(string fileName)
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = string.Format("GetAdaptiveDataAsStream(fileName={0})", fileName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                Stream adaptiveDataStream = new MemoryStream();

                using (FileStream fileStream = File.Open(fileName, FileMode.Open))
                {
                    byte[] adaptiveData = new Byte[fileStream.Length];
                    fileStream.Read(adaptiveData, 0, (int)fileStream.Length);
                    adaptiveDataStream.Write(adaptiveData, 0, (int)fileStream.Length);
                }

                // Rewinds to the start; without this, a reader would begin at the end of the
                // copied data and find nothing.
                adaptiveDataStream.Position = 0;
                return adaptiveDataStream;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GTDAsS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Looks up one Template element by its name attribute in an XML stream. A null or empty
        /// templateId returns null without touching the stream. SingleOrDefault gives null when no
        /// template matches and throws when two share the name.
        /// </summary>
        private XElement GetTemplateData(Stream templatesStream, string templateId)
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = string.Format("GetTemplateData(templateId={0})", templateId);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                XElement templateElement = null;
                if (!string.IsNullOrEmpty(templateId))
                {
                    using (XmlReader reader = XmlReader.Create(templatesStream))
                    {
                        // StreamElements is driven by ReadToFollowing("Template"), so only
                        // elements named Template are considered, wherever they sit in the
                        // document.
                        var enTemplate = reader.StreamElements(rdr => rdr.ReadToFollowing("Template"));
                        templateElement = enTemplate.SingleOrDefault(elm => elm.Attribute("name").Value == templateId);
                    }
                }

                return templateElement;
            }
            catch (Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GTDataFS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// File-based lookup that matches both the name attribute and the type attribute, read as
        /// an integer, against the integer value of templateType. For example, a templateType whose
        /// value is 2 matches type="2". A missing file or an empty templateId returns null.
        /// </summary>
        private XElement GetTemplateData(string fileName, string templateId, TemplateType templateType)
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = string.Format("GetTemplateData(fileName={0}, templateId={1}, templateType={2})", fileName, templateId, templateType);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                XElement templateElement = null;
                if (File.Exists(fileName) && !string.IsNullOrEmpty(templateId))
                {
                    using (XmlReader reader = XmlReader.Create(fileName))
                    {
                        var enTemplate = reader.StreamElements(rdr => rdr.ReadToFollowing("Template"));
                        // As in the stream overload, SingleOrDefault throws if more than one
                        // template has the same name and type.
                        templateElement = enTemplate.SingleOrDefault(elm => elm.Attribute("name").Value == templateId && (int)(elm.Attribute("type")) == (int)templateType);
                    }
                }

                return templateElement;
            }
            catch (Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GTDataFF-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the enterprise personalization file as a rewound memory stream, or null when the
        /// file does not exist, so callers must check for null.
        /// </summary>
        private Stream GetEnterprisePersonalizationDataAsStream()
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "LoadEnterprisePersonalizedData()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);
                if (IsEnterprisePersonalizationExists())
                {
                    Stream portletStream = this.GetTemplateDataAsStream(this.GetEnterprisePersonalizationFilePath());
                    return portletStream;
                }
                return null;
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-GEPDAsS-10", ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the error trace and queues a severity 5 message with source "FRX" and corrective
        /// action "Contact Runtime Support", reusing the trace text and exception message as the
        /// description. The bool from FillMessageObject is ignored.
        /// </summary>
        protected void LogTraceException(string traceMessage, string errorCode, Exception ex)
        {
            TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("{0} - {1}", traceMessage, ex.Message));
            FillMessageObject(errorCode, string.Format("{0} - {1}", traceMessage, ex.Message), "FRX", "Contact Runtime Support", 5);
        }

        /// <summary>
        /// On the first call, while uiCtxtSwData is null, fetches context-switch data from the
        /// security broker and unpacks it. Each of the three combos gets a visible char view plus a
        /// hidden view. Every call, including later ones that reuse the cached data, then rebuilds
        /// the language, role and OU lists. The role and OU lists are preselected from context, and
        /// all three combos are rendered into the screen's control info element.
        /// </summary>
        private void ContextSwitchInitialize(XmlNode nodeScreenInfo)
        {
            string tracemessage = string.Empty;
            try
            {
                tracemessage = "SwitchContextInitialize()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, tracemessage);

                // The combos are created only in this branch, so they exist exactly when
                // uiCtxtSwData has been filled; the code after the if relies on both.
                if (uiCtxtSwData == null)
                {
                    var objsesMgr = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                    var objContext = objsesMgr.GetContextObject();
                    // Session token and login language are read from the session context object
                    // and passed to UIChangeContext along with component, activity and ILBO code.
                    string sessToken = objContext.GetContextValue("SCT_SESSIONTOKEN") as string;
                    string logLangid = objContext.GetContextValue("SCT_LOGINLANGID") as string;

                    string sdoContextSwData = string.Empty;
                    // The using block disposes the executor once the broker call returns.
                    using (IServiceExecutor objSE = new ServiceExecutor())
                    {
                        ISecurityBroker objSB = objSE as ISecurityBroker;
                        sdoContextSwData = objSB.UIChangeContext(sessToken, logLangid, _componentName, _activityName, _ilboCode);
                    }

                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, sdoContextSwData);
                    // If unpacking fails, uiCtxtSwData is reset to null so the next call fetches
                    // again instead of reusing partial data. The error is logged under
                    // CILBO-PST-01 and rethrown, and the outer catch then logs it again under
                    // CILBO-PST-11.
                    try
                    {
                        uiCtxtSwData = new Cmtdstore();
                        uiCtxtSwData.MTAUnpackBOD(sdoContextSwData);
                    }
                    catch (Exception tex)
                    {
                        uiCtxtSwData = null;
                        LogTraceException(tracemessage, "CILBO-PST-01", tex);
                        throw;
                    }

                    _ctxtswlanguage = new Combo();
                    _ctxtswouinstance = new Combo();
                    _ctxtswrole = new Combo();

                    _ctxtswlanguage.SetIdentity("ctxtswlanguage", ControlType.RSCombo);
                    _ctxtswouinstance.SetIdentity("ctxtswouinstance", ControlType.RSCombo);
                    _ctxtswrole.SetIdentity("ctxtswrole", ControlType.RSCombo);

                    _ctxtswlanguage.AddView("ctxtswlanguage", true, "char", string.Empty, string.Empty);
                    _ctxtswlanguage.AddView("hctxtswlanguage", false, "integer", string.Empty, string.Empty);
                    _ctxtswouinstance.AddView("ctxtswouinstance", true, "char", string.Empty, string.Empty);
                    _ctxtswouinstance.AddView("hctxtswouinstance", false, "integer", string.Empty, string.Empty);
                    _ctxtswrole.AddView("ctxtswrole", true, "char", string.Empty, string.Empty);
                    _ctxtswrole.AddView("hctxtswrole", false, "char", string.Empty, string.Empty);
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Context Switch Data is already present.");
                }


                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Language Loop Binding");
                // Record pointers start at 1, so the loops run from 1 to the count; a count of
                // zero leaves the combo empty after Clear.
                int reclen = uiCtxtSwData.MTAGetRecordCount("rvw-language");
                string strValue = string.Empty,strValue2 = string.Empty;
                // Clearing first keeps repeated calls from adding the same items twice.
                _ctxtswlanguage.Clear();
                for (int i = 1; i <= reclen; i++)
                {
                    // Fill Hidden combo
                    uiCtxtSwData.MTASetRecordPtr("rvw-Language", i);
                    strValue = uiCtxtSwData.MTAGetFieldValue("rvw-langid");
                    strValue2 = uiCtxtSwData.MTAGetFieldValue("rvw-langdesc");

                    // The hidden view holds the language id and the visible view the description
                    // at the same index i, which keeps the two paired.
                    _ctxtswlanguage.AddListItem("hctxtswlanguage", i, strValue);
                    _ctxtswlanguage.AddListItem("ctxtswlanguage", i, strValue2);
                }

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Role Loop Binding");
                reclen = uiCtxtSwData.MTAGetRecordCount("rvw-role");
                strValue = string.Empty;strValue2 = string.Empty;
                _ctxtswrole.Clear();
                    // Roles are de-duplicated by role name and the first record wins. The record
                    // number is kept as the item index, so records 1 "A", 2 "A", 3 "B" give items
                    // 1 and 3.
                    var rcheckcoll = new List<string>();
                    for (int i = 1; i <= reclen; i++)
                    {
                        uiCtxtSwData.MTASetRecordPtr("rvw-role", i);
                        strValue = uiCtxtSwData.MTAGetFieldValue("rvw-rolename");
                        strValue2 = uiCtxtSwData.MTAGetFieldValue("rvw-roledesc");
                        if (!rcheckcoll.Contains(strValue))
                        {
                            rcheckcoll.Add(strValue);
                            _ctxtswrole.AddListItem("ctxtswrole", i, strValue2);
                            _ctxtswrole.AddListItem("hctxtswrole", i, strValue);
                        }
                    }
                rcheckcoll.Clear();rcheckcoll = null;
                    // The launching role from the context is selected in the hidden role view and
                    // also filters the OU list below.
                    string activeRole = this.GetContextValue("ICT_LAUNCHINGROLE") as string;
                    
                    _ctxtswrole.SetControlValue("hctxtswrole", activeRole);

                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "OU Loop Binding");
                    reclen = uiCtxtSwData.MTAGetRecordCount("rvw-ou");
                    strValue = string.Empty;strValue2 = string.Empty;
                    _ctxtswouinstance.Clear();
                    var ocheckcoll = new List<string>();
                    for (int i = 1; i <= reclen; i++)
                    {
                        uiCtxtSwData.MTASetRecordPtr("rvw-ou", i);
                        strValue = uiCtxtSwData.MTAGetFieldValue("rvw-ouinstid");
                        strValue2 = uiCtxtSwData.MTAGetFieldValue("rvw-ouinstname");
                        string strRoleName = uiCtxtSwData.MTAGetFieldValue("rvw-rolename");

                        // An OU is kept only when its role name equals the active role, compared
                        // ordinally after invariant lowercasing, and its id has not been seen. An
                        // active role "Admin" matches a record role "ADMIN".
                        if (string.CompareOrdinal(strRoleName.ToLowerInvariant(), activeRole.ToLowerInvariant()) == 0 && !ocheckcoll.Contains(strValue))
                        {
                            ocheckcoll.Add(strValue);
                            _ctxtswouinstance.AddListItem("hctxtswouinstance", i, strValue);
                            _ctxtswouinstance.AddListItem("ctxtswouinstance", i, strValue2);
                        }
                    }
                    ocheckcoll.Clear(); ocheckcoll = null;
                    // Preselects the OU from the "rvwrt_lctxt_ou" control added by AddRTControls;
                    // when that control is not found, no OU is preselected.
                    IControl RTOUInstanceControl = GetControlX("rvwrt_lctxt_ou");
                    if (RTOUInstanceControl != null)
                    {
                        _ctxtswouinstance.SetControlValue("hctxtswouinstance",RTOUInstanceControl.GetControlValue("rvwrt_lctxt_ou"));
                    }
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Rendering Context Switch Data to Client.");
                    // The combos render into the control info element of the document that owns
                    // nodeScreenInfo, in the order language, OU, role.
                    XmlDocument screenInfoDoc = nodeScreenInfo.OwnerDocument;
                    XmlElement elementControlInfoTag = GetControlInfoElement(screenInfoDoc, nodeScreenInfo);
                    _ctxtswlanguage.RenderAsXML(RenderType.renderComplete, elementControlInfoTag);
                    _ctxtswouinstance.RenderAsXML(RenderType.renderComplete, elementControlInfoTag);
                    _ctxtswrole.RenderAsXML(RenderType.renderComplete, elementControlInfoTag);
                
            }
            catch (System.Exception ex)
            {
                LogTraceException(tracemessage, "CILBO-PST-11", ex);
                throw;
            }
        }
    }
}

/*
 * Implements the task, service and screen-data hooks of CILBO: rules before and after a task,
 * hooks around a service call, context get and set, control lookup and reset, three pre-process
 * stages, dispatch of user-defined tasks, and applying posted screen XML to controls. The task
 * hooks run four rule sources in a fixed order and stop at the first that returns false. Context
 * values live either in seven hidden context controls or in the _contextItems dictionary, and
 * UpdateScreenData writes focus and scroll positions back through SetContextValue. Several methods
 * cast the object stored in the ASP.NET session under "SessionManager" to ISessionManager to reach
 * the data broker, the screen launcher and the context object, so they need a live HttpContext
 * with that session entry. Every method traces its entry, then logs any exception with its own
 * code and rethrows it.
 */
namespace Norvano.VW.RT.Web.Core
{
    #region References
    #region .NET References

    using System;
    using System.Xml;
    using System.Web;
    using System.Configuration;
    using System.Xml.Serialization;

    #endregion

    #region VW References

    using Norvano.VW.RT.State;
    using Norvano.VW.RT.Communicator;
    using Norvano.VW.RT.IClientCommunicator;
    using Norvano.VW.RT.Web.UIMetaData;
    using Norvano.VW.RT.Web.UIMetaDataTypes;
    using Norvano.VW.RT.Web.Logger;
    using Norvano.VW.RT.Web.Controls;
    using Norvano.VW.RT.Web.IEDK;

    #endregion

    #endregion

    public partial class CILBO : IAsyncILBO, IILBOControls, IILBO, IContext
	{
		#region Implementation of IAsyncILBO

        /// <summary>
        /// This function performs all the common tasks related to preTaskExecution.
        /// </summary>
        /// <param name="reqState">VWRequestState object</param>
        /// <returns>return boolean value as false on any exception else returns true</returns>
        protected bool PreTaskExecution(VWRequestState reqState)
        {
            // traceMethodName is declared before the try block so the catch block can pass it to
            // LogTraceException; it is still empty if the failure happens before it is formatted.
            string traceMethodName = string.Empty;
            string taskName = reqState.TaskName;
            // The request state is saved to _reqState before the try block, so it stays set even
            // when rule processing later returns false or throws.
            _reqState = reqState;

            try
            {
                #region Logging

                traceMethodName = string.Format("PreTaskExecution(taskName={0})", taskName);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Pre Task Execution Steps..");

                #endregion

                // Pre-task rules come from four sources in this order: enterprise personalization
                // as System, application state and then application extension state as
                // Application, and user personalization as User. Each later source runs only while
                // every earlier one returned true. For example, if the application state rules
                // return false, neither the extension rules nor the user rules are processed and
                // false is returned.
                bool ret = true;

                //
                // Pre Task Execution Policy
                //
                ret = ProcessTaskRules(GetEnterprisePersonalizationFilePath(), taskName,
                                       TemplateType.PreTaskRule, PropertySetter.System);
                if (ret)
                {
                    ret = ProcessTaskRules(GetApplicationStateFilePath(), taskName,TemplateType.PreTaskRule, PropertySetter.Application);
                }

                if (ret)
                {
                    ret = ProcessTaskRules(GetApplicationExtnStateFilePath(), taskName, TemplateType.PreTaskRule, PropertySetter.Application);
                }
            
                if (ret)
                {
                    // User personalization rules run last, after the system and application layers
                    // have all succeeded.
                    ret = ProcessTaskRules(GetUserPersonalizationFilePath(), taskName, TemplateType.PreTaskRule, PropertySetter.User);
                }

                // false here means only that one rule source returned false. Exceptions are never
                // turned into false.
                return ret;
            }
            catch (Exception ex)
            {
                // Any exception is logged under the code CILBO-PrTE-10 and rethrown, so the caller
                // gets the exception itself rather than a false result.
                LogTraceException(traceMethodName, "CILBO-PrTE-10", ex);
                throw;
            }



        }

        /// <summary>
        /// This function performs all the common tasks related to postTaskExecution.
        /// </summary>
        /// <param name="taskName">Task Name</param>
        /// <returns>return boolean value as false on any exception else returns true</returns>
        protected bool PostTaskExecution(string taskName)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = string.Format("PostTaskExecution(taskName={0})", taskName);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Post Task Execution Steps..");

                #endregion

                // This is the same four-source chain as PreTaskExecution, in the same order and
                // with the same stop on the first false, but it applies the PostTaskRule
                // templates.
                bool ret = true;



                //
                // Post Task Execution Policy
                //
                ret = ProcessTaskRules(GetEnterprisePersonalizationFilePath(), taskName,
                                        TemplateType.PostTaskRule, PropertySetter.System);

                if (ret)
                {
                    ret = ProcessTaskRules(GetApplicationStateFilePath(), taskName, TemplateType.PostTaskRule, PropertySetter.Application);
                }

                if (ret)
                {
                    ret = ProcessTaskRules(GetApplicationExtnStateFilePath(), taskName, TemplateType.PostTaskRule, PropertySetter.Application);
                }
                
                if (ret)
                {
                    ret = ProcessTaskRules(GetUserPersonalizationFilePath(), taskName, TemplateType.PostTaskRule, PropertySetter.User);
                }


                // Returns true only when all four post-task rule sources returned true.
                return ret;
            }
            catch (Exception ex)
            {
                // The exception is logged under CILBO-PoTE-10 and rethrown to the caller.
                LogTraceException(traceMethodName, "CILBO-PoTE-10", ex);
                throw;
            }

        }

        /// <summary>
        /// Entry and Exit for preservice functions
        /// </summary>
        /// <param name="taskName">Name of the task executed</param>
        /// <param name="serviceName">Name of the service to be executed</param>
        /// <returns>boolean true/false</returns>      
        protected bool PreServiceProcess(string taskName, string serviceName)
        {
            string traceMethodName = string.Empty;
            try
            {
                // Apart from tracing, this hook does no work. It returns true unless the logging
                // itself throws.
                traceMethodName = string.Format("PreServiceProcess(taskName={0}, serviceName={1})", taskName, serviceName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                    "Pre Service Execution Steps..");

                #region Logic

                bool ret = true;

                #endregion

                // ret is never changed from true, so every normal return gives true.
                return ret;

            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-PrSP-10", ex);
                throw;
            }           

        }


        /// <summary>
        /// Entry and Exit for postservice functions
        /// </summary>
        /// <param name="taskName">Name of the task executed</param>
        /// <param name="serviceName">Name of the service executed</param>
        /// <returns>boolean true/false</returns>        
		protected bool PostServiceProcess(string taskName,string serviceName)
		{
            string traceMethodName = string.Empty;
            try
            {
                #region Logging

                traceMethodName = string.Format("PostServiceProcess(taskName={0}, serviceName={1})", taskName, serviceName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);
                //
                // Post Execute the function
                //
                ProcessAppState();
                // ProcessAppState and ProcessAppStateEx run first on every call. Their outcome
                // does not feed into ret; only the two state calls below decide the return value.
                ProcessAppStateEx();

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                    "Post Service Execution Steps..");

                #endregion

                bool ret = true;
                

                #region Render Configuration(Application State/Application State Extn/User State)

                // The application state for the task is processed first. The extension state runs
                // only if this call returned true.
                ret = ProcessApplicationState(taskName);

                //
                // Application State Extn
                //
                if (ret)
                {
                    ret = ProcessApplicationExtnState(taskName);
                }

                //
                //Checks and Updates the Tab Page Modified Falg based on the services executed
                //
                SetTabPageModifiedFlag();
                #endregion

                // SetTabPageModifiedFlag has already run at this point whatever ret holds, so tab
                // modified flags are updated even when state processing returned false.
                return ret;
            }
            catch (Exception ex)
            {
                // The exception is logged under CILBO-PoSP-10 and rethrown.
                LogTraceException(traceMethodName, "CILBO-PoSP-10", ex);
                throw;
            }
         
		}


        /// <summary>
        /// This method creates if the information is not avaliable under screen info node.
        /// </summary>
        /// <param name="xmlDom">Xml dom.</param>
        /// <param name="nodeScreenInfo">Node screen info.</param>
        /// <returns></returns>
        protected XmlElement GetIlboInfoElement(XmlDocument xmlDom, XmlNode nodeScreenInfo)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "GetIlboInfoElement(XmlDocument,nodeScreenInfo)";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // Looks for an ii element directly under the screen info node. A new empty ii
                // element is created and appended as the last child only when none exists, so
                // repeated calls return the same element and never add a second one.
                XmlElement eltIlboInfo = nodeScreenInfo.SelectSingleNode("ii") as XmlElement;

                if (eltIlboInfo == null)
                {
                    // xmlDom must be the document that owns nodeScreenInfo, because System.Xml's
                    // AppendChild throws when the new node was created by a different document.
                    eltIlboInfo = xmlDom.CreateElement("ii");
                    nodeScreenInfo.AppendChild(eltIlboInfo);
                }

                return eltIlboInfo;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-GILBOIE-10", ex);
                throw;
            }
        }
        
        /// <summary>
        /// This method is to get the control inforation element 
        /// </summary>
        /// <param name="xmlDom">xmlDom</param>
        /// <param name="nodeScreenInfo">nodeScreenInfo</param>
        /// <returns>XmlElement</returns>
        protected XmlElement GetControlInfoElement(XmlDocument xmlDom, XmlNode nodeScreenInfo)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "GetControlInfoElement(xmlDom,nodeScreenInfo)";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // This is the same find-or-create pattern as GetIlboInfoElement, applied to the ci
                // child that holds per-control data. UpdateScreenData later walks the children of
                // this element.
                XmlElement eltCtrlInfo = nodeScreenInfo.SelectSingleNode("ci") as XmlElement;                
                if (eltCtrlInfo == null)
                {
                    eltCtrlInfo = xmlDom.CreateElement("ci");
                    nodeScreenInfo.AppendChild(eltCtrlInfo);
                }

                return eltCtrlInfo;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-GCIE-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is to get the layout control information element.
        /// </summary>
        /// <param name="xmlDom"></param>
        /// <param name="nodeScreenInfo"></param>
        /// <returns></returns>
        protected XmlElement GetLayoutControlInfoElement(XmlDocument xmlDom, XmlNode nodeScreenInfo)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "GetLayoutControlInfoElement(xmlDom,nodeScreenInfo)";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // Find-or-create for the lci child that holds layout control data.
                // UpdateScreenData treats this element as optional when it reads screen data back.
                XmlElement eltLayoutCtrlInfo = nodeScreenInfo.SelectSingleNode("lci") as XmlElement;                
                if (eltLayoutCtrlInfo == null)
                {
                    eltLayoutCtrlInfo = xmlDom.CreateElement("lci");
                    nodeScreenInfo.AppendChild(eltLayoutCtrlInfo);
                }

                return eltLayoutCtrlInfo;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-GLCIE-10", ex);
                throw;
            }
        }
        
        /// <summary>
        /// This method creates if not avaliable
        /// </summary>
        /// <param name="xmlDom">Xml document</param>
        /// <param name="eltIlboInfo">ILBO info</param>
        /// <returns>Xml element</returns>
        protected XmlElement GetDirtyTabElement(XmlDocument xmlDom, XmlNode eltIlboInfo)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "GetDirtyTabElement(xmlDom,eltIlboInfo)";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // Unlike the helpers above, this looks under the ii element rather than the screen
                // info node. A dtabs element is created there only when none is present.
                XmlElement eltDirtyTabs = eltIlboInfo.SelectSingleNode("dtabs") as XmlElement;

                if (eltDirtyTabs == null)
                {
                    eltDirtyTabs = xmlDom.CreateElement("dtabs");
                    eltIlboInfo.AppendChild(eltDirtyTabs);
                }

                return eltDirtyTabs;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-GDTE-10", ex);
                throw;
            }
        }

		#endregion

		#region Implementation of IILBO


        /// <summary>
        /// This method will be used to set the context name and value to CILBO.
        /// </summary>
        /// <param name="contextName">Name of the context.</param>
        /// <param name="contextValue">Value of the context.</param>
        public virtual void SetContextValue(string contextName, object contextValue)
        {
            string traceMethodName = string.Empty;

            try
            {

                #region Logging

                traceMethodName = string.Format("SetContextValue(contextName={0}, contextValue={1})",
                                                contextName, Convert.ToString(contextValue));

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // Seven known context names are routed to hidden context controls rather than to
                // the dictionary. For example, ICT_ILBOCODE writes contextValue.ToString() into
                // the control rvwrt_cctxt_ilbo inside the container _conrvwrt_cctxt_ilbo.
                switch (contextName)
                {
                    case "ICT_ACTIVITYNAME":
                        GetControlX("_conrvwrt_cctxt_activity").SetControlValue("rvwrt_cctxt_activity",
                                                                                  contextValue.ToString());
                        break;
                    case "ICT_ILBOCODE":
                        GetControlX("_conrvwrt_cctxt_ilbo").SetControlValue("rvwrt_cctxt_ilbo",
                                                                                  contextValue.ToString());
                        break;
                    case "ICT_PARENTCOMPONENT":
                        GetControlX("_conrvwrt_cctxt_pcomponent").SetControlValue("rvwrt_cctxt_pcomponent",
                                                                                  contextValue.ToString());
                        break;
                    case "ICT_PARENTACTIVITY":
                        GetControlX("_conrvwrt_cctxt_pactivity").SetControlValue("rvwrt_cctxt_pactivity",
                                                                                  contextValue.ToString());
                        break;
                    case "ICT_PARENTILBO":
                        GetControlX("_conrvwrt_cctxt_pilbo").SetControlValue("rvwrt_cctxt_pilbo",
                                                                                  contextValue.ToString());
                        break;
                    case "ICT_PARENTOU":
                        // ICT_PARENTOU and ICT_LAUNCHINGOU map to rvwrt_cctxt_ou and
                        // rvwrt_lctxt_ou. These are two of the three control names that
                        // ResetControls leaves uncleared.
                        GetControlX("_conrvwrt_cctxt_ou").SetControlValue("rvwrt_cctxt_ou", contextValue.ToString());
                        break;
                    case "ICT_LAUNCHINGOU":
                        GetControlX("_conrvwrt_lctxt_ou").SetControlValue("rvwrt_lctxt_ou", contextValue.ToString());
                        break;
                    default:
                        // Any other name is stored in _contextItems as the object passed in.
                        // Setting the same name again replaces the earlier value, and
                        // GetContextValue reads it back from this dictionary.
                        _contextItems[contextName] = contextValue;
                        break;
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                    string.Format("Context Value set for ContextName:\"{0}\", contextValue:\"{1}\")",
                    contextName, Convert.ToString(contextValue)));
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-SCV-10", ex);
                throw;
            }

        }


        /// <summary>
        /// This method will be used to get the context name and value from CILBO.
        /// </summary>
        /// <param name="contextName">Name of the context.</param>
        /// <returns>string</returns>
        public virtual object GetContextValue(string contextName)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = string.Format("GetContextValue(contextName={0})", contextName);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // The lookup mirrors SetContextValue: the seven known names are read from their
                // hidden controls, and any other name is read from _contextItems.
                switch (contextName)
                {
                    case "ICT_ACTIVITYNAME":
                        return GetControlX("_conrvwrt_cctxt_activity").GetControlValue(
                            "rvwrt_cctxt_activity");
                    case "ICT_ILBOCODE":
                        return GetControlX("_conrvwrt_cctxt_ilbo").GetControlValue(
                            "rvwrt_cctxt_ilbo");
                    case "ICT_PARENTCOMPONENT":
                        return GetControlX("_conrvwrt_cctxt_pcomponent").GetControlValue(
                            "rvwrt_cctxt_pcomponent");
                    case "ICT_PARENTACTIVITY":
                        return GetControlX("_conrvwrt_cctxt_pactivity").GetControlValue(
                            "rvwrt_cctxt_pactivity");
                    case "ICT_PARENTILBO":
                        return GetControlX("_conrvwrt_cctxt_pilbo").GetControlValue(
                            "rvwrt_cctxt_pilbo");
                    case "ICT_PARENTOU":
                        return GetControlX("_conrvwrt_cctxt_ou").GetControlValue("rvwrt_cctxt_ou");
                    case "ICT_LAUNCHINGOU":
                        return GetControlX("_conrvwrt_lctxt_ou").GetControlValue("rvwrt_lctxt_ou");
                    default:
                        // A name that is not in the dictionary falls through to return null.
                        // Because every found value returns earlier, the "Got the Context Value"
                        // trace below is written only for names that were not found.
                        if (_contextItems.ContainsKey(contextName))
                        {
                            return _contextItems[contextName];
                        }
                        break;
                }
                
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, 
                    string.Format("Got the Context Value for ContextName:\"{0}\"", contextName));


                return null;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-GCV-10", ex);
                throw;
            }

        }



        /// <summary>
        /// This method will be used to get the display URL of the ILBO or one of its tabs.
        /// </summary>
        /// <param name="tabName">Tab Name</param>
        /// <returns>string</returns>
        public virtual string GetDisplayURL(string tabName)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = string.Format("GetDisplayURL(tabName={0})", tabName);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                string url = string.Empty;

                // Only an exact empty string selects the screen-level page. For example, activity
                // "act" and ILBO "ilb" give "act_ilb.htm".
                if (tabName == string.Empty)
                {
                    url = String.Format("{0}_{1}.htm", _activityName, _ilboCode);
                }
                else
                {
                    // The tab name is lowercased before it is appended. For example, tab "Main"
                    // gives "act_ilb_main.htm".
                    url = String.Format("{0}_{1}_{2}.htm", _activityName, _ilboCode, tabName.ToLower());
                }

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, String.Format("Display URL:\"{0}\" ", url));

                return url;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-GDUrl-10", ex);
                throw;
            }

        }


        /// <summary>
        /// This method will be used to get the IControl referenace from Controls collection object.
        /// </summary>
        /// <param name="controlID">Control ID</param>
        /// <returns>IControl</returns>
        public virtual IControl GetControl(string controlID)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = string.Format("GetControl(controlID={0})", controlID);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion


                // Controls are looked up only in the extended controls container, and only when
                // extensionType is not None.
                if (extensionType != ExtensionType.None)
                {
                    // The dictionary is searched with the lowercased ID, so "BtnSave" and
                    // "btnsave" find the same entry.
                    if (_iEDKControls != null && _iEDKControls.ContainsKey(controlID.ToLower()))
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                                 string.Format("controlID :\"{0}\" available in the Extended Controls Container...", controlID.ToLower()));
                        return _iEDKControls[controlID.ToLower()];
                    }
                    else 
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                                  string.Format("controlID :\"{0}\"  is not available in the Extended Controls Container...", controlID.ToLower()));
                        
                    }
                }

                // null is returned when extensionType is None, when _iEDKControls is null, or when
                // the ID is not in the container.
                return null;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-GCtrl-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is to reset the control values 
        /// </summary>
        public virtual void ResetControls()
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "ResetControls()";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // Clearing applies only to extended controls; when extensionType is None this
                // block is skipped and only ReInitializeControls runs.
                if(extensionType != ExtensionType.None) {
                    string controlName = string.Empty;
                    foreach (IControl controlObj in _iEDKControls.Values)
                    {
                        // Each control name is lowercased before the ordinal comparisons. In any
                        // letter case, rvwrt_lctxt_ou, rvwrt_cctxt_ou and rvwrt_cctxt_component
                        // keep their values, while every other extended control is cleared and
                        // traced on its own.
                        controlName = controlObj.GetControlName();
                        //if context out ou control, context control and lanching ou context control.
                        if (string.CompareOrdinal(controlName.ToLowerInvariant(), "rvwrt_lctxt_ou") != 0 &&
                            string.CompareOrdinal(controlName.ToLowerInvariant(), "rvwrt_cctxt_ou") != 0 &&
                            string.CompareOrdinal(controlName.ToLowerInvariant(), "rvwrt_cctxt_component") != 0
                            )
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                                "Cleared the Controls Data ");
                            controlObj.Clear();
                        }
                    }
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                        "Cleared the Controls Data ");
                }

                // ReInitializeControls runs after the clearing loop, and it runs on every call
                // whether or not any control was cleared.
                ReInitializeControls();

            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-RC-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is responsible for performing pre-processing which includes initializing the activity and ilbo context information.
        /// </summary>
        /// <returns>boolean</returns>
        public virtual bool PreProcess1()
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "PreProcess1()";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                IDataBroker iDb;
                // The session manager is read from the ASP.NET session under "SessionManager" and
                // cast to ISessionManager. The cast throws if the stored object does not implement
                // that interface.
                ISessionManager iSM = (ISessionManager)HttpContext.Current.Session["SessionManager"];

                iDb = iSM.GetDataBroker();
                // Pulls data into this activity and ILBO through the data broker. The method
                // returns true unless this transfer throws.
                iDb.Transfer(TransferDirection.transferIn, _activityName, _ilboCode);

                return true;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-PP1-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is responsible for performing pre initial processing after context is set by shell and before launching the ILBO
        /// </summary>
        /// <returns>boolean</returns>
        public virtual bool PreProcess2()
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "PreProcess2()";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                bool ret = true;

                // The init service runs only when one is configured. Its result becomes ret, so
                // with no init service ret stays true.
                if (!string.IsNullOrEmpty(_behavioralAttribs.InitService))
                {
                    ret = ExecuteService(_behavioralAttribs.InitService);
                }

                // A second inbound transfer happens only when the init step succeeded or was
                // absent, and only when LinkPublished is set.
                if (ret && _behavioralAttribs.LinkPublished)
                {
                    ISessionManager iSM = (ISessionManager)HttpContext.Current.Session["SessionManager"];

                    IDataBroker iDb = iSM.GetDataBroker();
                    iDb.Transfer(TransferDirection.transferIn, _activityName, _ilboCode);
                }

                return ret;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-PP2-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is responsible for performing pre fetch processing after ILBO is launched 
        /// </summary>
        /// <returns>boolean</returns>
        public virtual bool PreProcess3()
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "PreProcess3()";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                bool ret = true;

                // The fetch service runs only when one is configured. Otherwise the method returns
                // true without doing anything beyond tracing.
                if (!string.IsNullOrEmpty(_behavioralAttribs.FetchService))
                {
                    ret = ExecuteService(_behavioralAttribs.FetchService);
                }

                return ret;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-PP3-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is used to perform dynamic runtime tasks.
        /// </summary>
        /// <param name="controlID">Control ID</param>
        /// <param name="eventName">Event Name</param>
        /// <param name="eventDetails">Event Infomation</param>
        /// <param name="targetURL">Target URL</param>
        /// <returns>boolean</returns>
        public virtual bool PerformTask(string controlID, string eventName,
                                        string eventDetails, out string targetURL)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = string.Format("PerformTask(controlID={0}, eventName={1}, eventDetails={2}, out targetURL)",
                                                    controlID, eventName, eventDetails);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                long masterLinkID = 0;
                bool ret = false;

                // The data broker, the screen launcher and the context object all come from the
                // same session manager, so this method needs the "SessionManager" session entry.
                ISessionManager iSM = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                IDataBroker iDb = iSM.GetDataBroker();

                IScreenObjectLauncher iScreenObjLaunch = iSM.GetScreenObjectLauncher();
                IContext iCtx = iSM.GetContextObject();

                // targetURL is set to empty before any branch, so it remains empty on every return
                // path except the link branch that launches a screen.
                targetURL = string.Empty;

                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, 
                    string.Format("Processing the User Defined TaskName:\"{0}\" ", eventName));

                //
                // Fetch User defined taskdata from Framework(Task element) and process it based on the type
                // 
                TaskAttributes taskAttributes = _UI.GetTaskAttributes(eventName);
                // The event name is used as the task name in the UI metadata. When metadata is
                // found, the task type is first written to the session context as
                // SCT_LASTTASK_TYPE, and then the task runs either as a service or as a link.
                if (taskAttributes != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, 
                        string.Format("Metadata found for User Defined TaskName:\"{0}\"", eventName));
                    
                      //
                    // Set the Task Type to context 
                    //
                     iCtx.SetContextValue("SCT_LASTTASK_TYPE", taskAttributes.TaskType.ToString());
                    
                    //
                    // Execute the Service
                    //
                    if (taskAttributes.ServiceName != string.Empty)
                    {
                        // The service branch returns ExecuteService's result directly. This is the
                        // only path in the method that can return false.
                        ret = ExecuteService(null, taskAttributes.ServiceName);
                        return ret;
                    }
                    else if (taskAttributes.LinkID != string.Empty)
                    {
                        //
                        // Start Subscriber framework based on the LinkID
                        //
                        int subsCount;
                        // subsCount is an out value from the link lookup. It is passed on
                        // unchanged to GetSubscriberDataAttributes to size the data items read for
                        // the link.
                        SubscriberLinkAttributes subsLinkAttributes = _UI.GetSubscriberLinkAttributes(eventName, out subsCount);
                        // The link is subscribed and a screen is launched only when the subscriber
                        // link attributes carry a non-empty LinkID. Otherwise nothing is launched
                        // and targetURL stays empty.
                        if (!String.IsNullOrEmpty(subsLinkAttributes.LinkID))
                        {
                            // SubscribeLink returns the master link ID. Every data subscription
                            // below is registered under that ID.
                            masterLinkID = iDb.SubscribeLink(subsLinkAttributes.ParentActivityName,
                                                            subsLinkAttributes.ParentILBOName,
                                                            subsLinkAttributes.ChildActivityName,
                                                            subsLinkAttributes.ChildILBOName,
                                                            subsLinkAttributes.LinkID);

                            SubscriberDataAttributes[] subsDataAttributes = _UI.GetSubscriberDataAttributes(subsLinkAttributes.LinkID,
                                                                                                         subsCount);

                            if (subsDataAttributes != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, 
                                    string.Format("Metadata found for Subscriber LinkID:\"{0}\"", subsLinkAttributes.LinkID));
                                
                                foreach (SubscriberDataAttributes subdata in subsDataAttributes)
                                {
                                    // FLOWDIRECTION.NONE maps to FlowAttribute.None and TWOWAY
                                    // maps to TwoWay. Any other value maps to Transfer.
                                    FlowAttribute flowDirection = (subdata.FlowDirection == FLOWDIRECTION.NONE
                                                                    ? FlowAttribute.None
                                                                    : (subdata.FlowDirection == FLOWDIRECTION.TWOWAY
                                                                        ? FlowAttribute.TwoWay
                                                                        : FlowAttribute.Transfer));
                                    // Each data item is subscribed against this screen's ILBO
                                    // code, together with the item's own control and view names.
                                    iDb.SubscribeData(masterLinkID, subdata.DataItemName,
                                            flowDirection, subdata.RetrieveMultiple, _ilboCode,
                                            subdata.ControlName, subdata.ViewName);

                                }

                            }

                            // A child extension type of 1 launches through LaunchEDKScreenObject.
                            // Every other value uses LaunchScreenObject. Both receive the same
                            // child and parent names plus the triggering control ID.
                            if (subsLinkAttributes.ChildActivityExtentionType == (Int16) 1/*DynamicExtender*/)
                            {
                                targetURL = iScreenObjLaunch.LaunchEDKScreenObject(subsLinkAttributes.ChildActivityName,
                                                                subsLinkAttributes.ChildILBOName,
                                                                subsLinkAttributes.ParentActivityName,
                                                                subsLinkAttributes.ParentILBOName,
                                                                controlID);
                            }
                            else
                            {
                                targetURL = iScreenObjLaunch.LaunchScreenObject(subsLinkAttributes.ChildActivityName,
                                                            subsLinkAttributes.ChildILBOName,
                                                            subsLinkAttributes.ParentActivityName,
                                                            subsLinkAttributes.ParentILBOName,
                                                            controlID);
                            }

                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                                string.Format("Subscriber LinkID:\"{0}\" ChldActExtnType:\"{1}\" and TargetUrl:\"{2}\"", subsLinkAttributes.LinkID,
                                subsLinkAttributes.ChildActivityExtentionType, targetURL));

                            // ret is set to true here, but the method returns true below in any
                            // case.
                            ret = true;
                        }

                    }
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, 
                        string.Format("Metadata does not found for TaskName:\"{0}\"", eventName));
                }

                // Every path that reaches this point returns true, including the no-metadata case
                // and the link branch. Only the service branch above can return false.
                return true;
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-PT-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method is used to update the screen info node to CILBO controls and screen info
        /// </summary>
        /// <param name="tabName"></param>
        /// <param name="scrInfoNode"></param>
        public virtual void UpdateScreenData(string tabName, XmlNode scrInfoNode)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = string.Format("UpdateScreenData(tabName={0},XmlNode)", tabName);

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                //
                // update ILBO info
                //
                if (tabName == string.Empty)
                {
                    // At screen level the focus control and the horizontal and vertical scroll
                    // positions are read from the fc, ihsp and ivsp attributes. These names are
                    // not among the seven routed names, so SetContextValue stores them in
                    // _contextItems.
                    SetContextValue("ICT_FOCUSCONTROL", scrInfoNode.Attributes["fc"].Value);
                    SetContextValue("ICT_ILBOHSP", scrInfoNode.Attributes["ihsp"].Value);
                    SetContextValue("ICT_ILBOVSP", scrInfoNode.Attributes["ivsp"].Value);
                }
                else
                {
                    // For a tab, only the focus control is kept, under a key built from the tab
                    // name. For example, tab " Main " is uppercased and trimmed, giving
                    // ICT_MAIN_FOCUSCONTROL.
                    SetContextValue("ICT_" + tabName.ToUpper().Trim() + "_FOCUSCONTROL",
                        scrInfoNode.Attributes["fc"].Value);
                }

                //
                // update control info
                //
                XmlNode ctrlNode;
               
                // The ci element is expected to be present in the posted screen info, and its
                // children are read directly.
                XmlElement eltCtrlInfo = scrInfoNode.SelectSingleNode("ci") as XmlElement;
                if(eltCtrlInfo.ChildNodes.Count > 0)
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Processing Control Information...");
                // Each child of ci is handed to UpdateControlData in document order. A child whose
                // control cannot be found is skipped with a trace.
                for (int i = 0; i < eltCtrlInfo.ChildNodes.Count; i++)
                {
                    ctrlNode = eltCtrlInfo.ChildNodes[i];
                    UpdateControlData(ctrlNode);
                }

                //
                // Process layout Controls
                //


                XmlElement eltLayoutCtrlInfo = scrInfoNode.SelectSingleNode("lci") as XmlElement;
                // The lci element is optional. When it is absent, no layout control is updated.
                if(eltLayoutCtrlInfo != null && eltLayoutCtrlInfo.ChildNodes != null) {
                    if(eltLayoutCtrlInfo.ChildNodes.Count > 0)
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Processing Layout Control Information...");
                    for (int i = 0; i < eltLayoutCtrlInfo.ChildNodes.Count; i++)
                    {
                        ctrlNode = eltLayoutCtrlInfo.ChildNodes[i];
                        UpdateLayoutControlData(ctrlNode);
                    }
                }


            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-USD-10", ex);
                throw;
            }

        }

        /// <summary>
        /// This method will be used to update the Control data information from screen node to appropirate CInputControl.
        /// </summary>
        /// <param name="controlNode">Control Node</param>
        protected void UpdateControlData(XmlNode controlNode)
        {
            string traceMethodName = string.Empty;

            try
            {
                #region Logging

                traceMethodName = "UpdateControlData(XmlNode)";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // The control ID comes from the n attribute of the control node. A node without
                // that attribute throws here, and the exception is logged under CILBO-UCD-10.
                String controlID = controlNode.Attributes["n"].Value;

                // The control is first looked up with GetControlX. Two standard context controls
                // are tried as a fallback only when that lookup returns null.
                IControl ctrl = GetControlX(controlID);

                if (ctrl == null)
                {
                    //Check for standard controls
                    switch (controlID)
                    {
                        // ctxtswrole and ctxtswouinstance resolve to the _ctxtswrole and
                        // _ctxtswouinstance fields when those fields are set. Any other unknown ID
                        // stays null.
                        case "ctxtswrole":
                            if(_ctxtswrole != null)
                                ctrl = _ctxtswrole;
                            break;
                        case "ctxtswouinstance":
                            if(_ctxtswouinstance != null)
                                ctrl = _ctxtswouinstance;
                            break;
                    }

                    // When no control is found, the node is ignored after an info trace. The
                    // caller carries on with the next node.
                    if (ctrl == null)
                    {
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, 
                            string.Format("ControlId:\"{0}\" does not found...", controlID));
                        return;
                    }
                }

                // The control itself reads its data from the node.
                ctrl.UpdateControlData(controlNode);
                ctrl = null;
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, 
                    string.Format("Updated the data for ControlID:\"{0}\" ... ", controlID));
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-UCD-10", ex);
                throw;
            }
        }

        /// <summary>
        /// This method will be used to update the Layout Control data information from screen node to appropirate CLayoutControl.
        /// </summary>
        /// <param name="layoutControlNode">Layout Control Node</param>
        protected void UpdateLayoutControlData(XmlNode layoutControlNode)
        {
            string traceMethodName = string.Empty;
            try
            {
                #region Logging

                traceMethodName = "UpdateLayoutControlData(XmlNode)";

                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, traceMethodName);

                #endregion

                // The layout control ID also comes from the node's n attribute.
                String controlID = layoutControlNode.Attributes["n"].Value;

                // Layout controls are resolved through GetLayoutControl rather than GetControlX,
                // and there is no standard-control fallback here.
                ILayoutControl layoutCtrl = GetLayoutControl(controlID);

                // A missing layout control is traced and skipped, so one unknown node does not
                // stop UpdateScreenData from processing the rest.
                if(layoutCtrl != null) {
                    layoutCtrl.UpdateControlData(layoutControlNode);
                    layoutCtrl = null;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                        string.Format("Updated the data for Layout ControlID:\"{0}\" ... ", controlID));
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory,
                            string.Format("Layout ControlId:\"{0}\" does not found...", controlID));
                    return;
                }
           
            }
            catch (Exception ex)
            {
                LogTraceException(traceMethodName, "CILBO-ULCD-10", ex);
                throw;
            }
        }


		#endregion

	}
}

/*
 * Keeps a set of named UI windows for one session and routes every screen, subscription, transfer
 * and broker call to whichever window is current. Setting WindowName picks the current window and
 * creates it on first use, and the constructor registers "DEFAULT" so there is a current window
 * from the start. Each public member writes a trace line first, then delegates to CurrentWindow.
 * On any exception it writes an error trace, posts a coded message to the session's message object
 * through LogTraceException, and rethrows the original exception. DisposeWindow, ResetWindow and
 * Dispose remove windows and dispose them.
 */
using System;
using System.Collections.Generic;
using Norvano.VW.RT.Web.Logger;
using System.Xml;
using System.Web.Configuration;


namespace Norvano.VW.RT.Web.Core
{   
    /// <summary>
    /// Marked serializable, so the window dictionary and every UIWindow it holds go with an
    /// instance wherever it is serialized.
    /// </summary>
    [Serializable]
    sealed class WindowModel : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Empty until the constructor body sets it, so it is the category used for every trace and
        /// error entry after construction.
        /// </summary>
        private string _traceCategory = string.Empty;

        /// <summary>
        /// Key into _uiWindows for the active window; it starts as "DEFAULT", which the constructor
        /// adds, so CurrentWindow can resolve right away.
        /// </summary>
        private string _currentWindowName = "DEFAULT";        

        /// <summary>
        /// One UIWindow per window name; each window keeps its own screen objects, subscriptions
        /// and broker state, which is why switching WindowName switches all of them.
        /// </summary>
        private Dictionary<string, UIWindow> _uiWindows = new Dictionary<string, UIWindow>();

        /// <summary>
        /// Filled lazily from the session on the first logged error and reused for the rest of this
        /// object's life.
        /// </summary>
        private IMessage _iMessageObj;

        #endregion

        #region Properties

        /// <summary>
        /// Setting a name selects that window and creates it if needed; windows that are not
        /// current are kept. For example, setting "Orders" adds UIWindow("Orders") and makes it
        /// current, and setting "DEFAULT" afterwards leaves "Orders" in place for a later switch.
        /// </summary>
        public string WindowName
        {
            get
            {
                return _currentWindowName;
            }
            set
            {
                // Only unknown names get a new window, so setting an existing name never resets
                // that window's state.
                if (!_uiWindows.ContainsKey(value))
                {
                    _uiWindows.Add(value, new UIWindow(value));
                }
                _currentWindowName = value;
            }
        }

        /// <summary>
        /// Index kept per window: reading or writing it affects only the current window and throws
        /// if that window has been removed.
        /// </summary>
        public long RequestedILBOIndex
        {
            get
            {
                return CurrentWindow.RequestedILBOIndex;
            }
            set
            {
                CurrentWindow.RequestedILBOIndex = value;
            }
        }

        /// <summary>
        /// Resolves the current name against the dictionary on every access, so a later WindowName
        /// change or DisposeWindow call is seen right away.
        /// </summary>
        public UIWindow CurrentWindow
        {
            get
            {
                string _traceMessage = string.Empty;
                try
                {
                    _traceMessage = string.Format("Prop CurrentWindow (_currentWindow={0})", _currentWindowName);
                    TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);

                    // The name can be missing after DisposeWindow or ResetWindow removes the
                    // current window. The property then throws until WindowName is set again.
                    if (_uiWindows.ContainsKey(_currentWindowName))
                    {
                        return _uiWindows[_currentWindowName];
                    }
                    else
                    {
                        throw new Exception(string.Format("Window Name \"{0}\" Not Found", _currentWindowName));
                    }
                }
                catch (Exception _traceException)
                {
                    // A caller that reaches this through another public member logs the failure
                    // again under its own code, so a missing window produces two messages.
                    LogTraceException(_traceMessage, "WM-CW-10", _traceException);
                    throw;
                }
            }
        }

        /// <summary>
        /// Read-only view of the current window's link information. There is no setter, so it
        /// changes only through the window's own link calls.
        /// </summary>
        public CSubscribeLinkInfo SubscribeLinkInfo
        {
            get
            {
                return CurrentWindow.SubscribeLinkInfo;
            }
        }

        #endregion        
        
        #region Constructors and Destructors
        /// <summary>
        /// Field initializers have already created the empty dictionary, so the body only sets the
        /// trace category and registers the default window.
        /// </summary>
        public WindowModel()
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = "ctor()";
                _traceCategory = "WindowModel()";
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                // Must use the same key as the initial _currentWindowName; otherwise every
                // CurrentWindow access would throw from the start.
                _uiWindows.Add("DEFAULT", new UIWindow("DEFAULT"));
             }
            catch (Exception _traceException)
            {
               LogTraceException(_traceMessage, "WM-GNSI-10", _traceException);
                throw;
            }
        }        

        #endregion
        #region Public Methods

        /// <summary>
        /// Delegates to the current window; any screen object it returns belongs to that window and
        /// not to the others.
        /// </summary>
        public IILBO GetScreenObject(String componentName, String activityName, String ilboCode, int extendedActivityType)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("GetScreenObject(componentName={0}, activityName={1}, ilboCode={2}, extendedActivityType={3})", componentName, activityName, ilboCode, extendedActivityType);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.GetScreenObject(componentName, activityName, ilboCode,extendedActivityType);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GSO-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Returns the current window's string result; segmentName and responseDocument are passed
        /// through but not written to the trace line.
        /// </summary>
        public string DisposeScreenObject(string activityName, string ilboCode, string segmentName, XmlDocument responseDocument)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("DisposeScreenObject(activityName={0}, ilboCode={1})", activityName, ilboCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.DisposeScreenObject(activityName, ilboCode, segmentName, responseDocument);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-DSO-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Applies to the current window only; other windows keep their screen order.
        /// </summary>
        public void Rearrange(String activityName, String ilboCode)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("Rearrange(activityName={0}, ilboCode={1})", activityName, ilboCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.Rearrange(activityName, ilboCode);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-RArr-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Resets the object broker of the current window only; other windows keep theirs.
        /// </summary>
        public void ResetObjectBroker()
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = "ResetObjectBroker()";
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.ResetObjectBroker();
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-ROB-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// The count covers the current window's screen objects only, not all windows together.
        /// </summary>
        public long GetNumScreenObjects()
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = "GetNumScreenObjects()";
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.GetNumScreenObjects();
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GNSO-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// All six out values come from the current window. If the call throws, the exception is
        /// logged and rethrown, and the caller never reads the out values.
        /// </summary>
        public void GetScreenObjInfo(long screenObjectIndex, out String componentName, out String componentDesc,
                          out String activiyName, out String activityDesc, out String ilboCode, out String ilboDesc)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("GetScreenObjInfo(lScreenObjectIndex={0})", screenObjectIndex);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.GetScreenObjInfo(screenObjectIndex, out componentName, out componentDesc,
                                                                 out activiyName, out activityDesc, out ilboCode, out ilboDesc);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GSOI-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Four-argument form with component name and extended activity type; the two-argument
        /// overload further down only takes activity and ILBO code.
        /// </summary>
        public IILBO GetScreenObjectEx(String componentName, String activityName, String ilboCode, int extendedActivityType)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("GetScreenObjectEx(componentName={0}, activityName={1}, ilboCode={2}, extendedActivityType={3})", componentName, activityName, ilboCode, extendedActivityType);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.GetScreenObjectEx(componentName, activityName, ilboCode, extendedActivityType);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GSOEx-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Counts instances of the given activity and ILBO code in the current window only.
        /// </summary>
        public long GetNumScreenInstance(String activityName, String ilboCode)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("GetNumScreenInstance(activityName={0}, ilboCode={1})", activityName, ilboCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.GetNumScreenInstance(activityName, ilboCode);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GNSI-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Passes parent and child names straight to the current window; this layer applies no
        /// parent-child rule of its own.
        /// </summary>
        public IILBO GetEDKScreenObject(String activityName, String ilboCode, String parentActivityName, String parentILBOCode)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("GetEDKScreenObject(activityName={0}, ilboCode={1}, parentActivityName={2}, parentILBOCode={3})", activityName, ilboCode, parentActivityName, parentILBOCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.GetEDKScreenObject(activityName, ilboCode, parentActivityName, parentILBOCode);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GEDKSO-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Returns the current window's long result, which SubscribeData takes as its subscription
        /// id.
        /// </summary>
        public long SubscribeLink(String parentActivityName, String parentILBOCode, String childActivityName, String childILBOCode, String linkId)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("SubscribeLink(parentActivityName={0}, parentILBOCode={1}, childActivityName={2}, childILBOCode={3}, linkId={4})", parentActivityName, parentILBOCode, childActivityName, childILBOCode, linkId);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.SubscribeLink(parentActivityName, parentILBOCode, childActivityName, childILBOCode, linkId);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-SL-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// The trace line records only the subscription id and data item name; the flow direction,
        /// control and view values are passed on without being logged.
        /// </summary>
        public void SubscribeData(Int64 lSubscriptionID, String sDataItemName, FlowAttribute flowDir,
                                   bool bRetrieveMultiple, String sILBOCode, String sControlID, String viewName)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("SubscribeData(lSubscriptionID={0}, sDataItemName={1})", lSubscriptionID, sDataItemName);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.SubscribeData(lSubscriptionID, sDataItemName, flowDir, bRetrieveMultiple, sILBOCode, sControlID, viewName);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-SD-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// transferDir is turned into text with ToString only for the trace line; the enum value
        /// itself goes to the window unchanged.
        /// </summary>
        public void Transfer(TransferDirection transferDir, String childActivityName, String childILBOCode)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("Transfer(transferDir={0}, sChildActivityName={1}, sChildILBOCode={2})", transferDir.ToString(), childActivityName, childILBOCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.Transfer(transferDir, childActivityName, childILBOCode);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-Tr-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Removes the subscription for the child activity and ILBO code in the current window.
        /// </summary>
        public void RemoveSubscription(String childActivityName, String childILBOCode)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("RemoveSubscription(sChildActivityName={0}, sChildILBOCode={1})", childActivityName, childILBOCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.RemoveSubscription(childActivityName, childILBOCode);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-RS-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Same as RemoveSubscription, but also passes a specific ILBO instance id to the current
        /// window.
        /// </summary>
        public void RemoveSubscriptionEx(String childActivityName, String childILBOCode, Int64 ilboInstanceId)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("RemoveSubscriptionEx(sChildActivityName={0}, sChildILBOCode={1}, lILBOInstanceId={2})", childActivityName, childILBOCode, ilboInstanceId);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.RemoveSubscriptionEx(childActivityName, childILBOCode, ilboInstanceId);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-RSEx-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Resets the data broker of the current window only; other windows keep theirs.
        /// </summary>
        public void ResetDataBroker()
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = "ResetDataBroker()";
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                CurrentWindow.ResetDataBroker();
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-ReStDB-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Two-argument overload that looks up by activity and ILBO code only.
        /// </summary>
        public IILBO GetScreenObjectEx(String activityName, String ilboCode)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("GetScreenObjectEx(activityName={0}, ilboCode={1})", activityName, ilboCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.GetScreenObjectEx(activityName, ilboCode);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GSOEx-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Two-argument overload of GetScreenObject; it shares the error code used by the
        /// four-argument form.
        /// </summary>
        public IILBO GetScreenObject(String activityName, String ilboCode)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("GetScreenObjectEx(activityName={0}, ilboCode={1})", activityName, ilboCode);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                return CurrentWindow.GetScreenObject(activityName, ilboCode);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-GSO-10", _traceException);
                throw;
            }
        }

        /// <summary>
        /// Works on any name, including the current one. An unknown name makes the indexer throw,
        /// and that is logged and rethrown. After the current window is removed, CurrentWindow
        /// throws until WindowName is set again.
        /// </summary>
        public void DisposeWindow(string windowName)
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = string.Format("DisposeWindow(windowName={0})", windowName);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);
                // Disposes the window before its entry is cleared and removed, so its resources
                // are released while it can still be reached.
                _uiWindows[windowName].Dispose();
                _uiWindows[windowName] = null;
                _uiWindows.Remove(windowName);
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-DW-10", _traceException);
                throw;
            }
        }        

        /// <summary>
        /// Keeps only the current window. For example, with DEFAULT, A and B registered and A
        /// current, DEFAULT and B are disposed and removed, and A remains.
        /// </summary>
        public void ResetWindow()
        {
            string _traceMessage = string.Empty;
            try
            {
                _traceMessage = "ResetWindow()";
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, _traceMessage);

                // Iterates over a copy of the keys because the loop removes entries, and changing
                // a Dictionary while enumerating its own Keys throws.
                List<string> _windowNameList = new List<string>(_uiWindows.Keys);                

                foreach (string _windowName in _windowNameList)
                {
                    // Ordinal comparison, so the match is exact and case-sensitive: "Orders" and
                    // "orders" are different windows.
                    if (string.CompareOrdinal(_windowName, WindowName) != 0)
                    {
                        this.DisposeWindow(_windowName);
                        // DisposeWindow has already removed the key, so this indexer assignment
                        // adds it back with a null value, and the next Remove takes it out again.
                        _uiWindows[_windowName] = null;
                        _uiWindows.Remove(_windowName);
                    }
                }
            }
            catch (Exception _traceException)
            {
                LogTraceException(_traceMessage, "WM-RW-10", _traceException);
                throw;
            }
        }        

        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Every catch block calls this before rethrowing: it writes an error trace, then adds a
        /// message for the client under the caller's error code.
        /// </summary>
        private void LogTraceException(string traceMessage, string errorCode, Exception ex)
        {
            TraceLogger.WriteError(TraceLogger.ILWMSwitch, _traceCategory, string.Format("{0} - {1}", traceMessage, ex.Message));

            //Set the message to the Session to show error on client side
            if (_iMessageObj == null)
            {
                // Needs an HTTP request with a session that holds an ISessionManager under
                // "SessionManager"; the message object fetched here is cached in _iMessageObj.
                ISessionManager iSessionManagerObj = (ISessionManager)System.Web.HttpContext.Current.Session["SessionManager"];
                _iMessageObj = iSessionManagerObj.GetMessageObject();
            }

            // The text is the failing call's trace message plus the exception message, so the
            // client sees which call failed and with which arguments.
            _iMessageObj.AddMessage(errorCode, string.Format("{0} - {1}", traceMessage, ex.Message), _traceCategory, "Contact Runtime Support", "5");
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Suppresses finalization after the managed cleanup, because nothing is left to release
        /// later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released; all the cleanup is managed windows.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Copies the keys first because DisposeWindow removes entries while the loop runs.
                List<string> _windowNameList = new List<string>(_uiWindows.Keys);

                foreach (string _windowName in _windowNameList)
                {
                    // Goes through DisposeWindow, so a window that throws on Dispose is logged and
                    // the exception ends the loop, leaving the remaining windows undisposed.
                    DisposeWindow(_windowName);
                    _uiWindows[_windowName] = null;
                }

                // Empties the dictionary, including the null entries the loop re-adds, so any
                // member that reads CurrentWindow afterwards throws.
                _uiWindows.Clear();
            }
        }

        #endregion       
    }    
}

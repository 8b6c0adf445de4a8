/*
 * Keeps, for one window, a stack of open screen objects together with the activity objects that
 * create them, plus the data links between a child screen and the parent screen it was opened
 * from. Screens are pushed by GetScreenObject, GetScreenObjectEx and GetEDKScreenObject. They are
 * popped from the top by DisposeScreenObject, Rearrange, ResetObjectBroker or Dispose, and each
 * pop disposes the screen through its activity and drops its subscription entry. A link is built
 * by calling SubscribeLink, which makes its entry the current one, and then SubscribeData once per
 * data item; Transfer later finds the entry again from the child's instance count and copies
 * values forward into the child or back into the parent's controls. Subscription keys are
 * "activity~ilbo" for a first instance and "activity~ilbo~n" for later ones, so the instance
 * numbers kept on the stack tie screens to their links. Errors in the public methods are traced,
 * added to the session's message object and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Xml;
using System.Security.Cryptography;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.UIMetaData;

namespace Norvano.VW.RT.Web.Core {
        /// <summary>
        /// The stack, both activity maps and the current link are plain fields with no locking, so
        /// calls on one window run one at a time.
        /// </summary>
        [Serializable]
        public sealed class UIWindow : IDisposable
      {
         /// <summary>
         /// Message object read from the session's SessionManager the first time an error is
         /// logged, then reused for every later error.
         /// </summary>
         private IMessage _iMessageObj;
         /// <summary>
         /// One-based position in the screen stack that the caller asks for; zero or less turns it
         /// off. GetScreenObject returns that entry directly when its names match, and Rearrange
         /// uses that entry's instance number as the limit for how far it pops. A value above the
         /// stack count makes the ArrayList indexer throw.
         /// </summary>
         public long RequestedILBOIndex { get; set; }
         /// <summary>
         /// The current subscription link: the entry last chosen by SubscribeLink or Transfer. It
         /// is null after Dispose.
         /// </summary>
         public CSubscribeLinkInfo SubscribeLinkInfo
         {
            get
            {
               return m_pobjCurrSubLink;
            } 
         }
    #region Private Fields
         /// <summary>
         /// Category for trace and error messages; the constructor sets it to "UIWindow(name)".
         /// </summary>
         private string _traceCategory = string.Empty;
         private string _windowName = string.Empty;
         /// <summary>
         /// Screen stack of CILBOObject records, bottom first, so the last element is the top.
         /// Searches by name run from the top so that the latest instance wins, and every disposal
         /// removes the last element.
         /// </summary>
         private ArrayList m_vectILBOs = new ArrayList ();
         /// <summary>
         /// Activity objects keyed by activity name. They are created lazily by the GetScreenObject
         /// family and shared by all screens of that activity, and the map is cleared when
         /// DisposeScreenObject empties the stack.
         /// </summary>
         private Hashtable m_mapActivities = new Hashtable ();
         /// <summary>
         /// Extension-kit activities by name, filled by GetEDKScreenObject and by type 1 launches.
         /// Disposal uses this map for screens whose ICT_EDKSCREEN flag is TRUE.
         /// </summary>
         private Hashtable m_mapEDKActivities = new Hashtable ();
         /// <summary>
         /// CSubscribeLinkInfo entries keyed "childActivity~childIlbo" for a first instance or
         /// "childActivity~childIlbo~instance" for later ones.
         /// </summary>
         private Hashtable m_mapSubscribeLinks = new Hashtable ();
         /// <summary>
         /// Starts as an empty link, so SubscribeData has a target even before SubscribeLink has
         /// run.
         /// </summary>
         private CSubscribeLinkInfo m_pobjCurrSubLink= new CSubscribeLinkInfo();

    #endregion

    /// <summary>
    /// Stack record for one open screen: the names it was opened under, the screen object and its
    /// instance number. GetScreenObjectEx numbers each further screen with the same names one
    /// higher than the topmost match.
    /// </summary>
    [Serializable]
    private sealed class CILBOObject
      {
         // UIWindow record
         public string m_bstILBOCode;
         public string m_bstActivityName;
         public IILBO m_smpILBO;
         /// <summary>
         /// Stays 1 unless GetScreenObjectEx found an earlier record with the same names. Disposal
         /// passes this value to RemoveSubscriptionEx and one less than it to DisposeILBOEx.
         /// </summary>
         public long m_instanceId = 1;
      }

        /// <summary>
        /// One subscribed data item. It is stored in a list filed under the link's flow direction,
        /// control id and view name.
        /// </summary>
        [Serializable]
        private sealed class CSubData
        {
            //UIWindow record
            public string m_bstDataitem;
            public bool m_bRetrieveMultiple;
        }

    /// <summary>
    /// Stores the window name and builds the trace category from it; any failure is logged and
    /// rethrown.
    /// </summary>
    public UIWindow(string windowName)
        {
            string traceMessage = string.Empty;

            try
            {
                traceMessage = "ctor()";
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
                _windowName = windowName;
                _traceCategory = string.Format("UIWindow({0})", windowName);
            }
            catch (Exception exe)
            {
                LogTraceException(traceMessage, "ctor", exe);
                throw;
            }
        }
        /// <summary>
        /// Returns an existing screen when one matches, otherwise opens a new one and pushes it.
        /// The RequestedILBOIndex entry is tried first, then the stack from the top. Only when both
        /// miss is an activity looked up or created and asked for a new screen, so repeated calls
        /// with the same names return the same object.
        /// </summary>
        public  IILBO GetScreenObject(string componentName, string activityName, string ilboCode, int extendedActivityType)
        {
            string traceMessage = string.Empty;
            System.Runtime.Remoting.ObjectHandle tObject = null;

            try
            {
                traceMessage = string.Format("GetScreenObject(componentName={0}, activityName={1}, ilboCode={2}, extendedActivityType={3})", componentName, activityName, ilboCode, extendedActivityType);
                TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
                
                long instanceId = 0;
              
         // The requested entry is returned only when both its activity name and its ILBO code
         // match; a mismatch falls through to the search below.
         if (RequestedILBOIndex > 0)
         {
            if (((UIWindow.CILBOObject )m_vectILBOs[(int )RequestedILBOIndex-1]).m_bstActivityName == activityName && ((UIWindow.CILBOObject)m_vectILBOs[(int)RequestedILBOIndex - 1]).m_bstILBOCode == ilboCode)
            {
                return ((UIWindow.CILBOObject)m_vectILBOs[(int)RequestedILBOIndex - 1]).m_smpILBO;
            }
         }
            // A "session::" prefix (nine characters) names an activity held in the session, and
            // records store the name without it. For example, "session::Orders" is searched for as
            // "Orders".
            string searchName = activityName.StartsWith("session::", StringComparison.CurrentCultureIgnoreCase) ? activityName.Substring(9) : activityName;
            // Searching from the top returns the most recent screen with these names.
            for (int i = m_vectILBOs.Count-1; i >=0 ; i--)
            {
                if (((UIWindow.CILBOObject )m_vectILBOs[i]).m_bstActivityName == searchName && ((UIWindow.CILBOObject)m_vectILBOs[i]).m_bstILBOCode == ilboCode)
                {
                     return ((UIWindow.CILBOObject)m_vectILBOs[i]).m_smpILBO;
                }
                   
            }

            // The map is checked with the name as given, and a missing key reads as null. Session
            // entries are stored under the short name, so for a prefixed name this test always
            // passes and the activity is read from the session again each time a new screen is
            // opened.
            if (m_mapActivities[activityName] == null)
            {
                if (activityName.StartsWith("session::", StringComparison.CurrentCultureIgnoreCase))
                {
                    activityName = activityName.Substring(9);
                    // The session value is stored as is. If the session has no such entry, the map
                    // holds null and the GetILBO call below throws.
                    m_mapActivities[activityName] = HttpContext.Current.Session[activityName];
                }
            else if(!string.IsNullOrEmpty(componentName) && extendedActivityType == (int)CExtendedActivityType.DOCUMENT)
                {
                    // Document activities are built directly from the component name, activity
                    // name and type.
                    m_mapActivities[activityName] = new CActivity(componentName, activityName, extendedActivityType);
                }
            else if(!string.IsNullOrEmpty(componentName) && extendedActivityType == (int)ILBOType.edk)
                {
                    // Extension-kit activities come from the RVWEDK assembly and are kept in both
                    // maps. SetLaunchContext is found by reflection and called with the component
                    // and activity names only when the loaded type has that method.
                    tObject = Activator.CreateInstance("RVWEDK", "RVWEDK.CActivity");
                    m_mapActivities[activityName] = m_mapEDKActivities[activityName] = tObject.Unwrap();

                    Type tMappActivity = m_mapActivities[activityName].GetType();
                    System.Reflection.MethodInfo minfo = tMappActivity.GetMethod("SetLaunchContext");
                    if (minfo != null)
                        minfo.Invoke(m_mapActivities[activityName], new object[] { componentName, activityName });
                    minfo = null;
                    tMappActivity = null;
                }
                else
                {
                    // Default case: the activity name is both the assembly name and the namespace
                    // of its "activity" type. For example, "Sales" loads "Sales.activity" from the
                    // assembly "Sales".
                    tObject = Activator.CreateInstance(activityName, activityName + ".activity");
                    m_mapActivities[activityName] = (IActivity)tObject.Unwrap();
                }
            }
         UIWindow.CILBOObject ilboRecord = new UIWindow.CILBOObject();
            if (instanceId > 0)
            {
                ilboRecord.m_smpILBO = ((IActivityEx)m_mapActivities[activityName]).GetILBOEx(ilboCode, instanceId);
            ilboRecord.m_instanceId = instanceId = instanceId + 1;
            }
            else
            {
                // The activity creates a fresh screen object here, and the record keeps its
                // default instance number.
                ilboRecord.m_smpILBO = ((IActivity)m_mapActivities[activityName]).GetILBO(ilboCode);
            }
            
            // The ICT_EDKSCREEN context value decides later which activity map disposal goes
            // through.
            if ( extendedActivityType == (int)ILBOType.edk)
            {
                ilboRecord.m_smpILBO.SetContextValue("ICT_EDKSCREEN", "TRUE");
            }
            else
            {
                ilboRecord.m_smpILBO.SetContextValue("ICT_EDKSCREEN", "FALSE");
            }
            // The activity name is stored after any session prefix was removed, so later searches
            // find it under the short name.
            ilboRecord.m_bstILBOCode = ilboCode;
            ilboRecord.m_bstActivityName = activityName;
            // Pushed on top, so this becomes the screen that DisposeScreenObject removes next.
            m_vectILBOs.Add(ilboRecord);
            return ilboRecord.m_smpILBO;
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-GSO-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Has two modes. If either name is empty, nothing is removed: the top screen is fetched and
      /// its target URL is returned. Otherwise the top record is popped and its screen disposed,
      /// and the method returns the URL of the screen now on top, or an empty string when the stack
      /// is empty or the new top is a login screen. Both modes need a non-empty stack; on an empty
      /// one the index -1 throws.
      /// </summary>
      public string DisposeScreenObject(string activityName, string ilboCode, string segmentName, System.Xml.XmlDocument responseDocument)
      {
          string traceMessage = string.Empty;
          
          try
          {
              traceMessage = string.Format("DisposeScreenObject(activityName={0}, ilboCode={1})",activityName, ilboCode);
              TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);

              // activityName if "" and ilboCode is "" then dispose the top ilboObject in vectILBOs
              IILBO iilbo = null;
              string targetUrl = string.Empty;
              IILBO ILBO;
              string edkFlag = string.Empty;
              long pinstanceId = 1;

              if (activityName == string.Empty || ilboCode == string.Empty)
              {
                  // GetScreenObject finds the top record by its names, so this returns the
                  // existing screen rather than opening one. The exception is when
                  // RequestedILBOIndex points at another entry with the same names, which is
                  // returned instead.
                  iilbo = GetScreenObject(((UIWindow.CILBOObject)(m_vectILBOs[m_vectILBOs.Count - 1])).m_bstActivityName, ((UIWindow.CILBOObject)(m_vectILBOs[m_vectILBOs.Count - 1])).m_bstILBOCode);
                  
                  targetUrl = Utility.CoreUtils.GetAbsoluteTargetURL(iilbo, string.Empty, segmentName, responseDocument);
              }
              else
              {
                  // The instance number and screen come from the top record, not from the names
                  // passed in. The names choose only the activity and subscription key, and the
                  // record removed is always the top one.
                  pinstanceId = ((UIWindow.CILBOObject)(m_vectILBOs[m_vectILBOs.Count - 1])).m_instanceId;
                  ILBO = ((UIWindow.CILBOObject)(m_vectILBOs[m_vectILBOs.Count - 1])).m_smpILBO;
                  // The flag was set when the screen was pushed. A null value takes the
                  // non-extension path below.
                  edkFlag = (string)ILBO.GetContextValue("ICT_EDKSCREEN");
                  
                  try
                  {
                      // Extension screens are disposed through the extension map when it holds the
                      // activity, falling back to the main map. When IsIEDKSchema() is true they
                      // take the plain path instead.
                      if (edkFlag != null && edkFlag.ToLower() == "true" && !Norvano.VW.RT.Web.Utility.CoreUtils.IsIEDKSchema())
                      {

                          // Later instances use the instance form. For instance 3, the key "A~C~3"
                          // is removed and DisposeILBOEx gets 2, the same number GetScreenObjectEx
                          // passed to GetILBOEx when it created instance 3.
                          if (pinstanceId > 1)
                          {
                              RemoveSubscriptionEx(activityName, ilboCode, pinstanceId);
                              ((IActivityEx)(m_mapEDKActivities[activityName] ?? m_mapActivities[activityName])).DisposeILBOEx(ilboCode, pinstanceId - 1);
                          }
                          else
                          {
                              RemoveSubscription(activityName, ilboCode);
                              ((IActivity)(m_mapEDKActivities[activityName] ?? m_mapActivities[activityName])).DisposeILBO(ilboCode);
                          }

                      }
                      else
                      {
                          // Same instance rules as above, but only through the main activity map.
                          if (pinstanceId > 1)
                          {
                              RemoveSubscriptionEx(activityName, ilboCode, pinstanceId);
                              ((IActivityEx)m_mapActivities[activityName]).DisposeILBOEx(ilboCode, pinstanceId - 1);
                          }
                          else
                          {
                              RemoveSubscription(activityName, ilboCode);
                              ((IActivity)m_mapActivities[activityName]).DisposeILBO(ilboCode);
                          }
                      }
                  }
                  catch (Exception exe)
                  {
                      // Removing the ILBOObject 
                      //Incase of any exception we need to dispose the cilbobject from vector ilbos

                      m_vectILBOs.RemoveAt(m_vectILBOs.Count - 1);

                      // The failed record has already been popped, so the stack no longer lists a
                      // screen whose disposal threw.
                      throw exe;
                  }
                  
                  // Removing the ILBOObject 
                  
                  
                  m_vectILBOs.RemoveAt(m_vectILBOs.Count - 1);

                  // When the last screen goes, all cached activity objects are dropped as well, so
                  // the next open creates fresh ones.
                  if (m_vectILBOs.Count == 0)
                  {
                      m_mapActivities.Clear();
                      m_mapEDKActivities.Clear();
                      targetUrl = string.Empty;
                  }
                  else
                  {
                      // The new top is looked up again through GetScreenObject, which returns its
                      // existing screen, to build the target URL.
                      UIWindow.CILBOObject pILBOobj = (UIWindow.CILBOObject)(m_vectILBOs[m_vectILBOs.Count - 1]);
                      
                      ILBO = pILBOobj.m_smpILBO;
                      // Skipped when the new top's activity is "login" or its ILBO code is
                      // "ezelogin"; in that case targetUrl stays empty.
                      if (!string.Equals(pILBOobj.m_bstActivityName, "login", StringComparison.Ordinal) && !string.Equals(pILBOobj.m_bstILBOCode, "ezelogin", StringComparison.Ordinal))
                      {
                          edkFlag = (string)(ILBO).GetContextValue("ICT_EDKSCREEN");
                          iilbo = GetScreenObject(pILBOobj.m_bstActivityName, pILBOobj.m_bstILBOCode);
                          targetUrl = Utility.CoreUtils.GetAbsoluteTargetURL(iilbo, string.Empty, segmentName, responseDocument);
                      }
                  }
                  
              }
              
              
              // ICT_POSTHELPTASK is cleared on whichever screen the URL was built for. When no URL
              // was built, nothing is cleared.
              if (iilbo != null)
              {
                  iilbo.SetContextValue("ICT_POSTHELPTASK", string.Empty);
              }
              return targetUrl;
          }
          catch (Exception ex)
          {
              LogTraceException(traceMessage, "UIW-DSO-10", ex);
              throw;
          }
      }

      /// <summary>
      /// Pops and disposes screens from the top until the top one has the given names, and leaves
      /// that screen open; if no record matches, the stack is emptied. For example, take the stack
      /// A/X#1, B/Y#1, A/X#2, C/Z#1. With RequestedILBOIndex 0, only C/Z is popped. With
      /// RequestedILBOIndex 1 the limit is instance 1, so C/Z, A/X#2 and B/Y are popped and A/X#1
      /// stays. The activity maps are not cleared here even when the stack empties.
      /// </summary>
      public  void Rearrange(string activityName, string ilboCode)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "Rearrange(activityName={0}, ilboCode={1})",  activityName, ilboCode);
            TraceLogger.Write (TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            string ActivityName="" ;
            string ILBOCode ="";
            IILBO ILBO;
            string edkFlag = "";
            long requestedILBOInstanceId = 0;
            long instanceId = 0;
            // The instance limit applies only when the requested entry has the same names.
            // Otherwise requestedILBOInstanceId stays 0 and the first matching record stops the
            // loop.
            if (RequestedILBOIndex > 0)
            {
                if (((UIWindow.CILBOObject)(m_vectILBOs[(int)RequestedILBOIndex - 1] ) ).m_bstActivityName == activityName && ((UIWindow.CILBOObject)(m_vectILBOs[(int)RequestedILBOIndex - 1])).m_bstILBOCode == ilboCode)
                {
                    requestedILBOInstanceId = ((UIWindow.CILBOObject)(m_vectILBOs[(int)RequestedILBOIndex - 1]) ).m_instanceId;
                }
            }
            while (m_vectILBOs.Count > 0)
            {
                int reqUIL= m_vectILBOs.Count - 1;
                if (((UIWindow.CILBOObject)(m_vectILBOs[reqUIL])).m_bstActivityName != activityName || ((UIWindow.CILBOObject)(m_vectILBOs[reqUIL])).m_bstILBOCode != ilboCode || (requestedILBOInstanceId != 0 && ((UIWindow.CILBOObject)(m_vectILBOs[reqUIL])).m_instanceId > requestedILBOInstanceId))
                {
                    ActivityName = ((UIWindow.CILBOObject)(m_vectILBOs[reqUIL])).m_bstActivityName;
                    ILBOCode = ((UIWindow.CILBOObject)(m_vectILBOs[reqUIL])).m_bstILBOCode;
                    ILBO = ((UIWindow.CILBOObject)(m_vectILBOs[reqUIL])).m_smpILBO;
                    instanceId = ((UIWindow.CILBOObject)(m_vectILBOs[reqUIL])).m_instanceId;

                    // The record is removed before its disposal, so a disposal error leaves it off
                    // the stack and ends the loop with the exception.
                    m_vectILBOs.RemoveAt(reqUIL);
                    edkFlag = (string)ILBO.GetContextValue("ICT_EDKSCREEN");
                    // Each popped screen is disposed under its own record's names. Extension
                    // screens here use only the extension map, with no fallback to the main map as
                    // in DisposeScreenObject.
                    if (edkFlag != null && edkFlag.ToLower() == "true" && !Norvano.VW.RT.Web.Utility.CoreUtils.IsIEDKSchema())
                    {

                        // Instance numbers above 1 use the keyed subscription and DisposeILBOEx
                        // with one less, the same as in DisposeScreenObject.
                        if (instanceId > 1)
                        {
                            RemoveSubscriptionEx(ActivityName, ILBOCode, instanceId);
                            ((IActivityEx)m_mapEDKActivities[ActivityName]).DisposeILBOEx(ILBOCode, instanceId - 1);
                        }
                        else
                        {
                            RemoveSubscription(ActivityName, ILBOCode);
                            ((IActivity)m_mapEDKActivities[ActivityName]).DisposeILBO(ILBOCode);
                        }

                    }
                    else
                    {
                        if (instanceId > 1)
                        {
                            RemoveSubscriptionEx(ActivityName, ILBOCode, instanceId);
                            ((IActivityEx)m_mapActivities[ActivityName]).DisposeILBOEx(ILBOCode, instanceId - 1);
                        }
                        else
                        {
                            RemoveSubscription(ActivityName, ILBOCode);
                            ((IActivity)m_mapActivities[ActivityName]).DisposeILBO(ILBOCode);
                        }
                    }
                }
                else
                    break;
            }
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-ReArr-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Empty names match no record whose names are set, so Rearrange pops and disposes every such
      /// screen. The stack and both activity maps are then cleared. Subscription links are left for
      /// ResetDataBroker.
      /// </summary>
      public void ResetObjectBroker()
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = "ResetObjectBroker()";
            TraceLogger.Write (TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            Rearrange (string.Empty, string.Empty);
            m_vectILBOs.Clear ();
            m_mapActivities.Clear();
            m_mapEDKActivities.Clear();
         }
         catch(Exception ex)
         {
             LogTraceException(traceMessage, "UIW-ROB-10", ex);
             throw;
         }
         
      }
      /// <summary>
      /// The number of records on the stack, which is also the highest valid one-based index for
      /// GetScreenObjInfo and RequestedILBOIndex. Errors here are rethrown wrapped rather than
      /// logged.
      /// </summary>
      public long GetNumScreenObjects()
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = "GetNumScreenObjects()";
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            return m_vectILBOs.Count;
         }
         catch(Exception ex)
         {
            throw new Exception(String.Format("{0}-{1}-{2}", _traceCategory, traceMessage, ex.Message), ex);
         }
      }
      /// <summary>
      /// Reads one stack record by one-based index: the activity name and ILBO code come from the
      /// record, the rest from the screen's ICT_ context values. An index of 0 or above the count
      /// throws, and the error is logged and rethrown.
      /// </summary>
      public void GetScreenObjInfo(long screenObjectIndex, out  string componentName, out  string componentDesc, out  string activiyName, out  string activityDesc, out  string ilboCode, out  string ilboDesc)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "GetScreenObjInfo(lScreenObjectIndex={0})",  screenObjectIndex);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            componentName = (string)((UIWindow.CILBOObject)( m_vectILBOs[(int) screenObjectIndex-1])).m_smpILBO.GetContextValue("ICT_COMPONENTNAME");
            componentDesc =    (string)((UIWindow.CILBOObject)( m_vectILBOs[(int) screenObjectIndex-1])).m_smpILBO.GetContextValue("ICT_COMPONENTDESCRIPTION");
           
            activiyName =           ((UIWindow.CILBOObject)( m_vectILBOs[(int) screenObjectIndex-1])).m_bstActivityName;

            activityDesc =                  (string)((UIWindow.CILBOObject)( m_vectILBOs[(int) screenObjectIndex-1])).m_smpILBO.GetContextValue("ICT_ACTIVITYDESCRIPTION");
                       
                       
            ilboCode    =           ((UIWindow.CILBOObject)( m_vectILBOs[(int) screenObjectIndex-1]) ).m_bstILBOCode;
           
            ilboDesc    =                 (string)((UIWindow.CILBOObject)( m_vectILBOs[(int) screenObjectIndex-1])).m_smpILBO.GetContextValue("ICT_ILBODESCRIPTION");
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-GSOI-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Always opens and pushes a new screen, even when one with the same names is already open.
      /// The topmost record with those names gives the instance number. With none found, the
      /// activity's GetILBO is used and the record keeps instance 1. With instance n found,
      /// GetILBOEx(code, n) is called and the new record gets n + 1, so a first push of A/X
      /// followed by two more gives instances 1, 2 and 3.
      /// </summary>
      public IILBO GetScreenObjectEx(string componentName, string activityName, string ilboCode, int extendedActivityType)
      {
         System.Runtime.Remoting.ObjectHandle  tObject = null;
         string   traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "GetScreenObjectEx(componentName={0}, activityName={1}, ilboCode={2}, extendedActivityType={3})",   componentName, activityName, ilboCode, extendedActivityType);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);

            long instanceId = 0;
            
            // Searching from the top gives the latest instance number for these names.
            for (int i = m_vectILBOs.Count-1; i >=0 ; i--)
            {
               if ( ((UIWindow.CILBOObject )m_vectILBOs[i]).m_bstActivityName == activityName && ((UIWindow.CILBOObject)m_vectILBOs[i]).m_bstILBOCode == ilboCode )
               {
                   instanceId = ((UIWindow.CILBOObject)m_vectILBOs[i]).m_instanceId;
                    break;
               }
            }
            
            // Activity creation follows GetScreenObject, except that the extension branch here
            // does not need a component name.
            if ( m_mapActivities[activityName] == null )
            {
               if(activityName.StartsWith("session::" , StringComparison.CurrentCultureIgnoreCase ))
               {
                  activityName =  activityName.Substring(9);
                  m_mapActivities[activityName] = HttpContext.Current.Session[activityName];
               }
               else if(!string.IsNullOrEmpty ( componentName ) && extendedActivityType == (int)CExtendedActivityType.DOCUMENT )
               {
                  m_mapActivities[activityName] = new CActivity(componentName, activityName, extendedActivityType);
               }
               else if(extendedActivityType == (int)ILBOType.edk )
               {
                   tObject = Activator.CreateInstance("RVWEDK", "RVWEDK.CActivity");
                   m_mapActivities[activityName] = m_mapEDKActivities[activityName] = tObject.Unwrap();

                   Type tMappActivity = m_mapActivities[activityName].GetType();
		            System.Reflection.MethodInfo minfo= tMappActivity.GetMethod("SetLaunchContext");
					if(minfo!=null)
						minfo.Invoke(m_mapActivities[activityName], new object[] { componentName, activityName });
                    minfo = null;
                   tMappActivity = null;
               }
               else
               {
                  tObject = Activator.CreateInstance(activityName,  activityName+".activity" );
                  m_mapActivities[activityName] = (IActivity) tObject.Unwrap();
               }
            }
            UIWindow.CILBOObject ilboRecord = new UIWindow.CILBOObject();
            // Failures in getting the screen are rewrapped with the same message before the outer
            // handler logs them.
            try
            {
                if (instanceId > 0)
                {
                    ilboRecord.m_smpILBO = ((IActivityEx)m_mapActivities[activityName]).GetILBOEx(ilboCode, instanceId);
                    ilboRecord.m_instanceId = instanceId = instanceId + 1;
                }
                else if (instanceId == 0)
                {
                    ilboRecord.m_smpILBO = ((IActivity)m_mapActivities[activityName]).GetILBO(ilboCode);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            

            // Type 1 marks an extension screen; every other type is flagged FALSE.
            if (extendedActivityType != 1)
            {
                ilboRecord.m_smpILBO.SetContextValue("ICT_EDKSCREEN", "FALSE");
            }
            else
            {
                ilboRecord.m_smpILBO.SetContextValue("ICT_EDKSCREEN", "TRUE");
            }

            ilboRecord.m_bstILBOCode = ilboCode;
            ilboRecord.m_bstActivityName = activityName;
            m_vectILBOs.Add(ilboRecord);
            return ilboRecord.m_smpILBO;
         }
         catch (Exception exe)
         {
             LogTraceException(traceMessage, "UIW-GSOEx-10", exe);
             throw;
         }
      }
      
      /// <summary>
      /// Returns the instance number of the topmost record with these names, or 0 when there is
      /// none; because numbers grow up the stack, this is the latest instance. SubscribeLink adds
      /// one to it to key the link for the screen about to open, and Transfer uses it as is for the
      /// screen already open.
      /// </summary>
      public long GetNumScreenInstance(string activityName, string ilboCode)
      {
         string   traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format("GetNumScreenInstance(activityName={0}, ilboCode={1})", activityName, ilboCode);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            long  lNumInstance = 0;
            
            for (int i = m_vectILBOs.Count -1 ; i >= 0; i--)
            {
               if ( ((UIWindow.CILBOObject)m_vectILBOs[i]).m_bstActivityName == activityName && ((UIWindow.CILBOObject)m_vectILBOs[i]).m_bstILBOCode == ilboCode )
               {
                  lNumInstance = ((UIWindow.CILBOObject)m_vectILBOs[i]).m_instanceId;
                  break;
               }
            }
            return lNumInstance;
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-GNSI-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Returns an open screen with these names, or opens one through an RVWEDK broker. The broker
      /// gets the parent screen's names as launch context and is asked for the activity, which then
      /// replaces the broker in the extension map; the main activity map is not touched. The screen
      /// is flagged ICT_EDKSCREEN TRUE, so disposal, when IsIEDKSchema() is false, looks in the
      /// extension map.
      /// </summary>
      public  IILBO GetEDKScreenObject(string activityName, string ilboCode,string parentActivityName,string parentILBOCode)
      {
          System.Runtime.Remoting.ObjectHandle objHandle;
          object objActivity;
          string traceMessage = string.Empty;
          
          try
          {
              traceMessage = string.Format("GetEDKScreenObject(activityName={0}, ilboCode={1}, parentActivityName={2}, parentILBOCode={3})", activityName, ilboCode,parentActivityName,parentILBOCode);
              TraceLogger.Write (TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
              // Unlike GetScreenObject, this search runs from the bottom, so the oldest screen
              // with these names is returned.
              foreach (object ilboObj in m_vectILBOs)
              {
                  if ( ((UIWindow.CILBOObject)ilboObj).m_bstActivityName == activityName && ((UIWindow.CILBOObject)ilboObj).m_bstILBOCode == ilboCode )
                  {
                      return ((UIWindow.CILBOObject)ilboObj).m_smpILBO;
                  }
              }

              //EDK BROKER CONCEPT CHANGE
              if(m_mapEDKActivities[activityName]!=null && m_mapEDKActivities[activityName].ToString()=="RVWEDK.CActivity")
                  m_mapEDKActivities[activityName] = null;


              // An entry left by a type 1 launch, whose ToString() is "RVWEDK.CActivity", was
              // cleared just above, so a broker is created in its place.
              if(m_mapEDKActivities[activityName] == null)
              {
                  objHandle = Activator.CreateInstance("RVWEDK", "RVWEDK.EDKBroker");
                  m_mapEDKActivities[activityName] = (IEDKBroker)objHandle.Unwrap();
              }
              
              objActivity =  new object();
              // Create the activity using the broker
              ((IEDKBroker)m_mapEDKActivities[activityName]).SetLaunchContext(parentActivityName,parentILBOCode);
              // GetActivity returns the activity object, which overwrites the broker in the map;
              // the broker itself is not kept.
              objActivity = ((IEDKBroker)m_mapEDKActivities[activityName]).GetActivity(activityName);
              m_mapEDKActivities[activityName] = objActivity;
              
              CILBOObject ilboObject = new CILBOObject();
              ilboObject.m_smpILBO = ((IActivity)m_mapEDKActivities[activityName]).GetILBO(ilboCode);
              ilboObject.m_smpILBO.SetContextValue("ICT_EDKSCREEN","TRUE");
              ilboObject.m_bstILBOCode = ilboCode;
              ilboObject.m_bstActivityName = activityName;
              m_vectILBOs.Add(ilboObject);
              return (ilboObject.m_smpILBO);
          }
          catch (Exception ex)
          {
             LogTraceException(traceMessage, "UIW-GEDKSO-10", ex);
             throw;
          }
      }

    /// <summary>
    /// Chooses the link entry for the next instance of the child screen and records the parent's
    /// names and the link id in it. That entry becomes the current link, which the SubscribeData
    /// calls that follow fill in. The key matches the child only when this runs before the child's
    /// next instance is pushed, because it uses the child's current instance count plus one. Always
    /// returns 1.
    /// </summary>
    public long SubscribeLink(string parentActivityName, string parentILBOCode, string childActivityName, string childILBOCode, string linkId)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "SubscribeLink(parentActivityName={0}, parentILBOCode={1}, childActivityName={2}, childILBOCode={3}, linkId={4})",   parentActivityName, parentILBOCode,   childActivityName, childILBOCode, linkId);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            string bstKey = "";

            long instanceId = 0;
            instanceId = GetNumScreenInstance(childActivityName, childILBOCode);
            instanceId = instanceId + 1;

            // For example, with A/X instance 1 on the stack the next instance is 2 and the key is
            // "A~X~2"; with no A/X open the key is "A~X". A child whose activity has an entry in
            // the extension map always gets the short key.
            if (instanceId != 1 && m_mapEDKActivities[childActivityName] == null)
            {
                bstKey = childActivityName + "~" + childILBOCode + "~" + instanceId.ToString();
            }
            else
            {
                bstKey = childActivityName + "~" + childILBOCode;
            }
            
            // An existing entry is reused, so its earlier subscription lists are kept and new
            // items are appended to them.
            if (m_mapSubscribeLinks[ bstKey] == null)
            {
                m_mapSubscribeLinks[ bstKey] = new CSubscribeLinkInfo();
            }

             // Becomes the current link even when it already existed, so SubscribeData appends to
             // it and SubscribeLinkInfo returns it.
             m_pobjCurrSubLink= (CSubscribeLinkInfo) m_mapSubscribeLinks[ bstKey];
            m_pobjCurrSubLink.m_bstParentActivity = parentActivityName;
            m_pobjCurrSubLink.m_bstParentILBO = parentILBOCode;
            m_pobjCurrSubLink.m_bstLinkID = linkId;

            return 1;
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-SL-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Appends a data item to the current link and creates the nested tables and the list on
      /// first use. Storage is nested as direction, then control id, then view name, then a list of
      /// CSubData. flowInOut stores the item under both flowIn and flowOut as two separate records;
      /// any other direction stores it under itself. Duplicates are not checked, so an item added
      /// twice is copied twice by Transfer.
      /// </summary>
      public  void SubscribeData(long lSubscriptionID, string sDataItemName, FlowAttribute flowDir, bool bRetrieveMultiple,string sILBOCode, string sControlID, string viewName)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "SubscribeData(lSubscriptionID={0}, sDataItemName={1})",  lSubscriptionID, sDataItemName);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            
            if ( flowDir == FlowAttribute.flowInOut )
            {
               // Create flow-in attributes
               if (m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn] == null)
               {
                  m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn] = new Hashtable();
               }

               if ( ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn])[ sControlID ] == null)
               {
                  ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn])[ sControlID ] = new Hashtable();
               }
                
               if ( ((Hashtable )((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn])[ sControlID])[viewName] == null)
               {
                  ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn])[sControlID])[viewName] = new ArrayList();
               }
               
               UIWindow.CSubData subData = new UIWindow.CSubData();
               subData.m_bstDataitem = sDataItemName;
               subData.m_bRetrieveMultiple = bRetrieveMultiple;
               ((ArrayList)((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn])[sControlID])[viewName]).Add(subData);
               
               // Create flow-out attributes
               if (m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut] == null)
               {
                  m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut] = new Hashtable();
               }

               if ( ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ sControlID ] == null)
               {
                  ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ sControlID ] = new Hashtable();
               }
                
               if ( ((Hashtable )((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ sControlID])[viewName] == null)
               {
                  ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[sControlID])[viewName] = new ArrayList();
               }
               
               
               subData = new UIWindow.CSubData();
               subData.m_bstDataitem = sDataItemName;
               subData.m_bRetrieveMultiple = bRetrieveMultiple;
               ((ArrayList)((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[sControlID])[viewName]).Add(subData);
            }
            else
            {

               if (m_pobjCurrSubLink.m_mapSubscribeData[flowDir] == null)
               {
                  m_pobjCurrSubLink.m_mapSubscribeData[flowDir] = new Hashtable();
               }

               if ( ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[flowDir])[ sControlID ] == null)
               {
                  ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[flowDir])[ sControlID ] = new Hashtable();
               }
                
               if ( ((Hashtable )((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[flowDir])[ sControlID])[viewName] == null)
               {
                  ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[flowDir])[sControlID])[viewName] = new ArrayList();
               }
               
               UIWindow.CSubData subData = new UIWindow.CSubData();
               subData.m_bstDataitem = sDataItemName;
               subData.m_bRetrieveMultiple = bRetrieveMultiple;
               ((ArrayList)((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[flowDir])[sControlID])[viewName]).Add(subData);
            }
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-SD-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Copies data along the link of the child's current instance. With enForward it copies from
      /// the parent's controls into the child's data items; otherwise it copies from the child's
      /// data items back into the parent's controls. Both screens are fetched through
      /// GetScreenObject, which returns the open ones. A link with no parent names makes the call
      /// return without copying anything.
      /// </summary>
      public  void Transfer(TransferDirection transferDir, string childActivityName, string childILBOCode)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "Transfer(transferDir={0}, childActivityName={1}, childILBOCode={2})",  transferDir.ToString(), childActivityName, childILBOCode);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            IILBO parentILBO, childILBO;
            IControl iParentControl;
            IGridControl parentGridControl = null;
            string bstKey="";

            long instanceId = 0;
            instanceId = GetNumScreenInstance(childActivityName, childILBOCode);

            // For example, instance 1 gives "A~X" and instance 2 gives "A~X~2". With no instance
            // open the count is 0 and the key "A~X~0" is used.
            if (instanceId == 1) // go back one screen to correct instanceId
            {
                bstKey = childActivityName + "~" + childILBOCode;
            }
            else
            {
                bstKey = childActivityName + "~" + childILBOCode + "~" + instanceId.ToString();
            }
               
            // A missing entry is created and stored even when it stays empty, so this lookup can
            // add entries to m_mapSubscribeLinks.
            if (m_mapSubscribeLinks[bstKey] == null)
            {
                m_mapSubscribeLinks[bstKey] = new CSubscribeLinkInfo();
            }
            m_pobjCurrSubLink = (CSubscribeLinkInfo)m_mapSubscribeLinks[bstKey];

            // A newly created entry has no parent names, so the transfer stops here.
            if ( m_pobjCurrSubLink.m_bstParentActivity == null || m_pobjCurrSubLink.m_bstParentILBO == null)
               return;
            parentILBO = GetScreenObject(m_pobjCurrSubLink.m_bstParentActivity, m_pobjCurrSubLink.m_bstParentILBO);
            childILBO = GetScreenObject(childActivityName, childILBOCode);
            
            if ( transferDir == TransferDirection.enForward )
            {
               // Each flowIn control of the parent is read. For grids, the child's data item
               // instance is the row's position among the selected rows, not its grid row number:
               // with rows 4 and 9 selected, row 4 goes to instance 1 and row 9 to instance 2.
               if ( m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn] != null )
               {
                  string gridName = string.Empty;
                  long nSelectRows = 0;
                  IAsyncILBO asyncILBO = childILBO as IAsyncILBO;
                  System.Collections.Generic.List<string> subViews = new System.Collections.Generic.List<string>();
                  foreach (object ctrlKey in ( (Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn]).Keys)
                  {
                     iParentControl=  parentILBO.GetControl ( (string ) ctrlKey);
                     if ( iParentControl is IGridControl )
                     {
                        // iParentControl is now grid control
                        parentGridControl = (IGridControl) iParentControl;
                        // Rows are counted per grid; a grid with no rows selected copies nothing
                        // for that control.
                        long selectedRows = parentGridControl.GetNumSelectedRows ();
                        // added to fix the CR on smart link
                        if (string.IsNullOrEmpty(gridName) && asyncILBO != null && asyncILBO.SmartLinkNavigator == null)
                        {
                           gridName = (string) ctrlKey;
                           nSelectRows = selectedRows;
                        }
                        else if (!string.IsNullOrEmpty(gridName))
                        {
                           //reset the flag becuase two or more grids
                           gridName = string.Empty;
                           subViews.Clear();
                           nSelectRows = 0;
                        }
                        
                        Hashtable subSubControlHash = (Hashtable )( (Hashtable) m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn])[ctrlKey];
                        ArrayList subSubData = null;
                        string dataItemValue = string.Empty;
                        for (int index = 1; index <= selectedRows; index++)
                        {
                           foreach (object viewKey in subSubControlHash.Keys)
                           {
                              subSubData = (ArrayList)subSubControlHash[viewKey];
                              // added for grid name hold the name of sub gird names
                              if (gridName == ctrlKey.ToString() && !subViews.Contains(viewKey.ToString()))
                              {
                                 subViews.Add(viewKey.ToString());
                              }

                              foreach ( object  item in subSubData)
                              {
                                 dataItemValue = iParentControl.GetControlValue((string) viewKey, (parentGridControl.GetNthSelectedRow((index))));
                                    childILBO.SetDataItem(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem, index, dataItemValue);
                              }
                           }
                        }
                        // TRAVERSAL is set on every parent grid that is read, whether or not any
                        // rows were selected.
                        parentGridControl.SetContextValue("TRAVERSAL", "1");
                     }
                     else
                     {
                        // not a grid 
                        Hashtable subSubControlHash = (Hashtable )( (Hashtable) m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowIn])[ctrlKey];
                        ArrayList subSubData = null;
                        foreach (object viewKey in subSubControlHash.Keys)
                        {
                           subSubData = (ArrayList ) subSubControlHash[viewKey];
                           foreach (object item in subSubData)
                           {
                              // A control that is not a grid gives one value, read at index 0 and
                              // written to instance 1.
                              childILBO.SetDataItem(m_pobjCurrSubLink.m_bstLinkID,((UIWindow.CSubData)item).m_bstDataitem ,1 , iParentControl.GetControlValue((string)viewKey, 0));
                           }
                        }
                     }
                  }

                  // build the smart link navigator when No of selected rows are 1
                  if (!string.IsNullOrEmpty(gridName) && subViews.Count >= 1 && nSelectRows == 1)
                  {
                     // The navigator is built only when the remembered grid has exactly one
                     // selected row and at least one view.
                     CreateSmartLinkNavigator(asyncILBO, parentGridControl, gridName, subViews, nSelectRows);
                  }
               }
            }
            else
            {
               // backword transfer
               long iLastRowNo = 0;
               long iNumInsertedRows = 0;

               // Back-transfer writes each flowOut item of the child into the parent control under
               // the item's view name. For grids, rows are written starting at the parent's
               // HLP_CURRENTROW, or after the last row when that value is 0 or cannot be read.
               // Each written row also gets an empty modeflag.
               if ( m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut] != null )
               {
                  foreach (object ctrlKey in ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut]).Keys)
                  {
                     iParentControl = parentILBO.GetControl ( (string) ctrlKey);
                       
                     if (iParentControl is IGridControl )
                     {
                        // control is a grid control
                        parentGridControl = (IGridControl) iParentControl;
                        long  selectedRows = parentGridControl.GetNumSelectedRows();

                        // When the parent gridcontrol doesnt have anything selected(no Clicked !...coming just by traversing down from Child to Parent). Then copy back the sent data to 
                        // parents matching openviewnames. For rest of views dont do anything. If the parent gridcontrol has rows and viewnames that donot match with come back view names
                        // then copy back the info based on matchin viewnames.
                       
                        if (selectedRows == 0)
                        {
                           long lastRow = 0;
                           // For example, a grid with 5 rows and no HLP_CURRENTROW starts at row
                           // 6, so two child instances go to rows 6 and 7. With HLP_CURRENTROW 3
                           // they overwrite rows 3 and 4. An empty grid is filled from row 1.
                           long instances = parentGridControl.GetNumInstances();
                           try
                           {
                               lastRow = Convert.ToInt64(parentGridControl.GetContextValue("HLP_CURRENTROW"));
                               if (lastRow == 0)
                               {
                                   lastRow = instances + 1;
                               }
                           }
                           catch (Exception)
                           {
                               lastRow = instances + 1;
                           }
                           iLastRowNo = lastRow;
                           
                           foreach (object controlKey in ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey]).Keys)
                           {
                              foreach (object  item in (ArrayList ) ((Hashtable) ((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey])[controlKey])
                              {
                                 iNumInsertedRows = childILBO.GetDataItemInstances(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem );
                                 for (int i = 1; i <= iNumInsertedRows; i ++ )
                                 {
                                    // instances is replaced by lastRow on the first write, so
                                    // every later item and view keeps the same start row and
                                    // writes into the same rows.
                                    if ( instances == 0)
                                    {
                                       parentGridControl.SetControlValue( "modeflag" ,string.Empty, instances + i );
                                       parentGridControl.SetControlValue((string)controlKey, childILBO.GetDataItem(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem, i), instances + i);
                                    }
                                    else
                                    {
                                       instances = lastRow;
                                       parentGridControl.SetControlValue( "modeflag" ,string.Empty,instances + i - 1 );
                                       parentGridControl.SetControlValue((string)controlKey, childILBO.GetDataItem(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem, i), instances + i - 1);
                                    }
                                 }
                              }
                           }
                           // The selection is cleared and the start row used here is stored as
                           // HLP_CURRENTROW, so a later back-transfer begins at that same row.
                           parentGridControl.SelectAll (false);
                           parentGridControl.SetContextValue ( "HLP_CURRENTROW"  ,lastRow );
                        }
                        else
                        {
                           // With rows selected, the same append rules run inside a try. If any
                           // step throws, the catch below writes into the selected rows instead.
                           long instances = parentGridControl.GetNumInstances();
                           try
                           {
                            long lastRow = 0;
                            try
                            {
                                lastRow = Convert.ToInt64(parentGridControl.GetContextValue("HLP_CURRENTROW"));
                                if (lastRow == 0)
                                {
                                    lastRow = instances + 1;
                                }
                            }
                            catch (Exception)
                            {
                                //do nothing..as the context variable will not exist in first time.
                                lastRow = instances + 1;
                            }

                            iLastRowNo = lastRow;
                            long iNoOfRowsFromChild = 0;

                            foreach (object controlKey in ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey]).Keys)
                            {
                                foreach (object item in ((ArrayList)((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey])[controlKey]))
                                {
                                    iNoOfRowsFromChild = childILBO.GetDataItemInstances(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem);
                                    for (int j = 1; j <= iNoOfRowsFromChild; j++)
                                    {
                                        if (instances == 0)
                                        {
                                            parentGridControl.SetControlValue("modeflag", string.Empty, instances + j);
                                            parentGridControl.SetControlValue((string)controlKey, childILBO.GetDataItem(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem, j), instances + j);
                                        }
                                        else
                                        {
                                            instances = lastRow;
                                            parentGridControl.SetControlValue("modeflag", string.Empty, instances + j - 1);
                                            parentGridControl.SetControlValue((string)controlKey, childILBO.GetDataItem(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem, j), instances + j - 1);
                                        }
                                    }
                                }
                            }

                               // Unlike the case with no selection, the selection is kept and
                               // TRAVERSAL is set.
                               parentGridControl.SetContextValue("HLP_CURRENTROW", lastRow);
                               parentGridControl.SetContextValue("TRAVERSAL", "1");
                           }
                           catch (Exception)
                           {
                               // Fallback: selected row i is filled while every item has at least
                               // i child instances, and the loop stops at the first row that some
                               // item cannot cover. Each filled row gets each item's first child
                               // instance.
                               for (int i = 1; i <= selectedRows; i++)
                               {
                                   bool bExited = false;
                                   foreach (ArrayList subDataList in ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey]).Values)
                                   foreach (object value in subDataList)
                                   {
                                       if (i > childILBO.GetDataItemInstances(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)value).m_bstDataitem))
                                       {
                                           bExited = true;
                                           break;
                                       }
                                   }

                                   if (bExited)
                                       break;

                                   parentGridControl.SetControlValue("modeflag", string.Empty, parentGridControl.GetNthSelectedRow(i));
                                   foreach (object controlKey in ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey]).Keys)
                                   {
                                       foreach (object item in ((ArrayList)((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey])[controlKey]))
                                       {
                                           parentGridControl.SetControlValue((string)controlKey, childILBO.GetDataItem(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem, 1), parentGridControl.GetNthSelectedRow(i));
                                       }
                                   }
                               }
                           }
                        }
                     }
                     else
                     {
                        // not a grid 
                        foreach (object controlKey in  ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey]).Keys )
                        {
                           foreach (object item in (ArrayList) ((Hashtable)((Hashtable)m_pobjCurrSubLink.m_mapSubscribeData[FlowAttribute.flowOut])[ctrlKey])[controlKey])
                           {
                              // Nothing is written for an item when the child holds no instance of
                              // it.
                              iNumInsertedRows = childILBO.GetDataItemInstances(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem);
                              if (iNumInsertedRows > 0)
                              {
                                  //update the instance count as 1 to update only the value and not create new instance when data is broadcasted from child with multiple instances
                                 iParentControl.SetControlValue((string)controlKey, childILBO.GetDataItem(m_pobjCurrSubLink.m_bstLinkID, ((UIWindow.CSubData)item).m_bstDataitem, 1), 0);
                              }
                              
                           }
                        }
                     }
                  }
                  // POST_CURRENTROW goes to the last grid handled in this transfer, with that
                  // grid's start row; an error here is ignored.
                  try
                  {
                      if(parentGridControl!=null)
                         parentGridControl.SetContextValue("POST_CURRENTROW", iLastRowNo.ToString());
                  }
                  catch(Exception)
                  {
                      //for handling the exception that come back from a screen without grids to a screen with greid
                  }
               }
            }
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-Tr-10", ex);
             throw;
         }
      }


      /// <summary>
      /// Removes the short-key link "child~ilbo" used for first instances; Hashtable.Remove ignores
      /// a key that is not present.
      /// </summary>
      public  void RemoveSubscription(string childActivityName, string childILBOCode)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format("RemoveSubscription(childActivityName={0}, childILBOCode={1})", childActivityName, childILBOCode);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            m_mapSubscribeLinks.Remove(childActivityName + "~" + childILBOCode);
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-RS-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Removes the link keyed with an instance number, for example "A~X~2".
      /// </summary>
      public void RemoveSubscriptionEx(string childActivityName, string childILBOCode,long ilboInstanceId)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "RemoveSubscriptionEx(childActivityName={0}, childILBOCode={1}, ilboInstanceId={2})",  childActivityName, childILBOCode, ilboInstanceId);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            m_mapSubscribeLinks.Remove(childActivityName + "~" + childILBOCode + "~" + ilboInstanceId.ToString());
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-RSEx-10", ex);
             throw;
         }
      }
      /// <summary>
      /// Drops every subscription link; the screen stack and the activities are kept.
      /// </summary>
      public  void ResetDataBroker()
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = "ResetDataBroker()";
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
            m_mapSubscribeLinks.Clear();
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-RDB-10", ex);
             throw;
         }
      }

      /// <summary>
      /// Opens a new instance with no component name and type 0. The document branch, which needs a
      /// component name, is skipped, and the screen is flagged ICT_EDKSCREEN FALSE.
      /// </summary>
      public IILBO GetScreenObjectEx(string activityName, string ilboCode)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "GetScreenObjectEx(activityName={0}, ilboCode={1})",  activityName, ilboCode);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
          
            //    *************** TOTAL MVC CONVERSION ************
            return GetScreenObjectEx(string.Empty, activityName, ilboCode, 0);
            
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-GSOEx-10", ex);
             throw;
         }
      }
      /// <summary>
      /// Returns the open screen with these names, or opens one. With no component name, neither
      /// the document branch nor the extension branch of creation applies.
      /// </summary>
      public IILBO GetScreenObject(string activityName, string ilboCode)
      {
         string traceMessage = string.Empty;
         
         try
         {
            traceMessage = string.Format( "GetScreenObjectEx(activityName={0}, ilboCode={1})",  activityName, ilboCode);
            TraceLogger.Write(TraceLogger.ILWMSwitch, _traceCategory, traceMessage);
          
            //    *************** TOTAL MVC CONVERSION ************
            return GetScreenObject(string.Empty, activityName, ilboCode, 0);
            
         }
         catch (Exception ex)
         {
             LogTraceException(traceMessage, "UIW-GSO-10", ex);
             throw;
         }
      }
      // private functions
     /// <summary>
        /// Log the trace and exception message
        /// </summary>
        /// <param name="traceMessage"></param>
        /// <param name="errorCode"></param>
        /// <param name="ex"></param>
        private void LogTraceException(string traceMessage, string errorCode, Exception ex)
        {
            TraceLogger.WriteError(TraceLogger.ILWMSwitch, _traceCategory, String.Format("{0} - {1}", traceMessage, ex.Message));
            // The message object is fetched from the session's SessionManager on first use and
            // cached for later errors.
            if (_iMessageObj == null)
            {
                ISessionManager isessionManagerObj = (ISessionManager)HttpContext.Current.Session["SessionManager"];
                _iMessageObj = isessionManagerObj.GetMessageObject();
            }
            // Each error is added with its code, the traced call plus the exception text, the
            // window's category, a fixed support hint and the fixed value "5".
            _iMessageObj.AddMessage(errorCode, String.Format("{0} - {1}", traceMessage, ex.Message), _traceCategory, "Contact Runtime Support", "5");
        }

        /// <summary>
        /// Builds the child's smart link navigator over every row of the parent grid, starting at
        /// the first selected row. Each row gets a tooltip made of the subscribed view values
        /// joined by "~". For example, views code and name with row values "P1" and "Pump" give
        /// "P1~Pump".
        /// </summary>
        private void CreateSmartLinkNavigator(IAsyncILBO asyncILBO, IGridControl gridControl, string gridName, System.Collections.Generic.List<string> subViews, long selectedRows)
        {
            long selectedRowIndex = gridControl.GetNthSelectedRow(1);
            long totalRowCount = gridControl.GetNumInstances();
            asyncILBO.CreateSmartLinkNavigator(gridName, totalRowCount, selectedRowIndex);
            // Extract the data that should be shown.
            for (long index = 1; index <= totalRowCount; index++)
            {
                string toolTip = string.Empty;
                foreach (string view in subViews)
                {
                    // The separator is added only once the tooltip has text, so the tooltip never
                    // starts with "~".
                    toolTip = string.IsNullOrEmpty(toolTip) ? toolTip : toolTip + "~";
                    toolTip += gridControl.GetControlValue(view, index);
                }
                asyncILBO.SmartLinkNavigator.SetToolTip(index, toolTip, true);
            }
        }

      #region IDisposable Members

        /// <summary>
        /// Disposes every open screen, clears all maps and the current link, and skips
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
      
      private void Dispose(bool disposing) 
        {
            if (disposing)
            {
                // Each DisposeScreenObject call pops the top record, so the loop walks down the
                // stack. No segment or response document is passed, and the returned URL is
                // discarded.
                while (m_vectILBOs.Count > 0)
                {
                   UIWindow.CILBOObject item = m_vectILBOs[m_vectILBOs.Count - 1] as UIWindow.CILBOObject;
                   DisposeScreenObject(item.m_bstActivityName, item.m_bstILBOCode, string.Empty, null );  
                }

                m_vectILBOs.Clear();
                m_mapActivities.Clear();
                m_mapEDKActivities.Clear();
                m_mapSubscribeLinks.Clear();

                // The current link's subscriptions are cleared and the reference is dropped, so
                // SubscribeLinkInfo returns null afterwards.
                m_pobjCurrSubLink.m_mapSubscribeData.Clear();
                m_pobjCurrSubLink = null;
            }
        }
        #endregion
        

      }
}

/*
 * Represents one activity: it keeps named context values and a cache of screen objects, each set
 * up with the activity's component and activity names. GetILBO caches by code alone and GetILBOEx
 * by code and index, so each get and dispose pair uses its own keys. A screen is disposed and
 * dropped only through its matching dispose call.
 */
using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.UIMetaData;
using System;
using System.Collections.Generic;

namespace Norvano.VW.RT.Web.Core
{
    [Serializable]
    public class CActivity : IActivityEx
    {
        protected string ComponentName
        {
            get { return _componentName; }
            set { _componentName = value; }
        }

        protected string ActivityName
        {
            get { return _activityName; }
            set { _activityName = value; }
        }

        Dictionary<string, object> contextItems = new Dictionary<string, object>();
        private Dictionary<string, CILBO> mapILBO = new Dictionary<string, CILBO>();

        private string _componentName = string.Empty;
        private string _activityName = string.Empty;
        /// <summary>
        /// Read when the object is built, so construction needs a current HTTP request with session
        /// state.
        /// </summary>
        private SessionManager _sessionMgr = (SessionManager)System.Web.HttpContext.Current.Session["SessionManager"];

        public CActivity()
        {


        }

        /// <summary>
        /// Component and activity names are kept only for the document type. Otherwise they stay
        /// empty, and screens are set up with empty names.
        /// </summary>
        public CActivity(string componentName, string activityName, int extendedActivityType)
        {
            if (extendedActivityType == (int)CExtendedActivityType.DOCUMENT)
            {
                ComponentName = componentName;
                ActivityName = activityName;
            }
        }



        #region IContext Members

        public virtual void SetContextValue(string contextName, object contextValue)
        {
            // Dictionary.Add throws on a repeated name, so each context value can be set only
            // once.
            contextItems.Add(contextName, contextValue);
        }

        public virtual object GetContextValue(string contextName)
        {
            // A name that was never set throws KeyNotFoundException.
            return contextItems[contextName];
        }

        #endregion

        #region IActivityEx Members

        public virtual IILBO GetILBO(string ilboCode)
        {
            // A new screen is created on every call, and a later call with the same code replaces
            // the cached entry.
            CILBO objILBO = new CILBO();
            
            if (objILBO.iEDKILBOInitialize(_componentName, _activityName, ilboCode))
            {
                objILBO.SetContextValue("ICT_iEDKSCREEN", "TRUE");
                mapILBO[ilboCode] = objILBO;
                return mapILBO[ilboCode];
            }
            else
            {
                throw new Exception("CActivity::GetILBO - Invalid ILBOCode");
            }
        }

        public virtual void DisposeILBO(string ilboCode)
        {
            // Disposes the screen before removing it, and an unknown code throws.
            if (mapILBO.ContainsKey(ilboCode))
            {
                mapILBO[ilboCode].Dispose();
                mapILBO.Remove(ilboCode);
            }
            else
            {
                throw new Exception("CActivity::DisposeILBO - Invalid ILBOCode");
            }
        }

        /// <summary>
        /// Reuses the cached screen of this code and index when one exists, so every copy of a
        /// code has its own screen.
        /// </summary>
        public virtual IILBO GetILBOEx(string ilboCode, long ilboIndex)
        {
            // Example: code "X" with index 2 gives the key "X~2", which DisposeILBO, looking up by
            // code alone, does not find.
            string key = ilboCode + "~" + ilboIndex;
            if (mapILBO.ContainsKey(key))
            {
                return mapILBO[key];
            }
            else
            {
                CILBO objILBO = new CILBO();

                if (objILBO.iEDKILBOInitialize(_componentName, _activityName, ilboCode))
                {
                    objILBO.SetContextValue("ICT_iEDKSCREEN", "true");
                    mapILBO[key] = objILBO;
                    return mapILBO[key];
                }
                else
                {
                    throw new Exception("CActivity::GetILBOEx - Invalid ILBOCode");
                }
            }
        }

        public virtual void DisposeILBOEx(string ilboCode, long ilboIndex)
        {
            string key = ilboCode + "~" + ilboIndex;
            if (mapILBO.ContainsKey(key))
            {
                mapILBO[key].Dispose();
                mapILBO.Remove(key);
            }
            else
            {
                throw new Exception("CActivity::DisposeILBOEx - Invalid ILBOCode");
            }
        }
        #endregion
    }
}

using System;
using System.Xml;
using System.Collections.Generic;

using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Property;

namespace Norvano.VW.RT.Web.Core.Controls.LayoutControls
{
    /// <summary>
    /// Tab
    /// 
    /// Represents a tab in a Virtual Works application
    /// </summary>
    [Serializable]
    public sealed class Tab : ITabControl
    {
        /// <summary>
        /// Created on the first SetControlProperty call; while null the tab has nothing to render
        /// and counts as authorized.
        /// </summary>
        PropertySet _propertySet = null;
        /// <summary>
        /// Prefix for every rethrown error message, so a failure names the tab it came from.
        /// </summary>
        string _traceCategory = string.Empty;
        string _controlName = string.Empty;
        string _controlType = string.Empty;
        string _bearerTab = string.Empty;
        /// <summary>
        /// Starts at renderNone and changes only through SetControlProperty or RenderAsXML; the
        /// parameterless RenderAsXML writes nothing while it is renderNone.
        /// </summary>
        RenderType _renderType = RenderType.renderNone;
        /// <summary>
        /// Ids of nested layout controls, each kept once in insertion order.
        /// </summary>
        List<string> _layoutControls = new List<string>();
        /// <summary>
        /// Ids of the controls placed on this tab, each kept once in insertion order.
        /// </summary>
        List<string> _controls = new List<string>();

        /// <summary>
        /// Tab
        /// 
        /// Default Constructor
        /// </summary>
        public Tab()
        {
            _traceCategory = string.Format("Section({0})", _controlName);
        }

        #region IContext Members

        /// <summary>
        /// GetContextValue
        /// 
        /// Retrieves the specified context value
        /// </summary>
        /// <param name="contextName">string</param>
        /// <returns>Object</returns>
        public object GetContextValue(string contextName)
        {
            string traceInfo = string.Empty;

            try
            {
                // Nothing is stored on a tab, so every context name returns null.
                traceInfo = string.Format("GetContextValue(contextName={0})", contextName);
                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// SetContextValue
        /// 
        /// Sets the specified context value
        /// </summary>
        /// <param name="contextName">string</param>
        /// <param name="contextValue">Object</param>
        public void SetContextValue(string contextName, object contextValue)
        {
            string traceInfo = string.Empty;
            try
            {
                // The value is only formatted into trace text; nothing is kept.
                traceInfo = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// Name
        /// 
        /// Gets the name of the tab
        /// </summary>
        public string Name
        {
            get
            {
                return _controlName;
            }
        }

        #endregion

        #region ILayoutControl Members

        /// <summary>
        /// RenderTypeAs
        /// 
        /// Gets/Sets the render type of the tab
        /// </summary>
        public RenderType RenderTypeAs
        {
            get
            {
                return _renderType;
            }
            set
            {
                // Assignments are ignored while nothing has changed, so SetControlProperty is the
                // only way out of renderNone.
                if (_renderType == RenderType.renderNone)
                    return;

                _renderType = value;
            }
        }

        /// <summary>
        /// IsAuthorized
        /// 
        /// Determines whether the tab is accessible to user or not
        /// </summary>
        public bool IsAuthorized
        {
            get
            {
                if (_propertySet != null)
                {
                    // A tab is stricter than a button: it must be renderable, initializable and
                    // updatable, and failing any one of these denies access.
                    if (!_propertySet.Renderable || !_propertySet.Initializable || !_propertySet.Updatable)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// BearerTab
        /// 
        /// Gets the bearer tab of the tab
        /// </summary>
        public string BearerTab
        {
            get
            {
                return _bearerTab;
            }
        }

        /// <summary>
        /// Plain flag with no effect on rendering in this class.
        /// </summary>
        public bool TabPageModified
        { get; set; }

        /// <summary>
        /// SetIdentity
        /// 
        /// Sets the tab identity
        /// </summary>
        public void SetIdentity(string name)
        {
            string traceInfo = string.Empty;

            try
            {
                // The trace category is set first so a failure below reports the new name.
                _traceCategory = string.Format("Tab({0})", name);
                traceInfo = string.Format("SetIdentity(name={0})", name);
                _controlName = name;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// SetIdentity
        /// 
        /// Sets the tab identity
        /// </summary>
        public void SetIdentity(string name, string bearerTab)
        {
            string traceInfo = string.Empty;

            try
            {
                _traceCategory = string.Format("Tab({0})", name);
                traceInfo = string.Format("SetIdentity(name={0}, bearerTab={1})", name, bearerTab);
                _controlName = name;
                _bearerTab = bearerTab;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// SetControlProperty
        /// 
        /// Sets a property of the tab
        /// </summary>
        /// <param name="setterType">PropertySetter</param>
        /// <param name="propertyName">PropertyNames</param>
        /// <param name="value">string</param>
        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string traceInfo = string.Empty;

            try
            {
                traceInfo = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})",
                                          setterType, propertyName, value);
                // Any property change marks the tab as modified so the next parameterless
                // RenderAsXML writes it.
                _renderType = RenderType.renderModified;

                if (_propertySet == null)
                    _propertySet = new PropertySet();

                _propertySet.SetProperty(setterType, propertyName, value);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// UpdateControlData
        /// 
        /// Updates the data of the tab
        /// </summary>
        /// <param name="controlNode">XmlNode</param>
        public void UpdateControlData(XmlNode controlNode)
        {
            string traceInfo = string.Empty;

            try
            {                
                traceInfo = "UpdateControlData()";
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// RenderAsXML
        /// 
        /// Render the tab as xml
        /// </summary>
        /// <param name="renderType">RenderType</param>
        /// <param name="layoutControlInfoNode">XmlNode</param>
        public void RenderAsXML(RenderType renderType, XmlNode layoutControlInfoNode)
        {
            string traceInfo = string.Empty;

            try
            {
                // The state is reset before the early return, so a tab is written at most once per
                // change even when nothing ends up rendered.
                _renderType = RenderType.renderNone;

                // Without rendered property info no element is written, not even an empty "c"
                // entry.
                if (_propertySet == null || !_propertySet.RenderedPropertyInfoExist())
                {
                    return;
                }

                XmlDocument m_owner = layoutControlInfoNode.OwnerDocument;

                // All tabs share one "tabs" element under the given node; it is created only for
                // the first tab that renders.
                XmlElement xeTabs = layoutControlInfoNode.SelectSingleNode("tabs") as XmlElement;
                if (xeTabs == null)
                {
                    xeTabs = m_owner.CreateElement("tabs");
                    layoutControlInfoNode.AppendChild(xeTabs);
                }

                // Each rendered tab adds one "c" element, with its name in attribute "n".
                XmlElement xeTab = m_owner.CreateElement("c");
                xeTabs.AppendChild(xeTab);
                xeTab.SetAttribute("n", _controlName);

                if (_propertySet != null)
                    _propertySet.AddPropertiesToXml(xeTab, renderType);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// RenderAsXML
        /// 
        /// Render the tab as xml
        /// </summary>
        /// <param name="layoutControlInfoNode">XmlNode</param>
        public void RenderAsXML(XmlNode layoutControlInfoNode)
        {
            // Skips tabs with no change since the last render; otherwise passes on the stored
            // render type, which RenderAsXML then resets.
            if (this.RenderTypeAs == RenderType.renderNone)
                return;

            this.RenderAsXML(_renderType, layoutControlInfoNode);
        }

        /// <summary>
        /// Clear
        /// 
        /// Clears the tab's inner data
        /// </summary>
        public void Clear()
        {
            // Clears the properties but keeps the child id lists and the render type.
            if (_propertySet != null)
                _propertySet.Clear();
        }

        #endregion

        #region ITabLayoutControl Members

        /// <summary>
        /// AddLayoutControl
        /// 
        /// Adds a layout control (only tab allowed) in the tab
        /// </summary>
        /// <param name="layoutControlID">string</param>
        public void AddLayoutControl(string layoutControlID)
        {
            string traceInfo = string.Empty;

            try
            {
                traceInfo = string.Format("AddLayoutControl(layoutControlID={0})", layoutControlID);
                // Duplicates are ignored, so adding the same id twice leaves one entry.
                if (!_layoutControls.Contains(layoutControlID))
                {
                    _layoutControls.Add(layoutControlID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// RemoveLayoutControl
        /// 
        /// Removes the specified layout control (only tab allowed) from the tab
        /// </summary>
        /// <param name="layoutControlID">string</param>
        public void RemoveLayoutControl(string layoutControlID)
        {
            string traceInfo = string.Empty;

            try
            {
                traceInfo = string.Format("RemoveLayoutControl(layoutControlID={0})", layoutControlID);
                // Unknown ids are ignored; List.Remove drops only the first match, which is the
                // only one because Add rejects duplicates.
                if (_layoutControls.Contains(layoutControlID))
                {
                    _layoutControls.Remove(layoutControlID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// GetLayoutControls
        /// 
        /// Gets all the layout controls (only tab allowed) in the tab
        /// </summary>
        /// <returns>List(string)</returns>
        public List<string> GetLayoutControls()
        {
            // Returns the live list, so changes made by callers alter the tab's contents.
            return _layoutControls;
        }

        /// <summary>
        /// AddControl
        /// 
        /// Adds the specified control in the tab
        /// </summary>
        /// <param name="controlID">string</param>
        public void AddControl(string controlID)
        {
            // Duplicates are ignored, so adding the same id twice leaves one entry.
            if (!_controls.Contains(controlID))
            {
                _controls.Add(controlID);
            }
        }

        /// <summary>
        /// RemoveControl
        /// 
        /// Removes the specified control from the tab
        /// </summary>
        /// <param name="controlID">string</param>
        public void RemoveControl(string controlID)
        {
            if (_controls.Contains(controlID))
            {
                _controls.Remove(controlID);
            }
        }

        /// <summary>
        /// GetControls
        /// 
        /// Gets all the controls in the tab
        /// </summary>
        /// <returns>List(string)</returns>
        public List<string> GetControls()
        {
            // Returns the live list, so changes made by callers alter the tab's contents.
            return _controls;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// 
        /// Disposes the resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose
        /// 
        /// Disposes the resources
        /// </summary>
        /// <param name="disposing">bool</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_propertySet != null)
                {
                    // The field is set to null afterwards, so a second Dispose does nothing.
                    _propertySet.Dispose();
                    _propertySet = null;
                }
            }
        }

        #endregion
    }
}

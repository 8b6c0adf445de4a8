/*
 * Holds the state of one layout button: its name, its bearer tab and a set of changed properties.
 * Property changes mark the button as modified. A later RenderAsXML writes those properties as a
 * "c" element under a shared "buttons" element and resets the state to renderNone. The context
 * methods build trace text only: the getter returns null and the setter stores nothing. Each
 * failure is rethrown with the button's trace category and a description of the call, and the
 * original exception is kept as the inner exception.
 */
using System;
using System.Xml;

using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Property;

namespace Norvano.VW.RT.Web.Core.Controls.LayoutControls
{
    /// <summary>
    /// Button
    /// 
    /// Represents a button in a Virtual Works application
    /// </summary>
    [Serializable]
    public sealed class Button : ILayoutControl
    {
        /// <summary>
        /// Created on the first SetControlProperty. While it is null, IsAuthorized is true and
        /// RenderAsXML writes nothing.
        /// </summary>
        PropertySet _propertySet = null;
        /// <summary>
        /// Prefix for rethrown error messages. It is rebuilt from the name by SetIdentity.
        /// </summary>
        string _traceCategory = string.Empty;
        string _controlName = string.Empty;
        string _controlType = string.Empty;
        string _bearerTab = string.Empty;
        /// <summary>
        /// renderNone means there is nothing to write. SetControlProperty moves it to
        /// renderModified, and RenderAsXML moves it back.
        /// </summary>
        RenderType _renderType = RenderType.renderNone;

        /// <summary>
        /// Button
        /// 
        /// Default Constructor
        /// </summary>
        public Button()
        {
            // The name is still empty here, so messages read "Button()" until SetIdentity runs.
            _traceCategory = string.Format("Button({0})", _controlName);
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
                traceInfo = string.Format("GetContextValue(contextName={0})", contextName);
                // Returns null for every context name. The trace text matters only if formatting
                // throws.
                return null;
            }
            catch (Exception ex)
            {
                // Message format is category-call-message, for example
                // "Button(btnSave)-SetIdentity(name=btnSave)-" followed by the inner message.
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
                // Builds the trace text only. The value is not kept anywhere.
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
        /// Gets the name of the button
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
        /// Gets/Sets the render type of the button
        /// </summary>
        public RenderType RenderTypeAs
        {
            get
            {
                return _renderType;
            }
            set
            {
                // Values set while the state is renderNone are ignored, so the render type can be
                // changed only after a property change and before the next render.
                if (_renderType == RenderType.renderNone)
                    return;

                _renderType = value;
            }
        }

        /// <summary>
        /// IsAuthorized
        /// 
        /// Determines whether the button is accessible to user or not
        /// </summary>
        public bool IsAuthorized
        {
            get
            {
                // Only the Initializable property decides access here. A button with no properties
                // set is authorized.
                if (_propertySet != null)
                {
                    if (!_propertySet.Initializable)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// BearerTab
        /// 
        /// Gets the bearer tab of the button
        /// </summary>
        public string BearerTab
        {
            get
            {
                return _bearerTab;
            }
        }

        /// <summary>
        /// SetIdentity
        /// 
        /// Sets the button identity
        /// </summary>
        public void SetIdentity(string name)
        {
            string traceInfo = string.Empty;

            try
            {
                // The trace category is updated before anything else, so any error raised later
                // names this button.
                _traceCategory = string.Format("Button({0})", name);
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
        /// Sets the button identity
        /// </summary>
        public void SetIdentity(string name, string bearerTab)
        {
            string traceInfo = string.Empty;

            try
            {
                _traceCategory = string.Format("Button({0})", name);
                traceInfo = string.Format("SetIdentity(name={0}, bearerTab={1})", name, bearerTab);
                _controlName = name;
                // Stored only for the BearerTab getter.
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
        /// Sets a property of the button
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
                // The state is marked modified before the property is stored, so it stays modified
                // even if SetProperty throws.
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
        /// Updates the data of the button
        /// </summary>
        /// <param name="controlNode">XmlNode</param>
        public void UpdateControlData(XmlNode controlNode)
        {
            string traceInfo = string.Empty;

            try
            {                
                // The control node is not read. The method only sets trace text.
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
        /// Render the button as xml
        /// </summary>
        /// <param name="renderType">RenderType</param>
        /// <param name="eltIlboInfo">XmlNode</param>
        public void RenderAsXML(RenderType renderType, XmlNode eltIlboInfo)
        {
            string traceInfo = string.Empty;

            try
            {
                // The state is reset before the early return, so every call clears the pending
                // change, even a call that writes no XML.
                _renderType = RenderType.renderNone;

                // Nothing is written when no property set exists or when RenderedPropertyInfoExist
                // reports false.
                if (_propertySet == null || !_propertySet.RenderedPropertyInfoExist())
                {
                    return;
                }

                XmlDocument m_owner = eltIlboInfo.OwnerDocument;

                // Reuses an existing "buttons" child, so several buttons rendered into the same
                // node share one container.
                XmlElement xeButtons = eltIlboInfo.SelectSingleNode("buttons") as XmlElement;
                if (xeButtons == null)
                {
                    xeButtons = m_owner.CreateElement("buttons");
                    eltIlboInfo.AppendChild(xeButtons);
                }

                // Each rendered button becomes its own "c" child of the container, and its name
                // goes in the "n" attribute.
                XmlElement xeButton = m_owner.CreateElement("c");
                xeButtons.AppendChild(xeButton);

                xeButton.SetAttribute("n", _controlName);

                // Writes the properties using the render type passed by the caller, which may
                // differ from the stored one.
                if (_propertySet != null)
                    _propertySet.AddPropertiesToXml(xeButton, renderType);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, traceInfo, ex.Message), ex);
            }
        }

        /// <summary>
        /// RenderAsXML
        /// 
        /// Render the button as xml
        /// </summary>
        /// <param name="layoutControlInfoNode">XmlNode</param>
        public void RenderAsXML(XmlNode layoutControlInfoNode)
        {
            // Skips unchanged buttons. Otherwise it renders with the stored type, which the callee
            // then resets to renderNone.
            if (this.RenderTypeAs == RenderType.renderNone)
                return;

            this.RenderAsXML(_renderType, layoutControlInfoNode);
        }

        /// <summary>
        /// Clear
        /// 
        /// Clears the button's inner data
        /// </summary>
        public void Clear()
        {
            // Empties the property set but keeps the object, unlike Dispose, which releases it.
            if (_propertySet != null)
                _propertySet.Clear();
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
                    // The field is set to null after disposal, so a later SetControlProperty
                    // starts a fresh property set.
                    _propertySet.Dispose();
                    _propertySet = null;
                }
            }
        }

        #endregion
    }
}

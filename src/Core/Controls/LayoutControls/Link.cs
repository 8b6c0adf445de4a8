/*
 * Represents a link in a layout: it stores property values in a lazily created PropertySet and
 * renders them as a "c" element inside a shared "links" element. SetControlProperty both records a
 * property and queues a modified render. RenderAsXML emits the element only when the property set
 * reports rendered property info. The context and update calls accept input but keep nothing.
 * IsAuthorized reads the same property set, and treats a link with no properties as authorized.
 */
using System;
using System.Xml;

using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Property;


namespace Norvano.VW.RT.Web.Core.Controls.LayoutControls
{
    /// <summary>
    /// Session Wizard Module controls
    /// </summary> 
    [Serializable()]
    public sealed class Link : ILayoutControl
    {
        #region Private member variables

        /// <summary>
        /// Created by the first SetControlProperty call; null means no properties, which
        /// IsAuthorized treats as authorized and RenderAsXML treats as nothing to render.
        /// </summary>
        private PropertySet _propertySet = null;

        private string _traceCategory = string.Empty;
        private string _controlName = string.Empty; 
        private string _controlType = string.Empty; 
        /// <summary>
        /// Set only by the two-argument SetIdentity; otherwise it stays empty.
        /// </summary>
        private string _bearerTab = string.Empty;
        private RenderType _renderType = RenderType.renderNone;

        #endregion
 
        /// CONSTRUCTORS

        public Link()
        {
            // _controlName is empty here, so the category reads "Link()" until SetIdentity
            // replaces it.
            _traceCategory = string.Format("Link({0})", _controlName);
        }


        #region IContext Members

        public object GetContextValue(string contextName)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("GetContextValue(contextName={0})", contextName);
                // Links keep no context, so every lookup returns null.
                return null;
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, __functionName, ex.Message), ex);
            }
        }

        public void SetContextValue(string contextName, object contextValue)
        {
            string __functionName = string.Empty;
            try
            {
                // The value is discarded; nothing is stored.
                __functionName = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
            }
             catch(Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, __functionName, ex.Message), ex);
            }
        }

        #endregion


        #region ILayoutControl Members

        public string Name
        {
            get { return _controlName; }
        }

        public RenderType RenderTypeAs
        {
            get
            { return _renderType; }

            set
            {
                // Same guard as in the other controls, but SetControlProperty writes the field
                // directly and so is not stopped by it.
                if (_renderType == RenderType.renderInit)
                    return;

                _renderType = value;
            }
        }

        /// <summary>
        /// Validates authorization
        /// </summary>
        // No need to render header, footer, link, and section it not authorized.
        public bool IsAuthorized
        {
            get 
            {
                if (_propertySet != null)
                {
                    // Any one false flag denies authorization. Example: Renderable and
                    // Initializable true but Updatable false gives false.
                    if (!_propertySet.Renderable || !_propertySet.Initializable || !_propertySet.Updatable)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public string BearerTab
        {
            get 
            { return _bearerTab; }
        }

        public void SetIdentity(string name)
        {
            string __functionName = string.Empty;
            try
            {
                _traceCategory = string.Format("Link({0})", name);
                __functionName = string.Format("SetIdentity(name={0})", name);
                _controlName = name;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, __functionName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, this also records the bearer tab; the one-argument
        /// form leaves any earlier bearer tab in place.
        /// </summary>
        public void SetIdentity(string name, string bearerTab)
        {
            string __functionName = string.Empty;
            try
            {
                _traceCategory = string.Format("Link({0})", name);
                __functionName = string.Format("SetIdentity(name={0}, bearerTab={1})", name, bearerTab);
                _controlName = name;
                _bearerTab = bearerTab;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, __functionName, ex.Message), ex);
            }
        }

        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);

                // Writing the field directly bypasses the RenderTypeAs guard, so a pending
                // renderInit becomes renderModified.
                _renderType = RenderType.renderModified;
                _propertySet = (_propertySet == null) ? new PropertySet() : _propertySet;
                _propertySet.SetProperty(setterType, propertyName, value);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, __functionName, ex.Message), ex);
            }

        }

        public void UpdateControlData(XmlNode controlNode)
        {
            string __functionName = string.Empty;
            string __recievedValue = string.Empty;
            try
            {
                // The node is ignored; links take no posted data.
                __functionName = "UpdateControlData()";
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, __functionName, ex.Message), ex);
            }
        }

        public void RenderAsXML(RenderType renderType, XmlNode controlInfoNode)
        {
            string __functionName = string.Empty;
            try
            {
                __functionName = string.Format("RenderAsXML(renderType={0})", renderType);

                // Reset before the checks, so even a render that writes nothing clears the pending
                // request.
                this._renderType = RenderType.renderNone;
                //Do not render the link if it has no rendered property info.
                if (_propertySet == null || !_propertySet.RenderedPropertyInfoExist())
                    return;

                XmlDocument __xmlDocument = controlInfoNode.OwnerDocument;
                // All links share one "links" container under the given node, created when the
                // first link is rendered.
                XmlElement __linksElement = controlInfoNode.SelectSingleNode("links") as XmlElement;
                if (__linksElement == null)
                {
                    __linksElement = __xmlDocument.CreateElement("links");
                    controlInfoNode.AppendChild(__linksElement);
                }

                // Existing "c" elements under "links" are not removed; each call appends one more.
                XmlElement __controlElement = __xmlDocument.CreateElement("c");
                __linksElement.AppendChild(__controlElement);

                //Set Control name..
                __controlElement.SetAttribute("n", _controlName);

                //Append property info..
                if (_propertySet != null)
                    _propertySet.AddPropertiesToXml(__controlElement, renderType);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, __functionName, ex.Message), ex);
            }
        }

        public void RenderAsXML(XmlNode layoutControlInfoNode)
        {
            //No need to render if the render type is none...
            if (this.RenderTypeAs == RenderType.renderNone)
                return;

            // Only this overload checks for renderNone; the overload it calls renders for any type
            // passed in.
            RenderAsXML(this._renderType, layoutControlInfoNode);
        }
        #endregion

        #region Public Methods
        public void Clear()
        {
            // Empties the property set but keeps the instance, so RenderAsXML and IsAuthorized
            // still consult it.
            if (_propertySet != null)
                _propertySet.Clear();
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(_propertySet != null)
                {
                    _propertySet.Dispose();
                    // Once the set is null, IsAuthorized returns true and RenderAsXML writes
                    // nothing.
                    _propertySet = null;
                }
            }
        }
        #endregion
    }
}

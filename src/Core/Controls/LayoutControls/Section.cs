/*
 * Represents a named layout section whose properties are set by the screen or by the client and
 * written back as XML. SetIdentity names it. SetControlProperty and UpdateControlData record
 * property values in a PropertySet that is created on first use. RenderAsXML adds a c element
 * under a shared secs element. The render type tracks whether there is anything to send:
 * UpdateControlData marks the section modified, and every render resets it to renderNone, so the
 * parameterless RenderAsXML writes nothing until the client changes the section again. Context
 * values are neither stored nor returned.
 */
#region Using Directives
using System;
using System.Xml;
using System.Web;
using System.Web.UI.WebControls;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Controls.Property;
using Norvano.VW.RT.Web.Logger;
#endregion Using Directives

namespace Norvano.VW.RT.Web.Core.Controls.LayoutControls
{
    [Serializable]
    public sealed class Section : ILayoutControl, IContext, IDisposable
    {
        #region class Member variable Declarations
        /// <summary>
        /// Null until the first property is set; several members treat null as having no
        /// properties.
        /// </summary>
        private PropertySet _propertySet;

        string _traceCategory = string.Empty;

        string _controlName = string.Empty;
        string _controlType = string.Empty;
        string _bearerTab = string.Empty;

        RenderType _renderType = RenderType.renderNone;

        #endregion class Member variable Declarations

        public Section()
        {
            // The name is still empty here; SetIdentity rebuilds the category once the name is
            // known.
            _traceCategory = string.Format("Section({0})", _controlName);
        }

        #region IContext Members

        public object GetContextValue(string contextName)
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = string.Format("GetContextValue(contextName={0})", contextName);

                // Always null: a section keeps no context values.
                return null;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        public void SetContextValue(string contextName, object contextValue)
        {
            string stepInfo = string.Empty;

            try
            {
                // Only builds trace text; the value is not stored.
                stepInfo = string.Format("SetContextValue(contextName={0}, contextValue={1})", contextName, contextValue);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        #endregion IContext Members

        #region ILayoutControl Members

        public string Name
        {
            get
            {
                return _controlName;
            }
        }

        public RenderType RenderTypeAs
        {
            get
            {
                return _renderType;
            }
            set
            {
                // Once the type is renderNone, assignments through this setter are ignored. Only
                // UpdateControlData, which writes the field directly, moves it out of renderNone.
                if (_renderType == RenderType.renderNone)
                    return;

                _renderType = value;
            }
        }

        public bool IsAuthorized
        {
            get
            {
                if (_propertySet != null)
                {
                    // Any one of the three flags being false denies access; a section with no
                    // property set counts as authorized.
                    if (!_propertySet.Renderable || !_propertySet.Initializable || !_propertySet.Updatable)
                        return false;
                }

                return true;
            }
        }

        public string BearerTab
        {
            get
            {
                return _bearerTab;
            }
        }

        public void SetIdentity(string name)
        {
            string stepInfo = string.Empty;

            try
            {
                _traceCategory = string.Format("Section({0})", name);

                stepInfo = string.Format("SetIdentity(name={0})", name);

                _controlName = name;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        public void SetIdentity(string name, string bearerTab)
        {
            string stepInfo = string.Empty;

            try
            {
                _traceCategory = string.Format("Section({0})", name);

                stepInfo = string.Format("SetIdentity(name={0}, bearerTab={1})", name, bearerTab);

                _controlName = name;
                _bearerTab = bearerTab;
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        public void SetControlProperty(PropertySetter setterType, PropertyNames propertyName, string value)
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = string.Format("SetControlProperty(setterType={0}, propertyName={1}, value={2})", setterType, propertyName, value);

                // Created lazily, so a section that never gets a property keeps a null set.
                if (_propertySet == null)
                    _propertySet = new PropertySet();

                _propertySet.SetProperty(setterType, propertyName, value);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        public void UpdateControlData(XmlNode controlNode)
        {
            string stepInfo = string.Empty;
            PropertyNames propertyName;

            try
            {
                stepInfo = "UpdateControlData()";

                XmlAttributeCollection xmlNodeAttributes = controlNode.Attributes;

                foreach (XmlAttribute xmlNodeAttribute in xmlNodeAttributes)
                {
                    // The n attribute is the section name, not a property. Every other attribute
                    // marks the section modified and is stored as a user-set property.
                    if (xmlNodeAttribute.Name != "n")
                    {
                        _renderType = RenderType.renderModified;
                        // Maps the attribute name to a property name.
                        propertyName = Utility.PropertyUtil.GetPropertyName(xmlNodeAttribute.Name);

                        SetControlProperty(
                            PropertySetter.User,
                            propertyName,
                            xmlNodeAttribute.Value
                            );
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        public void RenderAsXML(RenderType renderType, XmlNode layoutControlInfoNode)
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = "UpdateControlData()";

                // The reset comes before the early return, so even a section with nothing to
                // render is no longer pending.
                _renderType = RenderType.renderNone;

                if (_propertySet == null || _propertySet.RenderedPropertyInfoExist() == false)
                    return;

                XmlDocument ownerDocument = layoutControlInfoNode.OwnerDocument;

                // Reuses an existing secs child, so all sections under one layout node share one
                // container; the first section rendered creates it.
                XmlElement secsParentElement = layoutControlInfoNode.SelectSingleNode("secs") as XmlElement;

                if(secsParentElement == null)
                {
                    secsParentElement = ownerDocument.CreateElement("secs");
                    layoutControlInfoNode.AppendChild(secsParentElement);
                }

                XmlElement sectionElement = ownerDocument.CreateElement("c");
                secsParentElement.AppendChild(sectionElement);
                // Identifies the section by name on the client.
                sectionElement.SetAttribute("n", _controlName);

                if (_propertySet != null)
                {
                    // Which properties are written depends on the renderType passed in.
                    _propertySet.AddPropertiesToXml(sectionElement, renderType);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        public void RenderAsXML(XmlNode layoutControlInfoNode)
        {
            // Skips sections not changed since their last render.
            if (RenderTypeAs == RenderType.renderNone)
                return;

            RenderAsXML(_renderType, layoutControlInfoNode);
        }

        #endregion
        #region IDisposable Members
        /// <summary>
        /// Empties the property set but keeps it. Dispose drops it instead, and a later
        /// SetControlProperty then creates a new one.
        /// </summary>
        public void Clear()
        {
            if (_propertySet != null)
                _propertySet.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(bool disposing)
        {
            if (disposing)                       //free managed resources
            {
                if (_propertySet != null)
                {
                    _propertySet.Dispose();
                    _propertySet = null;
                }
            }
        }
        #endregion IDisposable Members
    }
}

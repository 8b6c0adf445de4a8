/*
 * Keeps the display properties set on one control, such as visibility, enable state, colours and
 * active tab, together with which setter applied each, and writes them out as XML attributes.
 * SetProperty is where entries are added or changed; it applies precedence between System,
 * Application and User setters and updates the Renderable, Updatable, Initializable and
 * ReRenderable flags. GetProperties and AddPropertiesToXml pick the entries to write for a render
 * type, and every written entry is marked Rendered. The list is created by the first SetProperty
 * call, so readers without a null check need that call first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Core;

namespace Norvano.VW.RT.Web.Controls.Property
{
    [Serializable]
    public sealed class PropertySet : IDisposable, ICloneable
    {
        #region Fields

        /// <summary>
        /// Null until the first SetProperty call; holds at most one entry per PropertyNames value
        /// because SetProperty adds a name only when it is absent, and GetProperty's
        /// SingleOrDefault depends on that.
        /// </summary>
        List<PropertyType> _propertyList = null;
        string _traceCategory = string.Empty;

        /// <summary>
        /// Renderable and Updatable are turned off in SetProperty by a hide (both) or a disable
        /// (Updatable only), and turned back on there when a later show or enable passes its
        /// checks.
        /// </summary>
        internal bool Renderable { get; set; }

        internal bool Updatable { get; set; }

        internal bool Initializable { get; set; }

        /// <summary>
        /// Set false by AddPropertiesToXml once a Visible=n entry has been written, and true again
        /// by SetProperty when a show passes its checks.
        /// </summary>
        internal bool ReRenderable { get; private set; }

        #endregion

        #region Constructors

        internal PropertySet()
        {
            this._traceCategory = "PropertySet()";
            this.Renderable = true;
            this.Updatable = true;
            this.Initializable = true;
            this.ReRenderable = true;
        }

        #endregion

        #region Properties

        internal List<PropertyType> PropertyList
        {
            get
            {
                return this._propertyList;
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Returns a new list holding every entry, rendered or not; ToList throws
        /// ArgumentNullException if SetProperty has not yet created the list.
        /// </summary>
        List<PropertyType> GetNonRenderedProperties()
        {
            return this._propertyList.ToList<PropertyType>();
        }

        internal List<PropertyType> GetProperties(RenderType renderType)
        {
            // Export and list-item rendering take the same path as complete rendering.
            if ((renderType == RenderType.renderForExport) || (renderType == RenderType.renderListItems))
                renderType = RenderType.renderComplete;

            switch (renderType)
            {
                case RenderType.renderComplete:
                    // While any entry hides the control, complete rendering emits only the Visible
                    // and ActiveTab entries; otherwise the live list itself is returned, not a
                    // copy.
                    if (_propertyList.Where(type => type.Name == PropertyNames.Visible && type.Value == "n" ).Count() > 0)
                    {
                        return _propertyList.Where(type => type.Name == PropertyNames.Visible || type.Name == PropertyNames.ActiveTab).ToList<PropertyType>();
                    }
                    else
                    {
                        return _propertyList;
                    }
                case RenderType.renderModified:
                    return GetNonRenderedProperties();
                default: throw new Exception(string.Format("Given Render Type '{0}' is not supported", renderType.ToString()));
            }
        }

        /// <summary>
        /// Steps: a reset name removes its paired set entry and stops; Enable and Visible calls
        /// update the flags from the entries already present, before this call's value is stored;
        /// then the entry is added if absent or overwritten if the setter precedence allows.
        /// </summary>
        internal void SetProperty(PropertySetter setter, PropertyNames propertyName, string value)
        {
            string sMethodName = string.Empty;
            try
            {
                sMethodName = string.Format("SetProperty(setter={0}, propertyName={1}, value={2})", setter, propertyName, value);
                
                TraceLogger.Write(TraceLogger.ILDataModelSwitch, this._traceCategory, sMethodName);
                
                this._propertyList = ((this._propertyList == null) ? new List<PropertyType>() : this._propertyList);

                if (PropertyUtil.IsNegationProperty(propertyName))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILDataModelSwitch, this._traceCategory,
                        string.Format("PropertyName \"{0}\" is Negation Property", propertyName));

                    if (this._propertyList.Count > 0)
                    {
                        PropertyNames negationPropertyName = PropertyUtil.GetSetPropertyForReset(propertyName);
                        if (negationPropertyName != PropertyNames.None)
                        {
                            TraceLogger.WriteInfo(TraceLogger.ILDataModelSwitch, this._traceCategory,
                                string.Format("For the Negation Property \"{0}\" Remove the Actual Property \"{1}\".",
                                    propertyName, negationPropertyName));
                                
                            PropertyType propertyType = GetProperty(negationPropertyName);
                            if (propertyType != null)
                            {
                                this._propertyList.Remove(propertyType);

                                TraceLogger.WriteInfo(TraceLogger.ILDataModelSwitch, this._traceCategory,
                                        string.Format("Actual Property \"{0}\" is Removed.", negationPropertyName));
                            }
                        }
                    }

                    return;
                }


                if (propertyName == PropertyNames.Enable)
                {
                    if (value == "n")
                    {
                        this.Updatable = false;
                    }
                    else if ((this._propertyList.Where(type => type.Name == PropertyNames.Visible && type.Value == "n").Count() == 0))
                    {
                        // A System disable keeps Updatable off even when this call enables; a
                        // disable by Application or User does not.
                        if ((this._propertyList.Where(type => type.Name == PropertyNames.Enable && type.Value == "n" && type.Setter == PropertySetter.System).Count() == 0))
                        {
                            this.Updatable = true;
                        }
                    }
                }
                else if (propertyName == PropertyNames.Visible)
                {
                    if (value == "n")
                    {
                        this.Renderable = false;
                        this.Updatable = false;
                        
                        if (setter == PropertySetter.System)
                        {
                            this.Initializable = false;
                        }
                    }
                    else if ((this._propertyList.Where(type => type.Name == PropertyNames.Visible && type.Value == "n" && (type.Setter == PropertySetter.System || (setter == PropertySetter.Application && type.Setter != PropertySetter.Application))).Count() == 0))
                    {
                        // Reached when no existing hide was set by System and, if the caller is
                        // Application, none was set by User either; so User can lift an
                        // Application hide here but Application cannot lift a User one.
                        this.ReRenderable = true;
                        this.Renderable = true;
                        if ((this._propertyList.Where(type => type.Name == PropertyNames.Enable && type.Value == "n").Count() == 0))
                        {
                            this.Updatable = true;
                        }
                    }
                }

                // If Property does not exist, Add it.
                if (this._propertyList.Where(type => type.Name == propertyName).Count() == 0)
                {
                    // A new System hide wipes every entry except ActiveTab before it is stored, so
                    // complete rendering then sends only the hide and the active tab.
                    if ((setter == PropertySetter.System && propertyName == PropertyNames.Visible && value == "n"))
                    {
                        this._propertyList.RemoveAll(type => type.Name != PropertyNames.ActiveTab);
                    }

                    // Once a System hide exists, new names other than ActiveTab are dropped
                    // without error; the hide itself still gets added because the wipe above left
                    // no Visible entry to block it.
                    if ((propertyName == PropertyNames.ActiveTab || this._propertyList.Where(type => type.Setter == PropertySetter.System && type.Name == PropertyNames.Visible && type.Value == "n").Count() == 0))
                    {
                        // GetPropertyShortName throws for names with no short form, such as None;
                        // the catch below then wraps that error.
                        this._propertyList.Add(new PropertyType(setter, propertyName, PropertyUtil.GetPropertyShortName(propertyName), value));
                    }
                }
                // If Property exist and applied by user/application or system then update it.
                else
                {
                    // Other names always update. For Enable and Visible, an Application call
                    // cannot overwrite an "n" set by System or User, and a System or User call
                    // cannot turn an Application "n" back to "y", though it may store another
                    // value. Example: Application stored Visible=n, then User sends "y": the
                    // second test fails and the entry stays "n".
                    if ((propertyName != PropertyNames.Enable && propertyName != PropertyNames.Visible)
                        || ((this._propertyList.Where(type => (type.Name == propertyName && type.Setter != PropertySetter.Application && type.Value == "n")).Count() == 0 ||
                            setter != PropertySetter.Application)
                        && (this._propertyList.Where(type => (type.Name == propertyName && type.Setter == PropertySetter.Application && type.Value == "n")).Count() == 0 ||
                        setter == PropertySetter.Application || value != "y")))
                    {
                        // In case of Enable, once the control is marked as disabled by system or user,
                        // it should not allow to configure the property from any level other than system/user.
                        // So allow update if Existing Value is disabled and also from system.
                        // And for other times, Lock it and not allow to modify.
                        // Same for Visible property condition. 

                        PropertyType propertyType = GetProperty(propertyName);
                        propertyType.Setter = setter;
                        propertyType.Value = value;
                        // Clearing Rendered marks the changed value as unsent; writing the entry
                        // to XML sets it again.
                        propertyType.Rendered = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the trace logger or GetPropertyShortName, is
                // rethrown as a plain Exception prefixed with the call's arguments, keeping the
                // original as InnerException.
                throw new Exception(string.Format("{0}-{1}", sMethodName, ex.Message), ex);
            }
        }

        private void AddPropertiesToXml(XmlElement xmlElement)
        {
                foreach (PropertyType propertyType in GetNonRenderedProperties())
                {
                    AddPropertyToXml(xmlElement, propertyType);
                    UpdatePropertyInfoForRendering(propertyType);
                }
        }

        /// <summary>
        /// Writes the entries GetProperties chooses for the render type onto the element, each one
        /// marked Rendered by AddPropertyToXml.
        /// </summary>
        internal void AddPropertiesToXml(XmlElement xmlElement, RenderType renderType)
        {
            foreach (PropertyType propertyType in GetProperties(renderType))
            {
                AddPropertyToXml(xmlElement, propertyType);
                UpdatePropertyInfoForRendering(propertyType);
            }
            //Mark re-renderable to false if Visible=n is rendered
            if (_propertyList.Where(type => type.Name == PropertyNames.Visible && type.Value == "n" && type.Rendered == true).Count() > 0)
            {
                ReRenderable = false;
            }
        }

        internal void AddPropertyToXml(XmlElement xmlElement, PropertyType pt)
        {
               xmlElement.SetAttribute(pt.ShortName, pt.Value);
              if (pt.Name == PropertyNames.Visible)
              {
                           // The "st" attribute carries the Visible entry's setter as System 0,
                           // Application 1, and User or any other value 2.
                           xmlElement.SetAttribute("st", pt.Setter == PropertySetter.System ? "0" :
                                                        (pt.Setter == PropertySetter.Application ? "1" : "2"));
               }
               UpdatePropertyInfoForRendering(pt);
        }

        /// <summary>
        /// Returns null when the list does not exist yet or has no entry with that name;
        /// SingleOrDefault would throw if the name occurred twice.
        /// </summary>
        internal PropertyType GetProperty(PropertyNames propertyName)
        {
            if (this._propertyList != null)
                return this._propertyList.Where(type => type.Name == propertyName).SingleOrDefault();
            return null;
        }

        internal PropertyType GetProperty(PropertyNames propertyName, bool rendered)
        {
            if (this._propertyList != null)
                return this._propertyList.Where(type => (type.Name == propertyName && type.Rendered == rendered)).SingleOrDefault();
            return null;
        }

        private void UpdatePropertyInfoForRendering(PropertyType propertyType)
        {
            propertyType.Rendered = true;
        }

        internal void UpdatePropertyInfoForRendering(PropertyNames propertyName)
        {
            // The named property must exist; if GetProperty returns null the private overload
            // fails with NullReferenceException.
            UpdatePropertyInfoForRendering(GetProperty(propertyName));
        }

        private bool IsRendered(PropertyType propertyType)
        {
            return propertyType.Rendered;
        }

        internal bool IsRendered(PropertyNames propertyName)
        {
            return GetProperty(propertyName).Rendered;
        }

        internal bool RenderedPropertyInfoExist()
        {
            // True once SetProperty has created the list, even if Clear has since emptied it;
            // false again after Dispose.
            if (this._propertyList != null)
                return true;
            return false;
        }

        internal void Clear()
        {
            if (this._propertyList != null)
            {
                // Keeps System entries and drops Application and User ones; Renderable and the
                // other flags are left as they are.
                this._propertyList.RemoveAll(prop => prop.Setter != PropertySetter.System);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// Afterwards the list is null, so GetProperties and the XML writers throw until
        /// SetProperty creates a new list.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing) 
            {
                if (this._propertyList != null)
                    this._propertyList.Clear();
                this._propertyList = null;
            }
        }

        #endregion


        public object Clone()
        {
            // MemberwiseClone is shallow: the copy shares the list and its PropertyType objects
            // with the original, so entries changed through either appear in both, unless the list
            // was still null when cloned.
            return this.MemberwiseClone();
        }
    }
}

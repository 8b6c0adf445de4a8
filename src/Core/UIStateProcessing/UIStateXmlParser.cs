using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Norvano.VW.RT.Web.Core.UIStateProcessing
{
    /// <summary>
    /// Interacts with the State xmls defined for the Activities to retrieve the state definition
    /// </summary>
    sealed class UIStateXmlParser
    {
        /// <summary>
        /// Load the state definition from the activity's statedefinition xml
        /// </summary>
        /// <param name="componentName">Stateful component name</param>
        /// <param name="activityName">activity name</param>
        /// <param name="ilboCode"> ilbo of the event being executed</param>
        /// <param name="xmlPath">Xml path where the state definition xml is stored for the activity</param>
        /// <param name="stateId">State id to be retrieved</param>
        /// <param name="setter">Indicates whether the requested state is a developer set state or a designer set state</param>
        /// <returns>XElement that represents the state definition</returns>
        internal XElement LoadStateDefinition(string componentName, string activityName, string ilboCode, string xmlPath, string stateId, PropertySetter setter)
        {
            DefaultTraceListener traceListener = new DefaultTraceListener();
            try
            {
                XElement targetElm = null;
                string fileName;
                string elementToRead;

                // Developer states come from the _Sys file's securitystate elements, and all other
                // setters read appstate elements from the _App file.
                if ((setter == PropertySetter.Developer))
                {
                    elementToRead = "securitystate";
                    // xmlPath is joined with no separator, so it must end in a slash; for example
                    // "~/States/" with activity "ACT" and ILBO "IL" gives
                    // "~/States/ACT_IL_Sys.xml".
                    fileName = string.Format("{0}{1}_{2}_Sys.xml", xmlPath, activityName, ilboCode);
                }
                else
                {
                    elementToRead = "appstate";
                    fileName = string.Format("{0}{1}_{2}_App.xml", xmlPath, activityName, ilboCode);
                }

                // This needs a live HttpContext, so calling it off a request thread fails before
                // any file is read.
                fileName = HttpContext.Current.Server.MapPath(fileName);

                // An empty or null state id skips the file entirely and returns null for both
                // setters.
                if (!string.IsNullOrEmpty(stateId))
                {
                    // Ids are lowered before matching, so the id attributes in the XML must
                    // already be lower case or they never match.
                    stateId = stateId.ToLowerInvariant();
                    if (File.Exists(fileName))
                    {
                        using (XmlReader reader = XmlReader.Create(fileName))
                        {
                            traceListener.WriteLine(string.Format("StateProcessing : Parsing the xml '{0}' for the state '{1}'", fileName, stateId));
                            // SingleOrDefault throws when two elements share the lowered id, and
                            // an element without an id attribute throws on reading Value; either
                            // way the catch below rewraps it.
                            targetElm = reader.StreamElements(rdr => rdr.ReadToFollowing(elementToRead))
                                        .SingleOrDefault(elm => elm.Attribute("id").Value == stateId);
                        }

                        if (targetElm == null)
                        {
                            traceListener.WriteLine(string.Format("StateProcessing : State '{0}' is defined. But, the corresponding xml '{1}' doesnt have the definition", stateId, fileName));
                            // A missing state or file is fatal only for developer states, while an
                            // application state just logs it and returns null.
                            if ((setter == PropertySetter.Developer))
                                throw new Exception(string.Format("StateProcessing : State '{0}' is defined. But, the corresponding xml doesnt have the definition", stateId));
                        }
                    }
                    else
                    {
                        traceListener.WriteLine("StateProcessing : No state xml is found in the following path " + fileName);
                        if ((setter == PropertySetter.Developer))
                            throw new Exception("StateProcessing : No state xml is found in the following path " + fileName);
                    }
                }

                return targetElm;
            }
            catch (Exception ex)
            {
                // The new exception keeps only the inner message, so the original type and stack
                // trace are lost, including for the exceptions thrown just above.
                string message = string.Format("StateProcessing : Error while parsing the state xml for the Activity '{0}' and ILBO '{1}' for the Stateid '{2}' : '{3}'", activityName, ilboCode, stateId, ex.Message);
                traceListener.WriteLine(message);
                throw new Exception(message);
            }
            finally
            {
                // The listener is disposed on every path, including after the rethrow.
                traceListener.Dispose();
            }
        }

        public void Dispose()
        {
        }
    }
}

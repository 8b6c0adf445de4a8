/*
 * Interprets an XML rule block against the controls of one UI and applies its statements in
 * document order. ExecuteStatements walks the direct children of the block and sends each by
 * element name to a handler. The handlers look up a control through the shared IILBOControls and
 * set its properties, values, render type, active tab or messages. Expressions are evaluated by
 * replacing [#control.view] and [~context] tokens with literals and passing the text to the
 * expression evaluator. Condition, ForEach and ExecuteGroup blocks run in new parser instances
 * that share the same controls, setter type, file and request state, but each may carry its own
 * row index. A false result from any nested block stops the enclosing statement list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.State;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Utility;
using Norvano.VW.RT.Web.Core;
using System.Xml.Linq;
using Norvano.VW.RT.Web.iRule.Engine.ControlStatements;
using System.Xml;
namespace Norvano.VW.RT.iRule.Engine
{

    
    /// <summary>
    /// One instance runs one statement container. Nested blocks get a new instance rather than
    /// re-entering this one, so each keeps its own element and row index.
    /// </summary>
    public class iRuleXmlParser
    {
        /// <summary>
        /// The element whose direct children are the statements to run.
        /// </summary>
        XElement _elementChild;
        /// <summary>
        /// Prefix used in every trace entry and in the messages of the wrapped exceptions thrown by
        /// this class.
        /// </summary>
        string _traceCategory = "iRuleXmlParser()";
        /// <summary>
        /// Source of controls, grids, layout and tab controls, context values, the active tab and
        /// the error-message sink. It is shared unchanged by every nested parser.
        /// </summary>
        IILBOControls _cILBOControls;
        /// <summary>
        /// Row index of the current grid row, zero-based. It is -1 outside any ForEach. Every
        /// reader and writer adds one before passing it on, so top level becomes 0 and loop row 0
        /// becomes 1.
        /// </summary>
        long _instance;
        /// <summary>
        /// Passed through unchanged to every SetControlProperty, SetColumnProperty, SetRowProperty
        /// and SetCellProperty call.
        /// </summary>
        PropertySetter _propertySetterType;
        /// <summary>
        /// Set at the start of each ExecuteStatements call and handed on to nested parsers.
        /// ExecuteTask statements write to it.
        /// </summary>
        VWRequestState _reqState;
        /// <summary>
        /// Path of the rule file. It is reopened whenever an ExecuteGroup statement has to find its
        /// group.
        /// </summary>
        string _fileName;


        /// <summary>
        /// Entry point for a top-level rule block. No row is selected, so _instance is -1.
        /// </summary>
        public iRuleXmlParser(IILBOControls cILBOControls, XElement childNodes, PropertySetter propertySetterType, string fileName)
        {
            string methodName = string.Empty;
            try 
            {
                methodName = "ctor()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                _cILBOControls = cILBOControls;
                _elementChild = childNodes;
                _propertySetterType = propertySetterType;
                // -1 means no row. Adding one gives 0 for the row argument of the setters and
                // GetControlValue.
                _instance = -1;
                _fileName = fileName;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Used only for nested blocks: group bodies, condition branches and each row of a ForEach.
        /// It carries the caller's row index down.
        /// </summary>
        iRuleXmlParser(IILBOControls cILBOControls, XElement childNodes, long instance, PropertySetter propertySetterType, string fileName)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ctor(instance={0})", instance);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                _cILBOControls = cILBOControls;
                _elementChild = childNodes;
                _instance = instance;
                _propertySetterType = propertySetterType;
                _fileName = fileName;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, methodName, ex.Message), ex);
            }
        }


        /// <summary>
        /// Runs each direct child of _elementChild in turn. It returns false as soon as a handler
        /// or nested block returns false, and true when the list is exhausted. Child elements with
        /// names not handled below are skipped without any trace. Exceptions are wrapped with the
        /// category and method name and rethrown. A null _elementChild fails on the first
        /// Elements() call and ends up in that wrapper.
        /// </summary>
        public bool ExecuteStatements(VWRequestState reqState)
        {
            string methodName = string.Empty;
            try
            {
                // Stored before anything else, so that nested parsers created by the ForEach and
                // Condition handlers pass on the same request state.
                _reqState = reqState;
                methodName = "ExecuteStatements()";
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);

                // Elements() is enumerated once here to count the statements for the trace, then
                // again by the loop.
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("No of iRule Statements to be Execute :{0}", _elementChild.Elements().Count().ToString()));
                XElement group = null;
                int step = 0;
                // step only numbers the statements in the trace. It has no effect on execution.
                foreach (XElement child in _elementChild.Elements())
                {
                    step += 1;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Statement {0} of Type :{1}", step, child.Name.ToString()));
                    switch (child.Name.ToString())
                    {
                        // The named group is read fresh from the rule file on every call and its
                        // statements run in a nested block on the current row.
                        case "ExecuteGroup":
                            // The name attribute is required. If it is absent, the .Value access
                            // throws and the whole statement list aborts through the outer catch.
                            string GroupName = child.Attribute("name").Value;

                            // The group lookup is consumed inside the using block, so the reader
                            // is still open while the elements are read.
                            using (XmlReader r = XmlReader.Create(_fileName))
                            {
                                IEnumerable<XElement> groups = r.StreamElements(rdr =>
                                    rdr.ReadToFollowing("Group"));
                                // SingleOrDefault gives null when no Group has this name and
                                // throws when several do. Every Group it inspects must carry a
                                // name attribute.
                                group = groups.SingleOrDefault(elm => elm.Attribute("name").Value == GroupName);
                            }
                            // The group body runs with the current _instance, so inside a ForEach
                            // it acts on the same row as the statements around it.
                            if (!new iRuleXmlParser(_cILBOControls, group, _instance, _propertySetterType, _fileName).ExecuteStatements(reqState))
                                return false;
                            break;

                        case "Control":
                            // Control statements apply SetProperty and SetValue children to a
                            // single named control. ExecuteControlStmt returns true or throws, so
                            // this check only ever passes.
                            IControlStatement contStmt = new ControlStatement(child.Attribute("name").Value, iRuleControlType.Control);
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Execte Control Statement : {0}", child.Attribute("name").Value));
                            if (!ExecuteControlStmt(contStmt, child))
                                return false;
                            break;

                        case "Grid":
                            IControlStatement gridContStmt = new ControlStatement(child.Attribute("name").Value, iRuleControlType.GridControl);
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Execte Grid Statement : {0}", child.Attribute("name").Value));
                            // Grid statements may also contain View elements that scope their
                            // children to one view of the grid.
                            if (!ExecuteGridStmt(gridContStmt, child))
                                return false;
                            break;

                        case "LayoutControl":
                            ILayoutControlStatement layoutContStmt = new LayoutControlStatement(child.Attribute("name").Value);
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Execte Layout Control Statement : {0}", child.Attribute("name").Value));
                            // Layout controls only take SetProperty children. The value attribute
                            // must be present.
                            if (!ExecuteLayoutControlStmt(layoutContStmt, child))
                                return false;
                            break;

                        case "TabControl":
                            ITabControlStatement tabContStmt = new TabControlStatement(child.Attribute("name").Value);
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Execte Tab Control Statement : {0}", child.Attribute("name").Value));
                            // Tab statements go through ApplyTabControlProperty, which guards
                            // hiding the active tab and choosing the active tab.
                            if (!ExecuteTabControlStmt(tabContStmt, child))
                                return false;
                            break;

                        case "Condition":
                            // The Eval child's text is the expression to evaluate. More than one
                            // Eval child makes SingleOrDefault throw.
                            XElement evalPtr = child.Elements().Where(ele => ele.Name.ToString() == "Eval").SingleOrDefault();
                            // A Condition with no Eval child is skipped entirely. Neither branch
                            // runs.
                            if (evalPtr != null)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Execte Conditional Statement : {0}", evalPtr));
                                ConditionalStatement condStmt = new ConditionalStatement(evalPtr.Value);
                                if (!ExecuteConditionalStmt(condStmt, child))
                                    return false;
                            }
                            break;

                        case "ForEach":
                            ForEachType forEachType = ForEachType.Row;
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Execte ForEach Statement.");
                            try
                            {
                                // A type that does not parse is only logged. forEachType keeps its
                                // Row default, so the loop still runs over the rows.
                                forEachType = (ForEachType)Enum.Parse(typeof(ForEachType), child.Attribute("type").Value);
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("ForEach Type : {0}", forEachType.ToString()));
                            }
                            catch(Exception ex) 
                            {
                                TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Exception occured while parsing Enumeration Type : {0}", child.Attribute("type").Value));
                            }
                            // The in attribute names the grid whose rows are iterated. The ForEach
                            // element's own children form the loop body.
                            ForEachStatement foreachStmt = new ForEachStatement(forEachType, child.Attribute("in").Value);
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("ForEach Control : {0}", foreachStmt.GridName));
                            // Returns false as soon as any row's body returns false. Statements
                            // after this ForEach are then not run.
                            if (!ExecuteForEachStmt(foreachStmt, child))
                                return false;
                            break;

                        case "SetMessage":
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Execte Set Error Message Statement.");
                            // The Id attribute is required. Desc and the optional Severity are
                            // read in ExecuteSetMessageStmt.
                            MessageStatement msgStmt = new MessageStatement(child.Attribute("Id").Value);
                            if (!ExecuteSetMessageStmt(msgStmt, child))
                                return false;
                            break;

                        case "ExecuteTask":
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Execute InvokeTask Statement.");
                            // Only records the task name on the request state. Nothing is invoked
                            // here, and later statements keep running. A missing name attribute
                            // throws before the null-or-empty test.
                            if (_reqState != null && !string.IsNullOrEmpty(child.Attribute("name").Value))
                            {
                                // EventName and TaskName are both set to the same name.
                                _reqState.EventName = child.Attribute("name").Value;
                                _reqState.TaskName = child.Attribute("name").Value;
                            }
                            else
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "reqState is Null or InvokeTask Name is Empty.");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, methodName, ex.Message), ex);
            }
            // Reached only when every statement ran without returning false.
            return true;
        }

        #region "Setting UI Render Type"

        /// <summary>
        /// Returns whichever of the two values ranks higher in RenderType's order, so a later
        /// request never lowers a render type already chosen. For example, current renderModified
        /// with update renderNone stays renderModified.
        /// </summary>
        RenderType SetRenderType(RenderType currentRenderStyle, RenderType updateRenderStyle)
        {
            if (currentRenderStyle >= updateRenderStyle)
                return currentRenderStyle;
            return updateRenderStyle;
        }

        #endregion

        #region "Control Property Parsing..."


        /// <summary>
        /// Resolves the control once, then applies each child element through SetControlAction. A
        /// missing control is logged and counts as success, so the rule continues with the next
        /// statement.
        /// </summary>
        bool ExecuteControlStmt(IControlStatement contStmt, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try                
            {
                methodName = string.Format("ExecuteControlStmt(ControlName={0})", contStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                RenderType renderType = RenderType.renderNone;
                // GetControlX is the same lookup that ValueSubstitute uses for [#name.view]
                // tokens.
                IControl control = _cILBOControls.GetControlX(contStmt.ControlName);
                if (control != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("No of Statements to be parse for the Control \"{0}\" is {1}.", contStmt.ControlName, stmtPointer.Elements().Count()));
                    // Unlike the grid handler, every child marks the control as modified,
                    // including elements SetControlAction does not recognise.
                    foreach (XElement child in stmtPointer.Elements())
                    {
                        renderType = RenderType.renderModified;
                        SetControlAction(contStmt, control, child);
                    }
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Render Type for the Control \"{0}\" is {1}.", contStmt.ControlName, renderType.ToString()));
                    // A Control element with no children leaves RenderTypeAs untouched.
                    if (renderType != RenderType.renderNone)
                        control.RenderTypeAs = renderType;
                }
                else
                {
                    // Only logged. The method still returns true, so a rule naming a control
                    // absent from this UI does not abort.
                    TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Control \"{0}\" is NULL.", contStmt.ControlName));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        /// <summary>
        /// Walks the grid's children. Direct SetProperty elements apply to the grid with no view
        /// selected. A View element selects a view for its own children and clears it afterwards.
        /// Other elements are ignored and do not mark the grid modified.
        /// </summary>
        bool ExecuteGridStmt(IControlStatement contStmt, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ExecuteGridStmt(gridName={0})", contStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                IGridControl gridControl = _cILBOControls.GetGridControl(contStmt.ControlName);
                if (gridControl != null)
                {
                    RenderType renderType = RenderType.renderNone;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("No of Statements to be parse for the Grid Control \"{0}\" is {1}.", contStmt.ControlName, stmtPointer.Elements().Count()));
                    foreach (XElement child in stmtPointer.Elements())
                    {

                        // Direct SetValue children fall to default and are skipped. SetValue only
                        // takes effect inside a View.
                        switch (child.Name.ToString())
                        {
                            case "SetProperty":
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Parsing SetProperty for the Grid Control \"{0}\". ", contStmt.ControlName));
                                SetControlAction(contStmt, gridControl, child);
                                renderType = SetRenderType(renderType, RenderType.renderModified);
                                // continue skips the ResetViewInfo below. No view is active at
                                // this point, because each View clears its view on the way out.
                                continue;
                            case "View":
                                // The view name becomes contStmt.ViewName. It is the default
                                // left-hand view for SetValue and the view passed to the column
                                // and cell setters.
                                contStmt.SetViewInfo(child.Attribute("name").Value);
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Parsing View \"{0}\" for the Grid Control \"{1}\". ", child.Attribute("name").Value, contStmt.ControlName));
                                foreach (XElement viewChild in child.Elements())
                                {
                                    SetControlAction(contStmt, gridControl, viewChild);
                                }
                                break;
                            default:
                                // Unrecognised children leave renderType and the view info
                                // unchanged.
                                continue;
                        }
                        // Reached only after a View element. The ResetViewInfo that follows keeps
                        // the next View or SetProperty from inheriting this view.
                        renderType = SetRenderType(renderType, RenderType.renderModified);
                        contStmt.ResetViewInfo();
                    }
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Render Type for the Grid Control \"{0}\" is {1}.", contStmt.ControlName, renderType.ToString()));
                    // The render type is set after the loop. A complete render already asked for,
                    // as a SetVisibleRows property inside the loop does, is kept.
                    if (renderType != RenderType.renderNone && gridControl.RenderTypeAs != RenderType.renderComplete)
                        gridControl.RenderTypeAs = renderType;
                }
                else
                {
                    TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Grid \"{0}\" is NULL.", contStmt.ControlName));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        /// <summary>
        /// Dispatches a single SetProperty or SetValue element to the apply methods, using contStmt
        /// as scratch state for that one action. Other element names do nothing. The method returns
        /// true unless it throws.
        /// </summary>
        bool SetControlAction(IControlStatement contStmt, IControl control, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("SetControlAction(contStmt.ControlName={0})", contStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                switch (stmtPointer.Name.ToString())
                {
                    case "SetProperty":
                        DIPropertyType propType = DIPropertyType.None;
                        try
                        {
                            // Enum.Parse is case-sensitive here, so the type attribute must match
                            // a DIPropertyType member name exactly.
                            propType = (DIPropertyType)Enum.Parse(typeof(DIPropertyType), stmtPointer.Attribute("type").Value);
                        }
                        catch (Exception ex)
                        {
                            // The replacement exception carries only the failing type text, not
                            // the original exception.
                            throw new Exception("Exception occured while parsing the Enumeration for BOPropertyType :" + stmtPointer.Attribute("type").Value);
                        }
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Property Type to be apply : \"{0}\".", propType.ToString()));
                        // The name attribute is mapped to a PropertyNames value. When that value
                        // is PropertyNames.None, ApplyControlProperty logs it and skips the
                        // property.
                        PropertyNames name = PropertyUtil.GetPropertyName(stmtPointer.Attribute("name").Value);
                        // SetProperty, apply, then ResetProperty. The statement object holds a
                        // single pending property, so it must be cleared before the next child
                        // reuses it.
                        contStmt.SetProperty(name, propType, stmtPointer.Attribute("value").Value);
                        ApplyControlProperty(contStmt, control);
                        contStmt.ResetProperty();
                        break;
                    case "SetValue":
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Apply SetValue for the Control \"{0}\". ", contStmt.ControlName));
                        // Starts from the view chosen by an enclosing grid View element, if any.
                        // An lhsviewname attribute on the SetValue element overrides it.
                        string viewName = contStmt.ViewName;
                        if (stmtPointer.Attribute("lhsviewname") != null)
                            viewName = stmtPointer.Attribute("lhsviewname").Value;
                        // The element's text content is the right-hand expression.
                        // ApplyControlValue evaluates it.
                        contStmt.SetValueInfo(viewName, stmtPointer.Value);
                        ApplyControlValue(contStmt, control);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        /// <summary>
        /// Evaluates the right-hand expression and writes the result into the control for the
        /// current row (the zero-based loop row plus one, as for the row and cell setters). An
        /// empty expression is logged and skipped.
        /// </summary>
        bool ApplyControlValue(IControlStatement contStmt, IControl control)
        {
            string methodName = string.Empty;
            try
            {

                methodName = string.Format("ApplyControlValue(contStmt.ControlName={0})", contStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // Also covers a SetValue element with no text.
                if (string.IsNullOrEmpty(contStmt.RHSExpression))
                {
                    TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Null RHS Expression for the Control \"{0}\". ", contStmt.ControlName));
                    return true;
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Call SetControlValue for the Control \"{0}\" - View Name \"{1}\". ", contStmt.ControlName, contStmt.LHSViewName));
                // GetEvalValue returns an empty string when a token cannot be substituted. That
                // empty string is still written to the control below.
                string value = GetEvalValue(contStmt.RHSExpression);
                control.SetControlValue(contStmt.LHSViewName, value, _instance + 1);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        /// <summary>
        /// Applies the property held in contStmt according to its DIPropertyType. Control goes to
        /// the control itself, Column to a grid view, Row to a grid row and Cell to a grid view on
        /// a row. The row is _instance plus one. Property types without a case are ignored.
        /// </summary>
        bool ApplyControlProperty(IControlStatement contStmt, IControl control)
        {
            string methodName = string.Empty;
            try
            {

                methodName = string.Format("ApplyControlProperty(contStmt.ControlName={0})", contStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // Reached when the name attribute did not map to a known property.
                if (contStmt.PropertyName == PropertyNames.None)
                {
                    TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Null Property Statement for the Control \"{0}\". ", contStmt.ControlName));
                    return true;
                }
                // as gives null for controls that are not grids. The SetVisibleRows, Column, Row
                // and Cell paths all call through this reference.
                IGridControl gridControl = control as IGridControl;
                switch (contStmt.PropertyType)
                {
                    case DIPropertyType.Control:
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Call SetControlProperty for the Control \"{0}\". ", contStmt.ControlName));
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("PropertyName= \"{0}\", PropertyValue= \"{1}\". ", contStmt.PropertyName, contStmt.PropertyValue));
                        // SetVisibleRows is handled here rather than by SetControlProperty. It
                        // changes both row counts and forces a full render.
                        if (contStmt.PropertyName == PropertyNames.SetVisibleRows)
                        {
                            long rows = 0;
                            // A value that is not a number leaves rows at 0, so both counts become
                            // 0.
                            Int64.TryParse(contStmt.PropertyValue, out rows);
                            // The parsed count is tripled for both setters. A value of "5" gives
                            // 15 visible rows and 15 rows per page.
                            gridControl.SetVisibleRowCount(rows * 3);
                            gridControl.SetPageRowCount(rows * 3);
                            // ExecuteGridStmt sees renderComplete after its loop and does not
                            // replace it with renderModified.
                            gridControl.RenderTypeAs = RenderType.renderComplete;
                            
                        }
                        else
                            control.SetControlProperty(_propertySetterType, contStmt.PropertyName, contStmt.PropertyValue);
                        break;
                    case DIPropertyType.Column:
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Call SetColumnProperty for the Control \"{0}\". ", contStmt.ControlName));
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("PropertyName= \"{0}\", PropertyValue= \"{1}\", ViewName= \"{2}\".", contStmt.PropertyName, contStmt.PropertyValue, contStmt.ViewName));
                        gridControl.SetColumnProperty(_propertySetterType, contStmt.PropertyName, contStmt.PropertyValue, contStmt.ViewName);
                        break;
                    case DIPropertyType.Row:
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Call SetRowProperty for the Control \"{0}\". ", contStmt.ControlName));
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("PropertyName= \"{0}\", PropertyValue= \"{1}\", Instance= \"{2}\".", contStmt.PropertyName, contStmt.PropertyValue, _instance));
                        // Outside a ForEach, _instance is -1, so the row argument is 0. Inside the
                        // loop, row 0 becomes 1, row 2 becomes 3, and so on.
                        long rowInstance = _instance + 1;
                        gridControl.SetRowProperty(_propertySetterType, contStmt.PropertyName, contStmt.PropertyValue, rowInstance);
                        break;
                    case DIPropertyType.Cell:
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Call SetCellProperty for the Control \"{0}\". ", contStmt.ControlName));
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("PropertyName= \"{0}\", PropertyValue= \"{1}\", ViewName= \"{2}\", Instance= \"{3}\".", contStmt.PropertyName, contStmt.PropertyValue, contStmt.ViewName, _instance));
                        // Same row numbering as the Row case. The column comes from the view
                        // selected by the enclosing View element.
                        long cellInstance = _instance + 1;
                        gridControl.SetCellProperty(_propertySetterType, contStmt.PropertyName, contStmt.PropertyValue, contStmt.ViewName, cellInstance);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }

        #endregion

        #region "LayoutControl Property Parsing..."

        /// <summary>
        /// Same pattern as ExecuteControlStmt for a layout control. Any child marks it modified. A
        /// missing control is logged and treated as success.
        /// </summary>
        bool ExecuteLayoutControlStmt(ILayoutControlStatement layoutContStmt, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ExecuteLayoutControlStmt(LayoutControlName={0})", layoutContStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                ILayoutControl layoutControl = _cILBOControls.GetLayoutControl(layoutContStmt.ControlName);
                if (layoutControl != null)
                {
                    RenderType renderType = RenderType.renderNone;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("No of Statements to be parse for the Layout Control \"{0}\" is {1}.", layoutContStmt.ControlName, stmtPointer.Elements().Count()));
                    // Children other than SetProperty are ignored by SetLayoutControlAction but
                    // still set renderModified.
                    foreach (XElement child in stmtPointer.Elements())
                    {
                        renderType = RenderType.renderModified;
                        SetLayoutControlAction(layoutContStmt, layoutControl, child);
                    }
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Render Type for the Control \"{0}\" is {1}.", layoutContStmt.ControlName, renderType.ToString()));
                    if (renderType != RenderType.renderNone)
                        layoutControl.RenderTypeAs = renderType;
                }
                else
                {
                    TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Layout Control \"{0}\" is NULL.", layoutContStmt.ControlName));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        /// <summary>
        /// Only SetProperty is acted on. The property is held in the statement object for the apply
        /// call and cleared right after.
        /// </summary>
        bool SetLayoutControlAction(ILayoutControlStatement layoutContStmt, ILayoutControl layoutControl, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("SetLayoutControlAction(contStmt.ControlName={0})", layoutContStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                switch (stmtPointer.Name.ToString())
                {
                    case "SetProperty":
                        PropertyNames name = PropertyUtil.GetPropertyName(stmtPointer.Attribute("name").Value);
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Property to be apply : \"{0}\".", name.ToString()));
                        // Here the value attribute is required. Its absence throws, unlike the tab
                        // variant, which defaults to an empty string.
                        layoutContStmt.SetProperty(name, stmtPointer.Attribute("value").Value);
                        ApplyLayoutControlProperty(layoutContStmt, layoutControl);
                        layoutContStmt.ResetProperty();
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        bool ApplyLayoutControlProperty(ILayoutControlStatement layoutContStmt, ILayoutControl layoutControl)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ApplyLayoutControlProperty(contStmt.ControlName={0})", layoutContStmt.ControlName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Call SetControlProperty for the Layout Control \"{0}\". ", layoutContStmt.ControlName));
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("PropertyName= \"{0}\", PropertyValue= \"{1}\". ", layoutContStmt.PropertyName, layoutContStmt.PropertyValue));
                layoutControl.SetControlProperty(_propertySetterType, layoutContStmt.PropertyName, layoutContStmt.PropertyValue);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
        }

        #endregion

        #region "TabControl Property Parsing..."

        /// <summary>
        /// Resolves the tab by name and applies its SetProperty children in order. Any child marks
        /// the tab modified. A missing tab is logged and treated as success.
        /// </summary>
        bool ExecuteTabControlStmt(ITabControlStatement tabContStmt, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ExecuteLayoutControlStmt(LayoutControlName={0})", tabContStmt.TabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                ITabControl tabControl = _cILBOControls.GetTabControl(tabContStmt.TabName);
                if (tabControl != null)
                {
                    RenderType renderType = RenderType.renderNone;
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("No of Statements to be parse for the Tab Control \"{0}\" is {1}.", tabContStmt.TabName, stmtPointer.Elements().Count()));
                    // Children are applied in document order, so a later SetProperty of the same
                    // property overrides an earlier one.
                    foreach (XElement child in stmtPointer.Elements())
                    {
                        renderType = RenderType.renderModified;
                        SetTabControlAction(tabContStmt, tabControl, child);
                    }
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Render Type for the Control \"{0}\" is {1}.", tabContStmt.TabName, renderType.ToString()));
                    if (renderType != RenderType.renderNone)
                        tabControl.RenderTypeAs = renderType;
                }
                else
                {
                    TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Tab Control \"{0}\" is NULL.", tabContStmt.TabName));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        /// <summary>
        /// Same shape as the layout variant, except that a missing value attribute is read as an
        /// empty string.
        /// </summary>
        bool SetTabControlAction(ITabControlStatement tabContStmt, ITabControl tabControl, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("SetTabControlAction(contStmt.ControlName={0})", tabContStmt.TabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                switch (stmtPointer.Name.ToString())
                {
                    case "SetProperty":
                        PropertyNames name = PropertyUtil.GetPropertyName(stmtPointer.Attribute("name").Value);
                        TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Property to be apply : \"{0}\".", name.ToString()));
                        string value = string.Empty;
                        // An empty value is enough for ActiveTab, which ignores the value.
                        if (stmtPointer.Attribute("value") != null)
                            value = stmtPointer.Attribute("value").Value;
                        tabContStmt.SetProperty(name, value);
                        ApplyTabControlProperty(tabContStmt, tabControl);
                        tabContStmt.ResetProperty();
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }


        /// <summary>
        /// Applies one tab property, with two guards. A request to hide the active tab is rejected.
        /// A request to make a tab active is rejected when the tab name is empty or "mainpage". A
        /// rejection posts an error message and returns true, so the rule continues.
        /// </summary>
        bool ApplyTabControlProperty(ITabControlStatement tabContStmt, ITabControl tabControl)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ApplyTabControlProperty(tabCont.ControlName={0})", tabContStmt.TabName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Call SetControlProperty for the Tab Control \"{0}\". ", tabContStmt.TabName));
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("PropertyName= \"{0}\", PropertyValue= \"{1}\". ", tabContStmt.PropertyName, tabContStmt.PropertyValue));
                // Only the exact lowercase value "n" counts as hiding. The comparison is ordinal,
                // so "N" passes straight through to SetControlProperty.
                if (tabContStmt.PropertyName == PropertyNames.IsVisible && String.CompareOrdinal(tabContStmt.PropertyValue, "n") == 0)
                {
                    string activeTab = _cILBOControls.GetActiveTab();
                    if (String.CompareOrdinal(activeTab, tabControl.Name) == 0)
                    {
                        // The property is not applied. The message is raised with severity 6.
                        _cILBOControls.SetErrorMessage("iRule-TABSCP-001", "Active Tab Cannot be hidden", 6);
                        return true;
                    }

                }
                // ActiveTab switches the UI to this tab by its Name, whatever the property value
                // says. It is not passed to SetControlProperty.
                if (tabContStmt.PropertyName == PropertyNames.ActiveTab)
                {
                    // The ordinal comparison rejects "mainpage" only in that exact case.
                    if (string.IsNullOrEmpty(tabControl.Name) || String.CompareOrdinal(tabControl.Name, "mainpage") == 0)
                    {
                        _cILBOControls.SetErrorMessage("iRule-TABSCP-002", string.Format("Invalid Tab Name - {0}", tabControl.Name), 6);
                        return true;
                    }
                    // The new active tab is also what the IsVisible guard above compares against
                    // on later statements.
                    _cILBOControls.SetActiveTab(tabControl.Name);
                }
                else
                    tabControl.SetControlProperty(_propertySetterType, tabContStmt.PropertyName, tabContStmt.PropertyValue);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
        }

        #endregion

        #region "SetMessage Parsing..."

        /// <summary>
        /// Copies Desc and the optional Severity into the message statement and posts it. The
        /// result of SetErrorMessage becomes this method's result, so a false from it stops the
        /// current statement list.
        /// </summary>
        bool ExecuteSetMessageStmt(MessageStatement msgStmt, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ExecuteSetMessageStmt(MessageStatement Id={0})", msgStmt.MessageID);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // The Desc attribute is required. A missing one throws and is wrapped below.
                msgStmt.Message = stmtPointer.Attribute("Desc").Value;
                if (stmtPointer.Attribute("Severity") != null)
                {
                    // The explicit int conversion of XAttribute throws when the text is not an
                    // integer. When the attribute is absent, the severity keeps whatever
                    // MessageStatement started with.
                    msgStmt.Severity = (int)(stmtPointer.Attribute("Severity"));
                }
                // Returning this result lets the message sink halt the rule.
                return _cILBOControls.SetErrorMessage(msgStmt.MessageID, msgStmt.Message, msgStmt.Severity);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
        }
        #endregion

        #region "ForEachControl Statement Parsing..."

        /// <summary>
        /// Runs the ForEach element's own children once per grid row, each time in a new parser
        /// bound to that row. A missing grid is logged and treated as success.
        /// </summary>
        bool ExecuteForEachStmt(ForEachStatement foreachStmt, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ExecuteForEachStmt(foreach Grid Name={0})", foreachStmt.GridName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // The ForEach element itself is the container, so its direct children form the
                // loop body.
                XElement node = stmtPointer;
                bool ok = false;
                IGridControl gridControl = _cILBOControls.GetGridControl(foreachStmt.GridName);
                if (gridControl != null)
                {
                    // Only ForEachType.Row has a case. Any other type runs no rows and returns
                    // true.
                    switch (foreachStmt.ForEachType)
                    {
                        case ForEachType.Row:
                            TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("For Each Type for the Grid Control \"{0}\" is {1}.", foreachStmt.GridName, foreachStmt.ForEachType.ToString()));
                            // With 0 instances the loop body never runs. With 3, the rows run as
                            // instances 0, 1 and 2.
                            long noOfInstance = gridControl.GetNumInstances();
                            // instance is zero-based. Setters and readers add one, so row 0 is
                            // addressed as 1.
                            for (long instance = 0; instance <= (noOfInstance - 1); instance++)
                            {
                                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Executing Statement(s) for the Grid Control \"{0}\" Row Instance : \"{1}\"", foreachStmt.GridName, instance));
                                // Each row gets its own parser so that its _instance is fixed for
                                // every statement in that pass, including nested groups and
                                // conditions.
                                iRuleXmlParser ilParser = new iRuleXmlParser(_cILBOControls, node, instance, _propertySetterType, _fileName);
                                ok = ilParser.ExecuteStatements(_reqState);
                                // The remaining rows are skipped once any row returns false.
                                if (ok == false)
                                    return false;
                            }
                            break;
                    }
                }
                else
                {
                    TraceLogger.WriteError(TraceLogger.ILActSwitch, _traceCategory, string.Format("Grid Control \"{0}\" is NULL.", foreachStmt.GridName));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }

        #endregion

        #region "Conditional Statement Parsing..."

        /// <summary>
        /// Evaluates the condition expression and runs the TrueCond or FalseCond child as a nested
        /// block on the same row. A missing branch, or an expression that evaluates to empty, does
        /// nothing and returns true.
        /// </summary>
        bool ExecuteConditionalStmt(ConditionalStatement condStmt, XElement stmtPointer)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ExecuteConditionalStmt(condStmt.EvalID={0})", condStmt.EvalID);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // GetEvalValue substitutes tokens first. An unknown control or context name makes
                // it return empty.
                condStmt.Value = GetEvalValue(condStmt.EvalID);
                // An empty result runs neither branch.
                if (string.IsNullOrEmpty(condStmt.Value))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "");
                    return true;
                }
                // Only the exact text "True" selects TrueCond. Any other non-empty result, such as
                // "False" or "1", selects FalseCond.
                bool condition = (condStmt.Value == bool.TrueString) ? true : false;
                XElement condPtr = null;
                if (condition)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "");
                    // More than one TrueCond, or more than one FalseCond in the branch below,
                    // makes SingleOrDefault throw.
                    condPtr = stmtPointer.Elements().Where(ele => ele.Name.ToString() == "TrueCond").SingleOrDefault();
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "");
                    condPtr = stmtPointer.Elements().Where(ele => ele.Name.ToString() == "FalseCond").SingleOrDefault();
                }
                if (condPtr != null)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "");
                    // The branch keeps _instance, so statements inside it address the same grid
                    // row as the Condition itself.
                    iRuleXmlParser ilParser = new iRuleXmlParser(_cILBOControls, condPtr, _instance, _propertySetterType, _fileName);
                    return ilParser.ExecuteStatements(_reqState);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
            return true;
        }

        #endregion

        #region "iRule Substitution..."

        /// <summary>
        /// Replaces each [xitem] token in expr with a literal and returns the result. x is # for a
        /// control value given as name.view, or ~ for a context name. Tokens with any other prefix
        /// stay in the text. An unknown control or context name returns an empty string, which
        /// GetEvalValue treats as failure.
        /// </summary>
        string ValueSubstitute(string expr)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("ValueSubstitute(expr={0})", expr);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                string substitutedexpr = expr;

                // The lazy (.*?) takes the shortest text between brackets, so "[#a.v]+[#b.v]"
                // yields two matches, "#a.v" and "#b.v", rather than one.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
                System.Text.RegularExpressions.Regex.Escape("[") + "(.*?)" + System.Text.RegularExpressions.Regex.Escape("]"));
                System.Text.RegularExpressions.MatchCollection mactches = regex.Matches(expr);

                IControl control = null;
                if (mactches.Count > 0)
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "Value Substitute For Control/Context/etc.. ");
                    foreach (System.Text.RegularExpressions.Match match in mactches)
                    {
                        // Group 1 is the text inside the brackets. An empty token "[]" makes
                        // Substring(0, 1) below throw, and the exception is wrapped.
                        string cleanedUp = match.Groups[1].Value;
                        // The first character selects the source, and item is everything after it.
                        string type = cleanedUp.Substring(0, 1);
                        string item = cleanedUp.Substring(1);
                        switch (type)
                        {
                            case "#":
                                // Text before the first dot is the control name and text after it
                                // is the view. Anything after a second dot is dropped. A token
                                // with no dot fails at controlParts[1].
                                string[] controlParts = item.Split('.');
                                control = _cILBOControls.GetControlX(controlParts[0]);
                                // Stops substitution at once. Tokens already replaced are
                                // discarded with the rest of the expression.
                                if (control == null)
                                {
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Control {0} is currently not part of this ui.", controlParts[0]));
                                    return string.Empty;
                                }
                                // Reads at this parser's row, so inside a ForEach each row sees
                                // its own cell value.
                                ControlData data = GetControlValue(control, controlParts[1], _instance);
                                // Only the integer case can arrive empty, because date and char
                                // values come back already wrapped in # or quotes. An empty
                                // integer becomes "0".
                                if (string.IsNullOrEmpty(data.Value))
                                    data.Value = SetDefaultValue(data.Datatype, data.Value);
                                // Replace swaps every occurrence of the token, so a repeated token
                                // is substituted on its first match. The later match then finds
                                // nothing left to replace.
                                substitutedexpr = substitutedexpr.Replace("[#" + item + "]", data.Value);
                                break;
                            case "~":
                                // Context names are matched exactly and case-sensitively. "User"
                                // is not "user".
                                if (IsContextValue(item))
                                {
                                    ControlData data1 = GetContextValue(item);
                                    if (string.IsNullOrEmpty(data1.Value))
                                        data1.Value = SetDefaultValue(data1.Datatype, data1.Value);
                                    substitutedexpr = substitutedexpr.Replace("[~" + item + "]", data1.Value);
                                }
                                else
                                {
                                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Context \"{0}\" is not available.", item));
                                    return string.Empty;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, "No Matches found for Substitution.");
                }
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Actual Expression Value For the Expr \"{0}\" is :{1}", expr, substitutedexpr));
                return substitutedexpr;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Supplies a literal for an empty value by data type. The numeric types give "0", date
        /// gives DateTime.MinValue in the current culture's format, and char and every other type
        /// give a pair of double quotes, an empty string literal.
        /// </summary>
        string SetDefaultValue(ControlDataType datatype, string BOValue)
        {
            switch (datatype)
            {
                case ControlDataType.integer:
                case ControlDataType.@double:
                    return "0";
                // Unlike the values GetControlValue builds, this date is not wrapped in #.
                case ControlDataType.date:
                    return DateTime.MinValue.ToString();
                case ControlDataType.@long:
                    return "0";
                case ControlDataType.@char:
                    return "\"\"";
            }
            return "\"\"";
        }
        #endregion

        #region "Evaluate Eval Block.."

        /// <summary>
        /// Substitutes tokens into the expression, then evaluates it with a new Evaluator and
        /// returns the result's text. An empty substitution is logged and returned as empty without
        /// evaluating.
        /// </summary>
        string GetEvalValue(string evalID)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("GetEvalValue(evalID={0})", evalID);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                // An expression that is itself empty also ends up here and returns empty.
                string strLHSRHS = ValueSubstitute(evalID);
                if (string.IsNullOrEmpty(strLHSRHS))
                {
                    TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Eval \"{0}\" evaluated with error", evalID));
                    return string.Empty;
                }
                // A new evaluator is created for every evaluation.
                Norvano.VW.RT.Expression.Evaluator evaluator = new Norvano.VW.RT.Expression.Evaluator();
                Norvano.VW.RT.Expression.Interfaces.IOperand result = evaluator.EvaluateExpression(strLHSRHS);
                TraceLogger.WriteInfo(TraceLogger.ILActSwitch, _traceCategory, string.Format("Eval ID \"{0}\" evaluated and the result is :{1}", strLHSRHS, result.Value.ToString()));
                // The result text is compared against "True" by ExecuteConditionalStmt, and
                // SetValue writes it to a control.
                return result.Value.ToString();
            }
            catch (Exception ex)
            {
                // The new exception holds the eval text and message but does not keep the original
                // as its inner exception.
                throw new Exception("Error While Evaluate Eval ID " + evalID + " Error -" + ex.Message);
            }
        }

        #endregion

        #region "Value captured from Control and Context"

        /// <summary>
        /// Looks the control up by name and delegates to the IControl overload. A name with no
        /// matching control fails there on control.GetControlName() and is wrapped.
        /// </summary>
        ControlData GetControlValue(string controlName, string viewName, long instance)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("GetControlValue (controlName={0}, viewName={1}, instance={2})", controlName, viewName, instance);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                IControl control = _cILBOControls.GetControlX(controlName);
                return GetControlValue(control, viewName, instance);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Reads a view's value at the row and turns it into an expression literal. "integer" stays
        /// raw, "date" is wrapped in #, and anything else is wrapped in double quotes.
        /// </summary>
        ControlData GetControlValue(IControl control, string viewName, long instance)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("GetControlValue (control={0}, viewName={1}, instance={2})", control.GetControlName(), viewName, instance);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, methodName);
                TraceLogger.Write(TraceLogger.ILActSwitch, _traceCategory, string.Format("DataType for Control {0} : {1}", control.GetControlName(), control.GetDataType(viewName)));
                // Turns the zero-based row into the one-based instance. Outside a ForEach, -1
                // becomes 0.
                instance = instance + 1;
                string value = string.Empty;
                // Only multi-instance controls take the row. Other controls return their single
                // value whatever the row.
                if (control is IMultiInstanceControl)
                {
                    value = control.GetControlValue(viewName, instance);
                }
                else
                {
                    value = control.GetControlValue(viewName); ;
                }
                ControlData data = new ControlData();
                // Embedded double quotes become &quot;, so a value such as ab"c gives the literal
                // "ab&quot;c" and does not end the quoted string early.
                value = value.Replace("\"", "&quot;");
                // Enum.Parse throws for a data type name that is not a ControlDataType member (the
                // views' "date-time" is read as datetime). The switch below then overwrites the type anyway.
                data.Datatype = (ControlDataType)Enum.Parse(typeof(ControlDataType), control.GetDataType(viewName).Replace("-", ""));
                // Compared against the raw data type name. Only "integer" and "date" are kept
                // apart, and every other type, including numeric ones, is treated as text.
                switch (control.GetDataType(viewName))
                {
                   
                    case "integer":
                        data.Datatype = ControlDataType.@long;
                        data.Value = value;
                        break;
                    case "date":
                        data.Datatype = ControlDataType.date;
                        // A value of 2020-01-31 gives #2020-01-31#. An empty date gives "##",
                        // which is not empty, so no default is applied to it.
                        data.Value = "#" + value + "#";
                        break;
                    default:
                        data.Datatype = ControlDataType.@char;
                        // An empty text value gives "\"\"", an empty string literal.
                        data.Value = "\"" + value + "\"";
                        break;
                }
                return data;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Only these four names are known context items. ValueSubstitute gives up on any other ~
        /// token.
        /// </summary>
        bool IsContextValue(string contextItem)
        {
            switch (contextItem)
            {
                case "user":
                case "ouinstance":
                case "language":
                case "role":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads one of the four context items as a literal. user and role are wrapped in double
        /// quotes, while ouinstance and language are used raw. All four report
        /// ControlDataType.integer, so an empty raw value is replaced by "0" in ValueSubstitute.
        /// </summary>
        ControlData GetContextValue(string contextItem)
        {
            string methodName = string.Empty;
            try
            {
                methodName = string.Format("GetContextValue (contextItem={0})", contextItem);
                ControlData data = new ControlData();
                switch (contextItem)
                {
                    case "user":
                        data.Datatype = ControlDataType.integer;
                        data.Value = "\"" + _cILBOControls.LoginUser + "\"";
                        break;
                    case "ouinstance":
                        data.Datatype = ControlDataType.integer;
                        // as string gives null when the stored context value is not a string. The
                        // resulting empty value becomes "0" through SetDefaultValue.
                        data.Value = _cILBOControls.GetContextValue("ICT_LAUNCHINGOU") as string;
                        break;
                    case "language":
                        data.Datatype = ControlDataType.integer;
                        data.Value = _cILBOControls.GetContextValue("SCT_LOGINLANGID") as string;
                        break;
                    case "role":
                        data.Datatype = ControlDataType.integer;
                        // The quotes are added around the role whatever it holds, so even a
                        // missing role gives "\"\"" rather than an empty value.
                        data.Value = "\"" + (_cILBOControls.GetContextValue("ICT_LAUNCHINGROLE") as string) + "\"";
                        break;
                }
                // A name outside the four cases returns data with unset fields. IsContextValue
                // keeps ValueSubstitute from asking for one.
                return data;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}-{1}", methodName, ex.Message), ex);
            }
        }
        #endregion

    }
}

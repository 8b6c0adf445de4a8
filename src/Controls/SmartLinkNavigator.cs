/*
 * Keeps paging state for a navigation bar over the numbered instances of a grid, five instances
 * per page, and writes that state as XML for the client. Callers use 1-based instance numbers.
 * Tooltips and enable flags sit in parallel lists at index instance-1, and error messages are
 * keyed by instance-1 too. UpdateControlData moves the page window from a client node, either to
 * the page holding a chosen row or by the first, previous, next and last actions. RenderAsXml then
 * emits each row of the current window with its tooltip, disabled flag or error.
 */
#region Using Directives
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using Norvano.VW.RT.Web.Core;
#endregion Using Directives

namespace Norvano.VW.RT.Web.Controls
{
    /// <summary>
    /// Implements the Navigation bar Object for SmartLinks.
    /// </summary>
    [Serializable]
    public sealed class SmartLinkNavigator
    {

        string _traceCategory = string.Empty;
        internal string GridName = string.Empty;
        internal String LinkServiceName { get; set; }
        internal String LinkTaskName { get; set; }
        internal long CurrentInstance { get; set; }
        internal long MoveToInstance { get; set; }
        /// <summary>
        /// Total instance count; it caps the last rendered row and is the target of navlast.
        /// </summary>
        internal long _numberofInstances;
        /// <summary>
        /// 1-based index of the first instance on the visible page.
        /// </summary>
        private long _pageStartIndex = 1;
        private long _pagingSize = 5;
        private List<String> _instanceToolTip;
        private List<Boolean> _instanceEnable;
        /// <summary>
        /// Created on the first SetErrorMessage call, so it stays null when no error was set;
        /// RenderAsXml checks for that.
        /// </summary>
        private Dictionary<long, String> _instanceError;
        internal SmartLinkNavigator(string gridName, long numberofInstances, long currentInstance)
        {
            _traceCategory = string.Format("NavigationBarInfo(gridName={0})", gridName);

            _instanceToolTip = new List<string>();
            _instanceEnable = new List<bool>();

            GridName = gridName;
            LinkServiceName = string.Empty;

            _numberofInstances = numberofInstances;
            CurrentInstance = currentInstance;
            MoveToInstance = 0;

            UpdateStartIndex(CurrentInstance);
        }
        internal void SetErrorMessage(long instance, String errMsg)
        {
            string stepInfo = string.Empty;

            try
            {
                // Shifts to the zero-based key that RenderAsXml looks up with index-1.
                instance = instance - 1;

                stepInfo = string.Format("SetErrorMessage(instance={0}, errMsg = {1})", instance, errMsg);
                if (_instanceError == null)
                    _instanceError = new Dictionary<long, String>();

                // A later message for the same instance replaces the earlier one.
                if (_instanceError.ContainsKey(instance))
                {
                    _instanceError[instance] = errMsg;
                }
                else
                {
                    _instanceError.Add(instance, errMsg);
                }
            }
            catch (Exception e)
            {
                // Wraps any failure with the grid and call details, keeping the original as the
                // inner exception.
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }
        internal void SetToolTip(long instance, String toolTip, bool enable)
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = string.Format("SetToolTip(instance={0}, toolTip = {1}, enable={2})", instance, toolTip, enable);

                // Appends when instance is the next free slot. With three entries, instance 4
                // appends, instance 2 overwrites entry 1, and instance 6 throws.
                if (_instanceToolTip.Count() == instance - 1)
                {
                    _instanceToolTip.Add(toolTip);
                    _instanceEnable.Add(enable);
                }
                else
                {
                    if (_instanceToolTip.Count() < instance)
                        throw new Exception("Invalid instance id");

                    _instanceToolTip[Convert.ToInt32(instance) - 1] = toolTip;
                    _instanceEnable[Convert.ToInt32(instance) - 1] = enable;
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }

        internal void UpdateControlData(XmlNode controlNode)
        {
            string stepInfo = string.Empty;

            // A row number from the client is applied only while a move is pending (MoveToInstance
            // non-zero); otherwise the act attribute is read.
            if (controlNode.Attributes["rn"] != null && MoveToInstance != 0)
            {
                CurrentInstance = Convert.ToInt64(controlNode.Attributes["rn"].Value);
                //must set the starting dot
                if (CurrentInstance <= _pagingSize)
                {
                    _pageStartIndex = 1;
                }
                else
                {
                    UpdateStartIndex(CurrentInstance);
                }
            }
            else if (controlNode.Attributes["act"] != null)
            {
                String action = controlNode.Attributes["act"].Value;
                // Unknown actions leave the window unchanged.
                switch (action)
                {
                    case "navfirst":
                        _pageStartIndex = 1;
                        break;
                    case "navprev":
                        // The page start is kept at 1 or above.
                        _pageStartIndex -= _pagingSize;
                        if (_pageStartIndex < 1)
                            _pageStartIndex = 1;
                        break;
                    case "navnext":
                        // There is no upper bound here. RenderAsXml caps the end index at the
                        // instance count, so a start past that count renders no rows.
                        _pageStartIndex += _pagingSize;
                        break;
                    case "navlast":
                        UpdateStartIndex(_numberofInstances);
                        break;
                }
            }
        }

        private void UpdateStartIndex(long index)
        {
            // Rounds index down to the start of its page. With a page size of 5, index 7 gives
            // 7/5=1 with remainder 2, so tempIndex is 1 and the start is 6. Index 10 gives 2-1=1
            // and a start of 6, and index 5 gives 0 and a start of 1.
            long tempIndex = (index / _pagingSize) - (index % _pagingSize == 0 ? 1:0);

            _pageStartIndex = (tempIndex * _pagingSize)+1;
        }

        internal void RenderAsXml(RenderType renderType, XmlNode navInfoNode)
        {
            string stepInfo = string.Empty;

            try
            {
                stepInfo = string.Format("RenderAsXml(renderType={0})", renderType);

                XmlDocument doc = navInfoNode.OwnerDocument; 

                XmlNode smNode = doc.CreateElement("snbi");
                navInfoNode.AppendChild(smNode);
                
                XmlElement infElement = doc.CreateElement("inf");

                infElement.SetAttribute("ci", CurrentInstance.ToString());

                infElement.SetAttribute("noi", _numberofInstances.ToString());

                XmlElement listElement = doc.CreateElement("ld");

                infElement.AppendChild(listElement);

                long endIndex;
                
                // With no current instance, only ci, noi and an empty ld list are written.
                if (CurrentInstance != 0)
                {
                    // Last row of the page, clipped to the count: a start of 6, size 5 and 8
                    // instances give min(10, 8) = 8, so rows 6 to 8 are written.
                    endIndex = ((_pageStartIndex - 1) + _pagingSize);
                    endIndex = (_numberofInstances < endIndex) ? _numberofInstances : endIndex;

                    
                    infElement.SetAttribute("psz", _pagingSize.ToString());

                    infElement.SetAttribute("psi", _pageStartIndex.ToString());

                    infElement.SetAttribute("pei", endIndex.ToString());

                    // Each row in the window without an error needs a tooltip and an enable entry.
                    // If either is missing, the list lookup fails and the failure is wrapped
                    // below.
                    for (int index = Convert.ToInt32(_pageStartIndex); index <= endIndex; index++)
                    {
                        XmlElement rowelement = doc.CreateElement("r");
                        listElement.AppendChild(rowelement); 
                        if (_instanceError != null && _instanceError.ContainsKey(index - 1))
                        {
                            rowelement.SetAttribute("err", _instanceError[index - 1].ToString());
                        }
                        else
                        {
                            rowelement.SetAttribute("v", _instanceToolTip[index - 1].ToString());
                            // The e attribute appears only for disabled rows, with the value
                            // False; enabled rows omit it.
                            if (_instanceEnable[index - 1] == false)
                            {
                                rowelement.SetAttribute("e", _instanceEnable[index - 1].ToString());
                            }
                        }
                    }
                }
                smNode.AppendChild(infElement);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0}-{1}-{2}", _traceCategory, stepInfo, e.Message), e);
            }
        }
    }
}

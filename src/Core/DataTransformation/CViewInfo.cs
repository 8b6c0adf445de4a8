/*
 * Holds the descriptive settings of one view as settable auto-properties, with no behavior of its
 * own.
 */
using System.Xml.Serialization;
using Norvano.VW.RT.Web.Utility;
using VWException = Norvano.VW.RT.Web.Core.VWException;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Norvano.VW.RT.Web.Logger;
using Norvano.VW.RT.Web.Controls.Data;
using Norvano.VW.RT.Web.Controls;
using System.Web;
using System.Linq.Expressions;
namespace Norvano.VW.RT.Web.Core.DataTransformation
{
    internal class CViewInfo
    {
         
        public string ViewName
        {
            get;
            set;
        }

        /// <summary>
        /// DoubleValue is an Open XML SDK class, so Width starts as null rather than zero.
        /// </summary>
        public DoubleValue Width 
        { 
            get; set; 
        }
        public string Caption { get; set; }

        /// <summary>
        /// Height is unsigned, so it cannot go negative, and it starts at 0.
        /// </summary>
        public uint Height{get;set;}

        public string ViewType{get;set;}

        public string DataType{get;set;}

        public string ft{get;set;}

        public string ido{get;set;}

        public bool Visible{get;set;}

        public string ListEditViews{get;set;}

        public string SetData{get;set;}

        public string SearchColum{get;set;}

        public bool Mandatory { get; set; }

        public string DataContainer { get; set; }

        
    }
}

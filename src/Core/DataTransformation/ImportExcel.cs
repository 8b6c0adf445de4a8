/*
 * Imports one worksheet of an Open XML workbook into a grid control. It finds the sheet named
 * after the grid, takes column letters from the sheet's column definitions and reads column
 * metadata from "view" elements in the workbook's first custom XML part. Cells are then streamed
 * row by row with an OpenXmlReader. The first row supplies grid view names by position, and later
 * cells are checked against each column's declared data type, normalised to raw date, time or
 * number text and written to the grid at their row index minus one. Rows whose modeflag cell holds
 * D are deleted from the grid once every row is written, and any failure ends the import with
 * false and a message in the out parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Workbook = DocumentFormat.OpenXml.Spreadsheet.Workbook;
using System.Web;
using System.IO;
using Norvano.VW.RT.Web.Controls;
using System.Xml;
using System.Xml.Linq;
using Norvano.VW.RT.Web.Controls.Data;

namespace Norvano.VW.RT.Web.Core.DataTransformation {
    /// <summary>
    /// Keeps the open document, readers and per-import lists in fields, so one instance serves a
    /// single ImportData call and Dispose then releases the memory copy and the document. Creating
    /// an instance reads the SessionManager from the current HTTP session, so it can only be built
    /// while a request with session state is active.
    /// </summary>
    public class ImportExcel: IDisposable {
        /// <summary>
        /// Receives the start and end timestamps and the column-skip trace lines written during
        /// ImportData; Dispose disposes it.
        /// </summary>
        DefaultTraceListener outputDebugString = new DefaultTraceListener();
        IGridControl _gridControl;
        IMessage m_IMessage;      
        /// <summary>
        /// In-memory copy of the uploaded file that backs the opened document; it stays open until
        /// Dispose.
        /// </summary>
        System.IO.MemoryStream ms = null;
        System.IO.BinaryReader br = null;
        byte[] byteArray = null;           
        SpreadsheetDocument _myDoc; 
        WorkbookPart workbookPart;
        WorksheetPart worksheetPart; 
        /// <summary>
        /// Looked up when the instance is created, so a missing HttpContext or session entry makes
        /// the constructor throw before ImportData can run.
        /// </summary>
        ISessionManager ISManager = (ISessionManager)HttpContext.Current.Session["SessionManager"];
        /// <summary>
        /// Streams the target worksheet element by element, so rows are handled as they are read
        /// instead of loading the whole sheet into memory.
        /// </summary>
        OpenXmlReader worksheetReader;       
        OpenXmlReader sharestringReader;
        /// <summary>
        /// View names taken from the first worksheet row, indexed by the same position counter used
        /// for cellRange and custViewInfo.
        /// </summary>
        ArrayList viewnames;  
        /// <summary>
        /// Expected column letters by position, built from the sheet's column definitions; a cell
        /// is placed by comparing its reference letters with the entry at the current position.
        /// </summary>
        List<string> cellRange = new List<string>();
        private IContext ISMContext;
        /// <summary>
        /// Cell being processed, held in a field so both the matched branch and the gap-filling
        /// branch in ImportData can read its style, type and value.
        /// </summary>
        private Cell c;
        /// <summary>
        /// Shared string table in file order; a shared-string cell's value text is an index into
        /// this list.
        /// </summary>
        private List<string> lstShareString;
        /// <summary>
        /// Replaced by the grid's Views on each matched cell and used to decide whether a column
        /// may be written.
        /// </summary>
        Dictionary<string, ViewInfo> _viewinfo = new Dictionary<string, ViewInfo>();
        /// <summary>
        /// Column metadata from the custom XML part, keyed by the position of each view element, so
        /// key N describes column position N of the worksheet.
        /// </summary>
        Dictionary<int, CViewInfo> custViewInfo = new Dictionary<int, CViewInfo>();
        /// <summary>
        /// Grid row indexes (worksheet row index minus one) whose modeflag cell is D; they are
        /// selected and deleted after all rows are written, then cleared.
        /// </summary>
        List<long> deletedRows =new List<long>();
        /// <summary>
        /// Ids of custom number formats whose code contains #, a dot and 0 but neither d nor h;
        /// rebuilt on every scan in ImportData.
        /// </summary>
        List<uint> decimalNumberFormatId = new List<uint>();
        ExportExcel ex;
        /// <summary>
        /// These three hold the id of the last custom number format classed as date (d, no h),
        /// date-time (d and h) and time (h, no d); a later matching format overwrites an earlier
        /// id.
        /// </summary>
        uint dateNumberFormatId;
        uint datetimeNumberFormatId;
        uint timeNumberFormatId;
        /// <summary>
        /// Highest number of columns a worksheet can hold (A to XFD)
        /// </summary>
        private const int MaxWorksheetColumns = 16384;
    

        /// <summary>
        /// Import data from an excel file to a grid
        /// </summary>
        /// <param name="controlname">existing grid's reference name</param>
        /// <param name="inputStream">reference of the file which is being imported</param>
        /// <param name="gridControl">grid control reference in which the data is imported to</param>
        /// <param name="ErrorMesg">if any error is encountered during import process, it will be captured in this variable as out parameter</param> 
        /// <returns>returns true if import has been successful and else false</returns>
        public bool ImportData(string controlname, Stream inputStream, IGridControl gridControl, out string ErrorMesg){
          
            // The context supplies the date and time format and separator settings read by
            // ConvertDateToRawFormat(string) and ConvertTimeToRawFormat. It is fetched outside the
            // try, so a failure here throws to the caller instead of returning false.
            ISMContext = ISManager.GetContextObject();
            
            try {

                // Copies the whole input into a MemoryStream so the package is opened for editing
                // on a writable, expandable copy rather than on the caller's stream; reading
                // Length bytes needs an input that reports its length.
                br = new System.IO.BinaryReader(inputStream);
                byteArray = br.ReadBytes((int)inputStream.Length);
                ms = new System.IO.MemoryStream();
                ms.Write(byteArray, 0, byteArray.Length);
                br = null;
                byteArray = null;
                // Holds "success" only until a failure path overwrites it, so callers should rely
                // on the return value.
                ErrorMesg = "success";
                _gridControl = gridControl;
                // The grid is emptied before any validation, so a failed import leaves it empty or
                // holding only the rows written before the failing cell.
                _gridControl.Clear();    
                string cellValue = string.Empty;
                ArrayList Custom_Col_Styles = new ArrayList();
                outputDebugString.WriteLine("ImportData -->   Starts  :- "+DateTime.Now.ToString());
              
                // mydoc and _myDoc refer to the same document. The using block disposes it when
                // the block ends, and the field lets the style lookups below and Dispose reach it.
                using (SpreadsheetDocument mydoc = _myDoc = SpreadsheetDocument.Open(ms,true)) {                     
                      workbookPart = _myDoc.WorkbookPart;

                      // Sheet names are compared with controlname by exact, case-sensitive string
                      // equality.
                      if (!IsValidGrid(workbookPart,controlname)) {
                          ErrorMesg = "The file being imported does not match this multiline's column definition";
                          return false;
                      }

                      worksheetPart = GetWorksheetFromSheetName(workbookPart, controlname);                     
                      // Both readers are forward-only. The shared strings are read in full before
                      // the worksheet so that cell indexes can be resolved while rows stream.
                      worksheetReader = OpenXmlReader.Create(worksheetPart);
                      sharestringReader = OpenXmlReader.Create(workbookPart.SharedStringTablePart);
                      // Only the first custom XML part is read; a workbook without one makes
                      // ElementAt throw, and the catch below turns that into the exception
                      // message.
                      CustomXmlPart custom = workbookPart.CustomXmlParts.ElementAt(0);                     
                      XDocument xDocument = XDocument.Load(XmlReader.Create(custom.GetStream(FileMode.Open)));
                      // Selects, in document order, every view element that is a direct child of
                      // any element in the part.
                      IEnumerable<XElement> views = from element in xDocument.Descendants()
                                                    .Elements("view")
                                                    select element;
                      int Index = 0;
                      foreach (XElement element in views) {
                          // Each view's position becomes its key. viewname is required, since
                          // reading Value on a missing attribute throws. Other attributes default
                          // to empty text, while visible and mandatory default to false and must
                          // otherwise read true or false for Convert.ToBoolean.
                          custViewInfo.Add(Index, new CViewInfo() { ViewName = element.Attribute("viewname").Value, ViewType = element.Attribute("viewtype") != null ? element.Attribute("viewtype").Value : string.Empty, Caption = element.Attribute("caption") != null ? element.Attribute("caption").Value : string.Empty, DataType = element.Attribute("datatype") != null ? element.Attribute("datatype").Value : string.Empty, ft = element.Attribute("format") != null ? element.Attribute("format").Value : string.Empty, ido = element.Attribute("isdisponly") != null ? element.Attribute("isdisponly").Value : string.Empty, Visible = Convert.ToBoolean(element.Attribute("visible") != null ? element.Attribute("visible").Value : "false"), Mandatory = Convert.ToBoolean(element.Attribute("mandatory") != null ? element.Attribute("mandatory").Value : "false") });
                          Index++;
                      }                      
                      viewnames = new ArrayList();                      
                      int colindex = 0;
                      int rowindex = 0;
                     
                      lstShareString = new List<string>();
                      while (sharestringReader.Read()) {
                          if (sharestringReader.ElementType == typeof(SharedStringItem)) {
                              SharedStringItem ssi = (SharedStringItem)sharestringReader.LoadCurrentElement();
                              // Text holds the plain t element; rich-text items have no t child,
                              // so InnerText joins their runs instead. Adding every item, empty
                              // ones included, keeps list positions equal to shared string
                              // indexes.
                              lstShareString.Add(ssi.Text != null ? ssi.Text.Text : ssi.InnerText);

                          }
                      }
                      sharestringReader.Dispose();
                      while (worksheetReader.Read()) {
                          // The cols element precedes sheetData in a worksheet, so cellRange is
                          // complete before the first row is read. A sheet without column
                          // definitions leaves cellRange empty, and the first cell lookup then
                          // throws.
                          if (worksheetReader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Column)) {
                              Column col = (Column)worksheetReader.LoadCurrentElement();                              
                              // Each definition covers Min to Max inclusive, but letters come from
                              // a running counter rather than from Min, so definitions 1-2 and 5-5
                              // yield A, B, C. The counter stops at MaxWorksheetColumns.
                              for (uint i = col.Min; i <= col.Max && colindex < MaxWorksheetColumns; i++) {                                  
                                  Custom_Col_Styles.Add(col.Style);
                                  cellRange.Add(ExcelColumnIndexToName(colindex));
                                  colindex++;
                              }
                          }                          
                          // This scan of the stylesheet's custom number formats runs for every
                          // element the reader visits. The decimal id list is cleared first so it
                          // reflects only the latest scan.
                          decimalNumberFormatId.Clear();
                          NumberingFormats numberingFormat = _myDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats;
                          if (numberingFormat != null) {
                              foreach (OpenXmlElement item in numberingFormat) {
                                  NumberingFormat nf = (NumberingFormat)item;
                                  // The order of tests matters. A code with both d and h counts as
                                  // date-time, d alone as date and h alone as time, and only codes
                                  // with neither reach the decimal test, so a code such as #.00
                                  // counts as decimal.
                                  if (nf.FormatCode.ToString().Contains("d") && nf.FormatCode.ToString().Contains("h")) {
                                      datetimeNumberFormatId = (uint)nf.NumberFormatId;
                                  }
                                  else if (nf.FormatCode.ToString().Contains("d")) {
                                      dateNumberFormatId = (uint)nf.NumberFormatId;
                                  }
                                  else if (!nf.FormatCode.ToString().Contains("d") && nf.FormatCode.ToString().Contains("h")) {
                                      timeNumberFormatId = (uint)nf.NumberFormatId;
                                  }
                                  else if (nf.FormatCode.ToString().Contains("#") && nf.FormatCode.ToString().Contains(".") && nf.FormatCode.ToString().Contains("0")) {
                                      decimalNumberFormatId.Add((uint)nf.NumberFormatId);
                                  }

                              }
                          }
                          // A row is processed cell by cell: ReadFirstChild moves to the first
                          // cell and the do-while then visits each sibling. count is the position
                          // in cellRange, viewnames and custViewInfo that the next expected cell
                          // occupies.
                          if (worksheetReader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Row)) {
                              worksheetReader.ReadFirstChild();
                              Dictionary<int, Hashtable> dict = new Dictionary<int, Hashtable>();
                              int count = 0;
                              bool empty = false;
                             
                              string sCColumnName = string.Empty;
                              string cellcolumn = string.Empty;                             
                              do {
                                  cellValue = string.Empty;
                                  if (worksheetReader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Cell)) {
                                      c = (DocumentFormat.OpenXml.Spreadsheet.Cell)worksheetReader.LoadCurrentElement();
                                      // Expected letter for this position. cellRange[count] throws
                                      // when a row has more positions than the column definitions,
                                      // and the catch then ends the import.
                                      sCColumnName = cellRange[count].ToString();                                   
                                      // Without a cell reference the cell's column cannot be
                                      // compared with cellRange, so the import stops and asks for
                                      // the file to be opened and saved again.
                                      if (c.CellReference != null) {
                                          cellcolumn = GetColumnName((string)c.CellReference, count + 1);
                                      }
                                      else {
                                          ErrorMesg = "Open and Save the Excel before importing into the Grid";
                                          return false;
                                      }                                   
                                      // Ordinal equality means the cell sits at the expected
                                      // position; otherwise the else branch fills the skipped
                                      // positions first.
                                      if (string.CompareOrdinal(sCColumnName, cellcolumn) == 0) {                                        
                                          // A cell without StyleIndex uses CellFormats entry 11,
                                          // so the stylesheet must hold at least twelve cell
                                          // formats or ElementAt throws.
                                          int styleIndex = c.StyleIndex != null ? Convert.ToInt32(c.StyleIndex.ToString()) : 11;
                                          CellFormat cf = (CellFormat)_myDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ElementAt(styleIndex);                                                                           
                                          uint format = cf.NumberFormatId;

                                          // GetCellValue resolves shared strings and, on the first
                                          // row, also records the value as the view name for this
                                          // position.
                                          cellValue = GetCellValue(c, rowindex);
                                          #region Data Validation
                                          // In this branch rows 0 and 1 only pass through
                                          // GetCellValue; typed checks and grid writes start at
                                          // row index 2, which lands in grid row 1. Columns at
                                          // positions 0 and 1 are written without type checks.
                                          if (rowindex >1) {
                                            if (count>1 && !string.IsNullOrEmpty(cellValue)) {
                                              // Dates in shared-string cells are reordered using
                                              // the session's date format. Numeric cells hold an
                                              // OLE Automation serial day count that FromOADate
                                              // converts. Both end as yyyy-MM-dd, with HH:mm:ss
                                              // added only for datetime columns.
                                              if (string.CompareOrdinal(custViewInfo[count].DataType,"date")==0 || string.CompareOrdinal(custViewInfo[count].DataType, "datetime") == 0) {
                                                string originalValue = cellValue;
                                                  if (c.DataType != null && ((string)c.DataType) == "s") {
                                                      cellValue = ConvertDateToRawFormat(cellValue);
                                                  }
                                                  else {
                                                      bool isDateTime = string.CompareOrdinal(custViewInfo[count].DataType, "datetime")==0?true:false;
                                                      // A non-numeric value in a cell that is not a shared
                                                      // string makes double.Parse throw, which ends the
                                                      // import with the exception message.
                                                      DateTime dt = DateTime.FromOADate(double.Parse(cellValue, CultureInfo.InvariantCulture));
                                                      cellValue = ConvertDateToRawFormat(dt, isDateTime);
                                                  }
                                                  DateTime result;
                                                  // The raw form is yyyy-MM-dd with an optional
                                                  // HH:mm:ss. An empty result from the string overload
                                                  // fails here, and the message shows the cell's
                                                  // original text kept in originalValue.
                                                  if (!DateTime.TryParse(cellValue, out result)) {
                                                      ErrorMesg = GetErrorMessage(originalValue, sCColumnName, rowindex);
                                                      return false;
                                                  }
                                              }
                                            
                                            }
                                              // A time that parses as a number is a fraction of a
                                              // day, so 0.75 becomes 18:00:00 through TimeSpan.
                                              // Other text is converted with the session's time
                                              // settings, and an empty result fails the import.
                                              if (count > 1 && !string.IsNullOrEmpty(cellValue) && string.CompareOrdinal(custViewInfo[count].DataType, "time") == 0) {                                               
                                                  double time=0;
                                                  if (double.TryParse(cellValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out time)) {
                                                      cellValue = TimeSpan.FromDays(time).ToString();
                                                  }
                                                  else {
                                                      string sTime = ConvertTimeToRawFormat(cellValue);
                                                      if (!string.IsNullOrEmpty(sTime)) {
                                                          cellValue = sTime;
                                                      }
                                                      else {
                                                          ErrorMesg = GetErrorMessage(cellValue, sCColumnName, rowindex);
                                                          return false;
                                                      }
                                                  }
                                              }
                                              // Decimals are parsed with the invariant culture and
                                              // rewritten with eight decimals, so 2.5 becomes
                                              // 2.50000000; string.Format uses the current culture
                                              // for the decimal separator.
                                              if (count > 1 && !string.IsNullOrEmpty(cellValue) && string.CompareOrdinal(custViewInfo[count].DataType, "decimal") == 0) {
                                                  double decimalvalue;                                              
                                                  if (double.TryParse(cellValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out decimalvalue)) {
                                                      cellValue = string.Format("{0:F8}", decimalvalue);
                                                  }
                                                  else {
                                                      ErrorMesg = GetErrorMessage(cellValue, sCColumnName, rowindex);
                                                      return false;
                                                  }
                                              }
                                              // int.TryParse uses the current culture and accepts
                                              // no fractional part, so 3.0 or 1.5 fails the import
                                              // with a position message.
                                              if (count > 1 && !string.IsNullOrEmpty(cellValue) && string.CompareOrdinal(custViewInfo[count].DataType, "integer") == 0) {
                                                  int ivalue;                                              
                                                  if (int.TryParse(cellValue, out ivalue)) {
                                                      cellValue = ivalue.ToString();
                                                  }
                                                  else {
                                                      ErrorMesg = GetErrorMessage(cellValue, sCColumnName, rowindex);
                                                      return false;
                                                  }
                                              }
                                              #endregion

                                              // Both this test and the write below run, so the D
                                              // is still stored in the modeflag column while its
                                              // grid row is queued for deletion.
                                              if (viewnames[count].ToString() == "modeflag" && cellValue == "D") {                                               
                                                  deletedRows.Add(rowindex - 1);                                                
                                              }
                                                                                            
                                                  string sViewName = viewnames[count].ToString();
                                                  // The grid's view dictionary is re-read for each
                                                  // cell; indexing it with a view name the grid does
                                                  // not have throws and ends the import.
                                                  _viewinfo = _gridControl.Views;
                                                  // deleteflag is never written. Any other column is
                                                  // written when it is modeflag, visible or not a
                                                  // combo box, so only hidden combo box columns are
                                                  // skipped.
                                                  if (string.CompareOrdinal(sViewName, "deleteflag") != 0)
                                                  {
                                                   
                                                      if (string.CompareOrdinal(sViewName, "modeflag") == 0 || _viewinfo[sViewName].Visible || _viewinfo[sViewName].ColumnType != ViewType.combobox)
                                                      {
                                                          _gridControl.SetControlValue(viewnames[count].ToString(), cellValue, rowindex - 1);
                                                      }                                                 
                                              }
                                              
                                          }                                        
                                           // Advanced for every cell handled in this branch, rows
                                           // 0 and 1 included, so positions stay aligned across
                                           // the row.
                                           count++;
                                      }
                                      else {
                                          // The cell's letters lie beyond the expected position
                                          // because the file left out empty cells. Each skipped
                                          // position is written as an empty string under the same
                                          // column rules. For an expected B and a cell at D, B and
                                          // C are written empty and the loop stops at D. Positions
                                          // after a row's last cell get no write, and a cell whose
                                          // letters never match walks count past cellRange and
                                          // throws.
                                          while (string.CompareOrdinal(sCColumnName, cellcolumn) != 0) {
                                              outputDebugString.WriteLine("Cell Looping till Actual Column equals to Current Column, ActualColumnName : " + sCColumnName + "Current Column Name :" + cellcolumn);
                                              string sViewName = viewnames[count].ToString();
                                              cellValue = string.Empty;
                                              if (string.CompareOrdinal(sViewName, "deleteflag") != 0)
                                              {
                                               
                                                if (string.CompareOrdinal(sViewName, "modeflag") == 0 || _viewinfo[sViewName].Visible || _viewinfo[sViewName].ColumnType != ViewType.combobox)
                                                {
                                                  _gridControl.SetControlValue(viewnames[count].ToString(), cellValue, rowindex - 1);
                                                }                                             
                                              }
                                              count++;                                            
                                              sCColumnName = cellRange[count].ToString();                                              
                                          }                                        
                                          if (string.CompareOrdinal(sCColumnName, cellcolumn) == 0)
                                          {
                                            // This test admits deleteflag while the write at the
                                            // end skips it. As a result, deleteflag and hidden
                                            // combo box columns both stay unwritten, but the typed
                                            // checks still run for deleteflag.
                                            if (string.CompareOrdinal(viewnames[count].ToString(), "deleteflag") == 0 || _viewinfo[viewnames[count].ToString()].Visible || _viewinfo[viewnames[count].ToString()].ColumnType != ViewType.combobox)
                                            {
                                              outputDebugString.WriteLine("Cell Looping ActualColumnName : " + sCColumnName + "Current Column Name :" + cellcolumn);
                                              CellFormat cf = (CellFormat)_myDoc.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.ElementAt(c.StyleIndex != null ? Convert.ToInt32(c.StyleIndex.ToString()) : 11);
                                              uint format = cf.NumberFormatId;
                                              cellValue = GetCellValue(c, rowindex);
                                              #region Data Validation
                                              // Unlike the matched branch, this block has no row
                                              // index check, so typed validation here applies to
                                              // every row, with the same date conversion rules.
                                              if (count > 1 && !string.IsNullOrEmpty(cellValue))
                                              {
                                                if (string.CompareOrdinal(custViewInfo[count].DataType, "date") == 0 || string.CompareOrdinal(custViewInfo[count].DataType, "datetime") == 0)
                                                {
                                                  string originalValue = cellValue;
                                                  if (c.DataType != null && ((string)c.DataType) == "s")
                                                  {
                                                    cellValue = ConvertDateToRawFormat(cellValue);
                                                  }
                                                  else
                                                  {
                                                    bool isDateTime = string.CompareOrdinal(custViewInfo[count].DataType, "datetime") == 0 ? true : false;
                                                    DateTime dt = DateTime.FromOADate(double.Parse(cellValue, CultureInfo.InvariantCulture));
                                                    cellValue = ConvertDateToRawFormat(dt, isDateTime);
                                                  }
                                                  DateTime result;
                                                  if (!DateTime.TryParse(cellValue, out result))
                                                  {
                                                    ErrorMesg = GetErrorMessage(originalValue, sCColumnName, rowindex);
                                                    return false;
                                                  }
                                                }
                                              }
                                              if (count > 1 && !string.IsNullOrEmpty(cellValue) && string.CompareOrdinal(custViewInfo[count].DataType, "time") == 0)
                                              {
                                                double time = 0;
                                                if (double.TryParse(cellValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out time))
                                                {
                                                  cellValue = TimeSpan.FromDays(time).ToString();
                                                }
                                                else
                                                {
                                                  string sTime = ConvertTimeToRawFormat(cellValue);
                                                  if (!string.IsNullOrEmpty(sTime))
                                                  {
                                                    cellValue = sTime;
                                                  }
                                                  else
                                                  {
                                                    ErrorMesg = GetErrorMessage(cellValue, sCColumnName, rowindex);
                                                    return false;
                                                  }
                                                }
                                              }
                                              // Here a decimal is normalised only when the cell's
                                              // number format id is above 0, so cells in format 0
                                              // keep their text. The value is rewritten without
                                              // padding, so 2.5 stays 2.5 instead of getting eight
                                              // decimals.
                                              if (count > 1 && format > 0 && !string.IsNullOrEmpty(cellValue) && string.CompareOrdinal(custViewInfo[count].DataType, "decimal") == 0)
                                              {
                                                double decimalvalue;
                                                if (double.TryParse(cellValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out decimalvalue))
                                                {
                                                  cellValue = Convert.ToDecimal(decimalvalue.ToString()).ToString();
                                                }
                                                else
                                                {
                                                  ErrorMesg = GetErrorMessage(cellValue, sCColumnName, rowindex);
                                                  return false;
                                                }
                                              }
                                              if (count > 1 && !string.IsNullOrEmpty(cellValue) && string.CompareOrdinal(custViewInfo[count].DataType, "integer") == 0)
                                              {
                                                int ivalue;
                                                if (int.TryParse(cellValue, out ivalue))
                                                {
                                                  cellValue = ivalue.ToString();
                                                }
                                                else
                                                {
                                                  ErrorMesg = GetErrorMessage(cellValue, sCColumnName, rowindex);
                                                  return false;
                                                }
                                              }
                                              #endregion
                                              if (string.CompareOrdinal(viewnames[count].ToString(), "deleteflag") != 0)
                                              {

                                                _gridControl.SetControlValue(viewnames[count].ToString(), cellValue, rowindex - 1);

                                              }
                                            }
                                          }
                                           // Moves past the found cell so the next sibling is
                                           // compared with the following position.
                                           count++;
                                      }                                      
                                  }
                              } while (worksheetReader.ReadNextSibling());
                              // rowindex counts row elements, not worksheet row numbers, so rows
                              // the file leaves out do not advance it.
                              if (!empty) {
                                  rowindex++;
                              }
                          }
                      }
                      // Rows are selected only after every row is written, so no deletion shifts
                      // the indexes recorded in deletedRows; DeleteSelectedRows runs even when
                      // nothing was selected.
                      if (deletedRows != null && deletedRows.Count > 0) {
                          for (int i = 0; i < deletedRows.Count; i++) {
                              _gridControl.SelectRow(deletedRows[i], true);
                          }
                      }
                      _gridControl.DeleteSelectedRows();     
                      // Clearing these fields, cellRange in particular, makes a second ImportData
                      // call on the same instance fail at the first column definition, so a new
                      // instance is needed per import.
                      c = null;
                      lstShareString = null;
                      deletedRows.Clear();
                      cellRange = null;
                      _viewinfo = null;
                      worksheetReader.Dispose();                       
                      sharestringReader.Dispose();
                      worksheetPart = null;
                      workbookPart = null; 
                }
                // The stream is rewound after the document is closed and stays open until Dispose
                // releases it.
                ms.Position = 0;
                ms.Flush();                                         
                outputDebugString.WriteLine("ImportData -->   Ends  :- " + DateTime.Now.ToString());
                return true;
            }
            catch (Exception ex) {
                // Every exception, including parse errors and out-of-range lookups, returns false
                // with the raw exception message, and grid rows written before the failure remain.
                ErrorMesg = ex.Message;
                return false;
            }
        }


        #region "ExcelImportUtility"
        /// <summary>
        /// Common Method to get Error message if the cell value is not properly formatted
        /// </summary>
        /// <param name="sCellValue">string value in the Cell</param>
        /// <param name="sCellName">Cell name: Eg:A1,B2</param>
        /// <param name="iRowindex">Current Index of the row</param>
        /// <returns>Error message if any validation error occurs</returns>
        private string GetErrorMessage(string sCellValue, string sCellName, int iRowindex)
        {
            // The position joins the column letters with rowindex + 1, so column C at row index 4
            // reads C5; this equals the worksheet row number only when the file holds every row
            // element from the first row on.
            return string.Format("The value \"{0}\" at position {1}{2} from the importing excel is invalid", sCellValue, sCellName, iRowindex + 1);
        }

        /// <summary>
        /// Method intended to get the Shared string content from the excel Shared string table
        /// </summary>
        /// <param name="c">Cell xml Type</param>
        /// <param name="rowIndex">Number of the row in the excel</param>
        /// <returns>return the string value if its a shared string Cell.Else simple string value </returns>
        private string GetCellValue(Cell c, int rowIndex)
        {
            // Returns an empty string for a cell with no value element, such as an empty cell or
            // an inline string cell.
            string cellValue = string.Empty;          
            if (c.CellValue != null)
            {
                // For shared strings the value text is an index into lstShareString, so that list
                // must be filled before any cell is read.
                if (c.DataType != null && c.DataType == CellValues.SharedString)
                {
                    cellValue = lstShareString[Convert.ToInt32(c.CellValue.InnerText)];
                }
                else {
                    cellValue = c.CellValue.InnerText;
                }
                // Only header cells that have a value add a name, so viewnames stays aligned with
                // count only while every first-row cell up to the last used column has one.
                if (rowIndex == 0)
                {
                    viewnames.Add(cellValue);
                }
            }
            return cellValue;
        }
        #endregion

        #region "Data Type Validation"

        /// <summary>
        /// Common Method to Convert Time into a specific format for further validation of Data
        /// </summary>
        /// <param name="sValue">Time value in the string format in the excel</param>
        /// <returns>returns the valid Time Format</returns>
        private string ConvertTimeToRawFormat(string sValue)
        {          
            // Both settings come from the session context set at the start of ImportData. Only the
            // exact value 12-Hour selects meridiem handling, and any other value is treated as
            // 24-hour.
            string timeFormat = (string)ISMContext.GetContextValue("SCT_TIMEFMT");
            string timeSep = (string)ISMContext.GetContextValue("SCT_TIMESEP");
            string sTime=string.Empty;
            // Fewer than two parts means the separator is absent, and the empty result makes
            // ImportData report the cell as invalid. Three parts are in fact required, since
            // splitTime[2] is read.
            string[] splitTime = sValue.Split(new string[] { timeSep }, StringSplitOptions.None);
            if (splitTime.Length > 1) {
                if (string.CompareOrdinal(timeFormat, "12-Hour") == 0) {
                    int hourOffset = 0;
                    // The last two characters are taken as the meridiem and removed. With a colon
                    // separator, 2:30:00 PM leaves 2:30:00 plus a trailing space, which splits
                    // into 2, 30 and 00 with that space; the final Trim removes it.
                    string meridiem = sValue.Substring(sValue.Length - 2);
                    string modtime = sValue.Remove(sValue.Length - 2);
                    splitTime = modtime.Split(new string[] { timeSep }, StringSplitOptions.None);
                    // PM adds 12 hours except at 12, and 12 AM subtracts 12, so 2 PM becomes 14
                    // and 12 AM becomes 0. int.Parse throws on a non-numeric hour, which
                    // ImportData's catch reports.
                    if (string.CompareOrdinal(meridiem.ToUpperInvariant(), "PM") == 0) {
                        hourOffset = (int.Parse(splitTime[0]) == 12) ? 0 : 12;                      
                    }
                    else if (string.CompareOrdinal(meridiem.ToUpperInvariant(), "AM") == 0 && (int.Parse(splitTime[0]) == 12)) {
                        hourOffset = -12;                        
                    }
                    string formedTime = string.Empty;
                    // A leading zero is added only for AM hours up to 9 and for 12 AM, giving
                    // 09:05:00 from 9:05:00 AM and 00:15:00 from 12:15:00 AM. PM hours already
                    // have two digits after the offset.
                    if ((string.CompareOrdinal(meridiem.ToUpperInvariant(), "AM") == 0 && (int.Parse(splitTime[0]) <= 9 || (int.Parse(splitTime[0])==12)) )) {
                       
                        formedTime = "0";
                    }                    
                    sTime =formedTime+ (int.Parse(splitTime[0]) + hourOffset) + ":" + splitTime[1] + ":" + splitTime[2];
                }
                else {
                    // In 24-hour mode the first three parts are joined with colons, without
                    // padding or range checks.
                    sTime = splitTime[0] + ":" + splitTime[1] + ":" + splitTime[2];
                }
                return sTime.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Method to Convert Date into a specific format for further validation of Data
        /// </summary>
        /// <param name="sValue">Date value in the string format in the excel</param>
        /// <returns>Returns the valid Date Format</returns>
        private string ConvertDateToRawFormat(string sValue)
        {
            try {
                // The date format names the order of the day, month and year parts, and the value
                // is split on each character of the separator setting.
                string sDateFormat = (string)ISMContext.GetContextValue("SCT_DATEFORMAT");
                string sSep = (string)ISMContext.GetContextValue("SCT_DATESEP");
                string sDay = string.Empty; string sMonth = string.Empty; string sYear = string.Empty;              

                string[] validateDate = sValue.Split(sSep.ToCharArray());
                // Under D/M/Y, parts p0, p1 and p2 map to day, month and year, and the result is
                // p2-p1-p0; the other cases only change which part goes where. A format outside
                // the six listed leaves the year empty, so the result is empty, and fewer than
                // three parts make the index read throw.
                if (validateDate.Length > 1) {
                    switch (sDateFormat.ToUpperInvariant()) {
                        case "D/M/Y":
                            sDay = validateDate[0];
                            sMonth = validateDate[1];
                            sYear = validateDate[2];
                            break;
                        case "D/Y/M":
                            sDay = validateDate[0];
                            sMonth = validateDate[2];
                            sYear = validateDate[1];
                            break;
                        case "M/D/Y":
                            sDay = validateDate[1];
                            sMonth = validateDate[0];
                            sYear = validateDate[2];
                            break;
                        case "M/Y/D":
                            sDay = validateDate[2];
                            sMonth = validateDate[0];
                            sYear = validateDate[1];
                            break;
                        case "Y/D/M":
                            sDay = validateDate[1];
                            sMonth = validateDate[2];
                            sYear = validateDate[0];
                            break;
                        case "Y/M/D":
                            sDay = validateDate[2];
                            sMonth = validateDate[1];
                            sYear = validateDate[0];
                            break;                       
                    }
                    int intYear;
                    // Only years that parse and exceed 1900 are accepted, so two-digit years and
                    // 1900 itself give an empty result. Month and day pass through unpadded, and
                    // DateTime.TryParse in ImportData checks them.
                    if (int.TryParse(sYear, out intYear)) {
                        if (intYear > 1900) {
                            return sYear + "-" + sMonth + "-" + sDay;
                        }
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            catch (Exception ex) {
                // Exceptions, such as a missing third part, go back to ImportData's catch, which
                // reports the message.
                throw ex;
            }
        }

               
        /// <summary>
        /// Method to Convert Date into a specific format for further validation of Data
        /// </summary>
        /// <param name="dtValue">Date value in the DateTime format in the excel</param>
        /// <param name="isDateTime">Whether the time part is to be included</param>
        /// <returns>Returns the valid Date Format</returns>
        private string ConvertDateToRawFormat(DateTime dtValue, bool isDateTime)
        {
            // Builds yyyy-MM-dd by hand, padding month, day and the 24-hour time fields to two
            // digits, so 9 hours, 5 minutes and 7 seconds become 09:05:07; the year is not padded.
            string day, year, month, sec, hour, minute, sMonth, sDay;      
           
            year = dtValue.Year.ToString();
            month = dtValue.Month.ToString();
            day = dtValue.Day.ToString();
            hour = dtValue.Hour.ToString();
            minute = dtValue.Minute.ToString();
            sec = dtValue.Second.ToString();
            if (hour.Length < 2) {
                hour = "0" + hour;
            }
            if (minute.Length < 2) {
                minute = "0" + minute;
            }
            if (sec.Length < 2) {
                sec = "0" + sec;
            }
            if (month.Length < 2) {
                sMonth = "0" + month;
            }
            else {
                sMonth = month;
            }
            if (day.Length < 2) {
                sDay = "0" + day;
            }
            else {
                sDay = day;
            }
            // Time is appended only for datetime columns, so date columns drop any time of day
            // carried by the serial.
            if (!isDateTime) {               
                return (year + "-" + sMonth + "-" + sDay);
            }
            else {              
                return (year + "-" + sMonth + "-" + sDay + " " + hour + ":" + minute + ":" + sec);
            }           
        }
        #endregion

        #region "WorkbookHelper"

        /// <summary>
        /// Validates whether the sheetname(Which is the Grid's Refnname) being imported is present in the excel or not
        /// </summary>
        /// <param name="workbookPart">SpreadsheetDocument WorkbookPart</param>
        /// <param name="sheetName">Referencename of the Grid</param>
        /// <returns>True if sheetname exists .Else returns false</returns>
        public bool IsValidGrid(WorkbookPart workbookPart, string sheetName) {
            // Exact, case-sensitive match on the sheet name; GetWorksheetFromSheetName repeats the
            // same lookup.
            Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(s => (string)s.Name == sheetName);

            if (sheet != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retrieves the Spreadsheet Document worksheet for a sheetname
        /// </summary>
        /// <param name="workbookPart">SpreadsheetDocument workbookPart</param>
        /// <param name="sheetName">Grid's Refname</param>
        /// <returns>WorkSheetPart reference</returns>
        public WorksheetPart GetWorksheetFromSheetName(WorkbookPart workbookPart, string sheetName) {
            Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(s => (string)s.Name == sheetName);
         
            // ImportData checks IsValidGrid first, so this exception is reached only by direct
            // callers. GetPartById with as returns null when the related part is not a worksheet.
            if (sheet == null) {
                throw new Exception(string.Format("Could not find sheet with name {0}", sheetName));
            }
            else {
                return workbookPart.GetPartById((string)sheet.Id) as WorksheetPart;
            }
        }
        #endregion

        #region "CellNameHelper"
       
       
        /// <summary>
        /// Method to convert Number into a specific Column Name format eg:A,B,C....Z,AA,AB
        /// </summary>
        /// <param name="Index">Column Index to be converted</param>
        /// <returns>Returns the Column name</returns>
        private string ExcelColumnIndexToName(int Index) {
            // Index is zero-based: 0 gives A and 25 gives Z, and a negative index gives an empty
            // string.
            string Str = "";
            if (Index < 0) {
                return Str;
            }
            // Pow is 1 only on the first pass, so index 0 still yields one letter. Each pass
            // prepends the remainder letter and divides by 26, so 26 builds BA and 27 builds BB.
            for (int Pow = 1; Index + Pow > 0; Index = Index / 26, Pow = 0) {
                char Chr = (char)((int)'A' + Index % 26);
                Str = Chr + Str;
            }
            // The leading letter is lowered by one because the quotient in later passes counts
            // from 1, so BA becomes AA and BB becomes AB; only the first character is adjusted.
            if (Str.Length > 1) {
                Str = ((char)(Str[0] - 1)) + Str.Substring(1);
            }
            return Str;
        }       

        /// <summary>
        /// Method to get the Column Name from the cellReference provided
        /// </summary>
        /// <param name="cellReference">eg:A1;B1</param>
        /// <param name="cellIndex">Position of the cell in the row</param>
        /// <returns>The letters of the cell reference</returns>
        private string GetColumnName(string cellReference, int cellIndex) {          
            // Keeps every character that does not parse as a digit, so C12 gives C and AB7 gives
            // AB.
            string sCell = string.Empty;          
            int tempInt;
            foreach (char character in cellReference.ToCharArray()) {
                bool result = int.TryParse(character.ToString(), out tempInt);
                if (!result) {
                    sCell += character;
                }
            }
            return sCell;
        }        
        #endregion

        #region "DisposableObjects"

        /// <summary>
        /// Calling the Dispose method explicitly to release the resources used by the memorystream and spreadsheetdocument
        /// </summary>
        public void Dispose() {
            // Call this after ImportData returns, since the document and the memory copy of the
            // uploaded file stay alive until then.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logic to Dispose unmanaged objects 
        /// </summary>
        /// <param name="disposing">bool value</param>
        private void Dispose(bool disposing) {
            if (disposing) {              
                // _myDoc is the same document that the using block in ImportData disposes; ms is
                // rewound and flushed before it is disposed.
                if (_myDoc != null) {
                    _myDoc.Dispose();
                }
                if (ms !=null) {
                    ms.Position = 0;
                    ms.Flush();
                    ms.Dispose();
                }
                _viewinfo = null;
                lstShareString = null;
                cellRange = null;
                worksheetPart = null;
                workbookPart = null;
                m_IMessage = null;
                if (outputDebugString != null) {
                    outputDebugString.Dispose();
                }
                br = null;
                byteArray = null;
            }
        }

        #endregion
    }
}

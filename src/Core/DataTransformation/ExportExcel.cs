/*
 * Builds an Excel workbook in memory from the current rows of one grid control by filling in a
 * macro-enabled template. The constructor reads the client view XML and the grid's views into
 * cView, and cView's key order fixes the column order and column settings for every later step.
 * TransformData copies the template into a MemoryStream and streams the template's list sheet and
 * main sheet into new worksheet parts. On the way it writes the drop-down lists and their defined
 * names (WriteComboValues), a hidden name row, the caption row, the data rows (FillGridData),
 * column settings, list validations and a table with autofilter. The main sheet always starts with
 * a mode flag column and a delete flag column, grid views follow from column C, and a custom XML
 * part records each column's name, type and flags.
 */
using System;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Diagnostics;
using Norvano.VW.RT.Web.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Web.Configuration;
using Norvano.VW.RT.Web.Controls.Data;
using System.Globalization;

namespace Norvano.VW.RT.Web.Core.DataTransformation
{
    /// <summary>
    /// Intended use is construct, call TransformData once, read the returned stream, then Dispose.
    /// FillGridData adds fixed keys to dv_dictionary with Dictionary.Add and nothing clears it, so
    /// TransformData can run only once per instance.
    /// </summary>
    public class ExportExcel : IExcel, IDisposable
    {
        /// <summary>
        /// Every list, row value, data type and precision is read through this grid; all methods
        /// index its Views by the names held in cView.
        /// </summary>
        private IGridControl _gridControl = null;//field for storing IGridControl object in constructor
        /// <summary>
        /// Set per list-edit view in WriteComboValues, either to this grid or to another control
        /// fetched through objILBO, and used as the source of that view's list items.
        /// </summary>
        private IMultiValuedControl _lstEditContainer;
        private string _controlName = string.Empty;
        /// <summary>
        /// The trqi/vi element of the client view XML. Each child element describes one listed
        /// column, and its df attribute sets deleteFlag.
        /// </summary>
        private XmlElement clientViewNode;
        private IGridDataModel _dataModel = new CGridDataModel();//instance for data bind to grid
        /// <summary>
        /// Writes start and end timestamps of the export phases to the debug output.
        /// </summary>
        private DefaultTraceListener outputDebugString = new DefaultTraceListener();//trace listener instance
        /// <summary>
        /// Scratch value set by CreateCellFormat for numeric columns; the view's PrecisionValue
        /// text chooses the number style.
        /// </summary>
        private string precisionvalue;
        /// <summary>
        /// The package being built. TransformData creates and returns it and Dispose closes it, so
        /// disposing this object also closes the stream the caller holds.
        /// </summary>
        private MemoryStream ms;
        private Byte[] byteArray;
        /// <summary>
        /// Table part attached to the new main worksheet; PopulateTableDefinitionPart fills in its
        /// range, autofilter and column names.
        /// </summary>
        private DocumentFormat.OpenXml.Packaging.TableDefinitionPart tableDefPart;
        /// <summary>
        /// Session context; CreateCellFormat reads the time format and time separator from it.
        /// </summary>
        private IContext ISMContext;
        private IILBO objILBO;
        private IObjectBroker objBroker;
        // View column name, Column attributes
        private Dictionary<string, CViewInfo> cView = new Dictionary<string, CViewInfo>();
        // View, cell Alphabet character
        private Dictionary<string, string> dv_dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Set in TransformData from the template's hdnSheet: an N in a row's first cell hides
        /// column A of the grid sheet and writes N as the first entry of the mode flag list.
        /// </summary>
        private bool isModeFlagColumnHidden = false;
        /// <summary>
        /// Set like the mode flag from the second cell of hdnSheet, and also forced to true when
        /// deleteFlag is false; it hides column B of the grid sheet.
        /// </summary>
        private bool isDeleteColumnHidden = false;
        
        /// <summary>
        /// True only when the df attribute is exactly "true" (ordinal compare). It adds D to the
        /// mode flag list, and when false it hides the delete flag column.
        /// </summary>
        bool deleteFlag;

        /// <summary>
        /// Export Excel Constructor
        /// </summary>
        /// <param name="gridControl"></param>
        public ExportExcel(string controlName, IGridControl gridControl, string clientViewInfo, string activityName, string ilboName)
        {
            // The constructor needs a live HttpContext whose session holds a SessionManager; it
            // provides the context and the object broker.
            ISessionManager ISM = (ISessionManager)HttpContext.Current.Session["SessionManager"];
            ISMContext = ISM.GetContextObject();

            XmlDocument viewDoc = new XmlDocument();
            _controlName = controlName;
            _gridControl = gridControl;
            objBroker = ISM.GetObjectBroker();

            // The screen object for the given activity and ILBO; WriteComboValues asks it for
            // list-edit containers other than this grid.
            objILBO = objBroker.GetScreenObject(activityName, ilboName);

            String colName = "";

            // clientViewInfo must be XML with a trqi root and a vi child, or clientViewNode is
            // null and reading df below throws.
            viewDoc.LoadXml(clientViewInfo);
            clientViewNode = (XmlElement)viewDoc.SelectSingleNode("trqi/vi");
            outputDebugString.WriteLine("ExportExcel --> Rendering View Info Starting  :- " + DateTime.Now.ToString());
            int duplicateCount;
            
            // Width given to views that the client XML does not list; it is also the value the
            // parsed width is compared against below.
            DoubleValue headerWidth = new DoubleValue(8.43);
            this.deleteFlag = (string.CompareOrdinal(clientViewNode.GetAttribute("df"), "true") == 0 ? true : false);

            foreach (XmlElement item in clientViewNode.ChildNodes)
            {
                //Column name for GridData
                string name = item.GetAttribute("n");

                //Column Width
                double width = headerWidth;
                // A parsed width other than 8.43 is divided by 9, e.g. w="90" gives a column width
                // of 10; a width equal to 8.43 is kept as it is.
                double.TryParse(item.GetAttribute("w"), out width);
                if (width != headerWidth)
                    width = width / 9;

                //Column Height
                uint height = 0;
                uint.TryParse(item.GetAttribute("h"), out height);

                //Manadatory
                bool isMandatory = false;
                bool.TryParse(item.GetAttribute("m"), out isMandatory);

                duplicateCount = 0;
                duplicateCount = cView.Values.Count(V => V.Caption.ToLower().Trim() == item.GetAttribute("c").ToLower());
                colName = duplicateCount > 0 ? item.GetAttribute("c") + "".PadRight(duplicateCount, '\u00A0') : item.GetAttribute("c");
                // cView.Add throws if the client XML repeats an n value, and each n must name a
                // view of the grid because its ColumnType is read here. The other attributes are
                // copied into the entry unchanged.
                cView.Add(name, new CViewInfo()
                {
                    ViewName = name,
                    Width = width,
                    Caption = colName,
                    Height = height,
                    ViewType = _gridControl.Views[name].ColumnType.ToString(),
                    DataType = item.GetAttribute("dt"),
                    ft = item.GetAttribute("ft"),
                    ido = item.GetAttribute("ido"),
                    Visible = true,
                    ListEditViews = item.GetAttribute("lvs"),
                    SetData = item.GetAttribute("sd"),
                    SearchColum = item.GetAttribute("sc"),
                    DataContainer = item.GetAttribute("dc"),
                    Mandatory = isMandatory
                });
            }
            // Views the client XML leaves out are still exported, after the listed ones, as hidden
            // columns with the view name as caption and text format @. This way every grid view
            // gets a column and cView's size equals Views.Count.
            foreach (string key in _gridControl.Views.Keys)
            {
                if (!cView.ContainsKey(key))
                    cView.Add(_gridControl.Views[key].ViewName, new CViewInfo()
                    {
                        ViewName = _gridControl.Views[key].ViewName,
                        Width = headerWidth,
                        Caption = _gridControl.Views[key].ViewName,
                        Height = 0,
                        ViewType = _gridControl.Views[key].ColumnType.ToString(),
                        DataType = _gridControl.Views[key].DataType,
                        ft = "@",
                        ido = string.Empty,
                        Visible = false,
                        ListEditViews = string.Empty,
                        SetData = string.Empty,
                        SearchColum = string.Empty,
                        DataContainer = string.Empty,
                        Mandatory = false
                    });
            }
            outputDebugString.WriteLine("ExportExcel --> Rendering View Info Ends  :- " + DateTime.Now.ToString());
        }
        
        /// <summary>
        /// Fills the template in a fixed order: replace styles, trim and save the template sheets,
        /// read the visibility switches from hdnSheet, rewrite hdnSheet2 with the lists and defined
        /// names, then rewrite Sheet1 with rows, columns, validations and the table. Each rewrite
        /// streams the old part into a new part, points the Sheet entry at the new part and deletes
        /// the old one.
        /// </summary>
        public MemoryStream TransformData()
        {
            string excelTemplate = string.Empty;
            if (HttpContext.Current != null)
            {
                // MapPath("~") is the application root; without an HttpContext the template path
                // stays relative, "Template" under the process working directory.
                excelTemplate = HttpContext.Current.Server.MapPath("~");
            }

            var templatePath = Path.Combine(excelTemplate, "Template");
            templatePath = Path.Combine(templatePath, "GridExportD1.xlsm");

            outputDebugString.WriteLine("TransformData Starting  :- " + DateTime.Now.ToString());
            ms = new MemoryStream();

            // Read Excel template 
            byteArray = File.ReadAllBytes(templatePath);
            ms.Write(byteArray, 0, (int)byteArray.Length);

            // Deleted plus live instances gives the number of data rows; e.g. 1 deleted and 4 live
            // instances make 5 rows, sheet rows 3 to 7.
            long totalInstance = _gridControl.GetNumDeletedInst() + _gridControl.GetNumInstances();
            // Column number of the last table column, the two flag columns plus one per view: 3
            // views give 5, column E.
            int lst = _gridControl.Views.Count() + 2;

            outputDebugString.WriteLine("TransformData --> Before Opening Memory Stream  :- " + DateTime.Now.ToString());
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(ms, true))
            {
                // Retrieve a reference to the workbook part.
                WorkbookPart wbPart = document.WorkbookPart;
                // All three sheets must exist in the template; GetWorksheetFromSheetName throws
                // otherwise.
                WorksheetPart originalsheet = GetWorksheetFromSheetName(wbPart, "Sheet1");
                WorksheetPart originalhdnsheet = GetWorksheetFromSheetName(wbPart, "hdnSheet");
                WorksheetPart originalhdnsheet2 = GetWorksheetFromSheetName(wbPart, "hdnSheet2");

                // Retrieve a reference to the Workbook
                WorkbookStylesPart stylesPart = document.WorkbookPart.GetPartsOfType<WorkbookStylesPart>().First();

                // The template's styles are replaced by CustomStylesheet, so every StyleIndex used
                // in this class points into that stylesheet's cell formats.
                Stylesheet stylesheet = new CreateExcelFile.CustomStylesheet();
                stylesheet.Save(stylesPart);

                //Reset Gridview Columns
                ResetColumnSection(originalsheet);
                ResetTableParts(originalsheet);
                ResetDataValidation(originalsheet);
                originalsheet.Worksheet.Save();

                ResetColumnSection(originalhdnsheet2);
                ResetTableParts(originalhdnsheet2);
                ResetDataValidation(originalhdnsheet2);
                originalhdnsheet2.Worksheet.Save();

                // These relationship ids find the Sheet entries later, when they are switched to
                // the new parts.
                string origninalSheetId = wbPart.GetIdOfPart(originalsheet);
                string hidnOrigninalSheetId = wbPart.GetIdOfPart(originalhdnsheet2);
                string hidnSheetId = wbPart.GetIdOfPart(originalhdnsheet);

                // The new parts receive the rewritten sheets. The table part belongs to the new
                // main sheet, and partId is the id its TablePart element must carry.
                WorksheetPart newworksheetPart = wbPart.AddNewPart<WorksheetPart>();
                string newworkSheetId = wbPart.GetIdOfPart(newworksheetPart);
                WorksheetPart hidnnewworksheetPart = wbPart.AddNewPart<WorksheetPart>();
                string hidnnewworkSheetId = wbPart.GetIdOfPart(hidnnewworksheetPart);

                tableDefPart = newworksheetPart.AddNewPart<TableDefinitionPart>();
                string partId = newworksheetPart.GetIdOfPart(tableDefPart);

                // Each reader walks an old part element by element while a writer builds the
                // matching new part.
                OpenXmlReader excelReader = OpenXmlReader.Create(originalsheet);
                OpenXmlWriter excelWriter = OpenXmlWriter.Create(newworksheetPart);
                OpenXmlReader hidnExcelReader = OpenXmlReader.Create(originalhdnsheet2);
                OpenXmlWriter hidnExcelWriter = OpenXmlWriter.Create(hidnnewworksheetPart);
                OpenXmlReader sheetReader = OpenXmlReader.Create(originalhdnsheet);
                OpenXmlReader shareExcelReader = OpenXmlReader.Create(wbPart.SharedStringTablePart);

                outputDebugString.WriteLine("TransformData --> excelReader.Read() Starts  :- " + DateTime.Now.ToString());

                // Shared string texts in index order. Cells of hdnSheet hold an index into this
                // list, so each of them must be a shared-string cell whose item has a plain Text
                // child.
                List<string> valueList = new List<string>();
                while (shareExcelReader.Read())
                {
                    if (shareExcelReader.ElementType == typeof(SharedStringItem))
                    {
                        SharedStringItem item = (SharedStringItem)shareExcelReader.LoadCurrentElement();
                        valueList.Add(item.Text.Text);
                    }
                }
                shareExcelReader.Dispose();

                string val = string.Empty;

                int rowCount = 0;
                // hdnSheet holds visibility switches: in any row, an N (any case) in the first
                // cell hides the mode flag column and in the second cell hides the delete flag
                // column. Any other value leaves the flag false.
                while (sheetReader.Read())
                {
                    if (sheetReader.ElementType == typeof(Row))
                    {
                        sheetReader.ReadFirstChild();
                        int colCount = 0;
                        do
                        {
                            if (sheetReader.ElementType == typeof(Cell))
                            {
                                Cell c = (Cell)sheetReader.LoadCurrentElement();
                                val = valueList[Convert.ToInt32(c.CellValue.InnerText)];
                                if (colCount == 0)
                                {
                                    if (string.CompareOrdinal(val.ToUpperInvariant(), "N") == 0)
                                        isModeFlagColumnHidden = true;
                                }
                                else if (colCount == 1)
                                {
                                    if (string.CompareOrdinal(val.ToUpperInvariant(), "N") == 0)
                                        isDeleteColumnHidden = true;
                                }
                                colCount++;

                            }
                        } while (sheetReader.ReadNextSibling());
                        rowCount++;
                    }
                }

               
                SheetData hidnnewsheetDataElement = originalhdnsheet2.Worksheet.GetFirstChild<SheetData>();

                // Copies hdnSheet2 into the new part: SheetData is replaced by generated lists,
                // the start and end tags of Selection, DataValidations, TablePart(s), PageSetup,
                // PageMargins and Columns are not copied, and all other tags are copied with their
                // text.
                while (hidnExcelReader.Read())
                {
                    if (hidnExcelReader.ElementType == typeof(SheetData))
                    {
                        // Write the opening SheetData tag.
                        // Skip the rest of the orginal element.
                        if (!hidnExcelReader.IsEndElement)
                        {
                            hidnExcelWriter.WriteStartElement(new SheetData());
                            // Writes the list columns and rebuilds the workbook's defined names.
                            // The data validations written later on the main sheet use these names
                            // as their sources.
                            WriteComboValues(wbPart, originalhdnsheet2, hidnExcelWriter);
                            hidnExcelWriter.WriteEndElement();
                        }
                    }
                    else if (hidnExcelReader.ElementType != typeof(Selection) &&
                                hidnExcelReader.ElementType != typeof(DataValidations) &&
                                (hidnExcelReader.ElementType != typeof(TablePart)
                                && hidnExcelReader.ElementType != typeof(TableParts)) &&
                                (hidnExcelReader.ElementType != typeof(PageSetup)) &&
                                (hidnExcelReader.ElementType != typeof(PageMargins)) &&
                                (hidnExcelReader.ElementType != typeof(Columns)))
                    {
                        if (hidnExcelReader.IsStartElement)
                            hidnExcelWriter.WriteStartElement(hidnExcelReader);
                        else if (hidnExcelReader.IsEndElement)
                            hidnExcelWriter.WriteEndElement();

                        string text = hidnExcelReader.GetText();
                        if (!string.IsNullOrEmpty(text))
                            hidnExcelWriter.WriteString(text);
                    }


                }
                outputDebugString.WriteLine("TransformData --> hidnExcelReader.Read() Ends  :- " + DateTime.Now.ToString());
                hidnExcelReader.Close();
                hidnExcelWriter.Close();
                hidnExcelReader.Dispose();
                hidnExcelWriter.Dispose();

                // Pointing the existing Sheet entry at the new part keeps the tab in its place.
                // The name hidnSheetNew must match the sheet name in every defined name
                // WriteComboValues builds.
                Sheet hidnsheet = wbPart.Workbook.Descendants<Sheet>().Where(s => s.Id.Value.Equals(hidnOrigninalSheetId)).First();
                hidnsheet.Id.Value = hidnnewworkSheetId;
                hidnsheet.Name = "hidnSheetNew";

                // Removed only after no Sheet entry refers to it any more.
                wbPart.DeletePart(originalhdnsheet2);

                //Calculate rows
                long totalRows = totalInstance + 2;
                int startRow = 2;
                int startColumn = 1;
                // With no instances the range still spans the header row and one data row: 3 views
                // give A2:E3. With 3 views and 4 instances the range is A2:E6.
                if (totalRows <= 2)
                    totalRows = totalRows + 1;

               
                string tableReference = string.Format("{0}{1}:{2}{3}", GetColumnId(startColumn), startRow, GetColumnId(lst), totalRows);
                PopulateTableDefinitionPart(tableDefPart, "table1", tableReference, true);//true: for adding autofilters.

                // This runs after WriteComboValues, so it changes only the hiding of column B in
                // DefineColumn and not the value written into the first row of the hidden delete
                // flag list.
                if (!deleteFlag)
                    isDeleteColumnHidden = true;

                //Read the Sheet
                while (excelReader.Read())
                {
                    if (excelReader.ElementType == typeof(SheetData))
                    {
                        // Write the opening SheetData tag.
                        // Skip the rest of the orginal element.
                        if (!excelReader.IsEndElement)
                        {
                            excelWriter.WriteStartElement(new SheetData());
                            // Row order matters: row 1 is hidden and holds view names, row 2 holds
                            // the captions that form the table header, and data starts at row 3
                            // because CreateCellFormat adds 2 to the instance index.
                            HiddenRow(excelWriter);
                            CreateGridHeader(excelWriter);
                            outputDebugString.WriteLine("TransformData --> FillGridData Starts  :- " + DateTime.Now.ToString());
                            // FillGridData also fills dv_dictionary, which DefineDataValidation
                            // reads when the DataValidations element comes later in the stream. In
                            // the worksheet schema dataValidations follows sheetData, and
                            // ResetDataValidation inserted it after SheetData.
                            FillGridData(excelWriter);
                            outputDebugString.WriteLine("TransformData --> FillGridData Ends  :- " + DateTime.Now.ToString());

                            excelWriter.WriteEndElement();
                            // Stores the column description from getCustomXmlPart in the workbook
                            // as a custom XML part.
                            CustomXmlPart customXml = wbPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                            using (StreamWriter ts = new StreamWriter(customXml.GetStream()))
                            {
                                ts.Write(getCustomXmlPart());
                                ts.Flush();
                            }
                        }
                    }
                    else if (excelReader.ElementType == typeof(Selection))
                    {
                        // Template selections become a single one with A1 as active cell; only
                        // start tags trigger it because WriteElement writes a complete element.
                        if (excelReader.IsStartElement)
                            excelWriter.WriteElement(new Selection()
                            {
                                ActiveCell = "A1"
                            });
                    }
                    else if (excelReader.ElementType == typeof(DataValidations))
                    {
                        // Write the opening SheetData tag.
                        // Skip the rest of the orginal element.
                        if (!excelReader.IsEndElement)
                        {
                            // The original validations are not copied; only the generated list
                            // validations are written inside the new element.
                            excelWriter.WriteStartElement(new DataValidations());
                            DefineDataValidation(excelWriter);
                            excelWriter.WriteEndElement();
                        }
                    }
                    else if (excelReader.ElementType == typeof(TablePart) || excelReader.ElementType == typeof(TableParts))
                    {
                        // Copies the TableParts start tag and writes the one TablePart that points
                        // at tableDefPart; the end tag then closes the element.
                        if (excelReader.IsStartElement)
                        {
                            excelWriter.WriteStartElement(excelReader);
                            excelWriter.WriteElement(new TablePart() { Id = partId });
                        }
                        else
                        {
                            excelWriter.WriteEndElement();
                        }

                    }
                    else if (excelReader.ElementType == typeof(PageSetup) || excelReader.ElementType == typeof(PageMargins))
                    {
                        // Do nothing.
                    }
                    else if (excelReader.ElementType == typeof(Columns))
                    {
                        if (excelReader.IsStartElement)
                        {
                            // Copies the Columns start tag; DefineColumn then writes all column
                            // definitions, and the end tag closes the element.
                            excelWriter.WriteStartElement(excelReader);
                            DefineColumn(excelWriter);
                        }
                        else
                        {
                            excelWriter.WriteEndElement();
                        }
                    }
                    else
                    {
                        // Any other element is copied tag by tag, with its text.
                        if (excelReader.IsStartElement)
                            excelWriter.WriteStartElement(excelReader);
                        else if (excelReader.IsEndElement)
                            excelWriter.WriteEndElement();

                        string text = excelReader.GetText();
                        if (!string.IsNullOrEmpty(text))
                            excelWriter.WriteString(text);
                    }


                }

                outputDebugString.WriteLine("TransformData --> excelReader.Read() Ends  :- " + DateTime.Now.ToString());
                excelReader.Close();
                excelWriter.Close();
                excelReader.Dispose();
                excelWriter.Dispose();
               
                // The main sheet entry is switched to the new part and renamed to the control name
                // before the old part is deleted.
                Sheet sheet = wbPart.Workbook.Descendants<Sheet>().Where(s => s.Id.Value.Equals(origninalSheetId))
                  .First();

                sheet.Id.Value = newworkSheetId;
                sheet.Name = _controlName;

                wbPart.DeletePart(originalsheet);

                //Calculate rows
                long totalRows2 = totalInstance + 2;
                int startRow2 = 2;
                int startColumn2 = 1;
                if (totalRows2 <= 2)
                    totalRows2 = totalRows2 + 1;


                // Computes the same range as before and builds the table again; assigning
                // part.Table replaces the first definition.
                string tableReference2 = string.Format("{0}{1}:{2}{3}", GetColumnId(startColumn2), startRow2, GetColumnId(lst), totalRows2);
                PopulateTableDefinitionPart(tableDefPart, "table1", tableReference2, true);//true: for adding autofilters.
            }

            // Leaving the using block disposed the SpreadsheetDocument, which writes the package
            // into ms. Rewinding lets the caller read the whole file from the start.
            ms.Position = 0;
            ms.Flush();
            return ms;
        }
        /// <summary>
        /// Makes the named sheet both the selected tab and the active tab, and returns without
        /// changes when no sheet has that name. The first SheetView of each worksheet is edited, so
        /// every sheet needs SheetViews with a SheetView. A sheet named Sheet2 is renamed hdnSheet
        /// and hidden along the way. ActiveTab gets the sheet's position in the Sheets list,
        /// counted from 0.
        /// </summary>
        private static void SetActiveSheet(SpreadsheetDocument document, string activeSheetName)
        {

            var sheets = document.WorkbookPart.Workbook.Descendants<Sheet>()
                .Where(s => s.Name == activeSheetName);

            if (sheets.Count() == 0)
            {
                // The specified worksheet does not exist.

                return;
            }

            sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();

            byte newIndex = 0;
            byte i = 0;
            foreach (Sheet thisSheet in sheets)
            {
                WorksheetPart sheetPart = (WorksheetPart)
                                 document.WorkbookPart.GetPartById(thisSheet.Id);
                SheetViews sheetViews = sheetPart.Worksheet.GetFirstChild<SheetViews>();
                SheetView sheetView = sheetViews.GetFirstChild<SheetView>();

                if (thisSheet.Name == activeSheetName)
                {
                    // change tab selection here
                    sheetView.TabSelected = true;
                    sheetView.TopLeftCell = "A1";
                    newIndex = i;
                }
                else
                {
                    sheetView.TabSelected = null;
                    if (thisSheet.Name == "Sheet2")
                    {
                        thisSheet.Name = "hdnSheet";
                        thisSheet.State = SheetStateValues.Hidden;
                    }

                }
                i++;
            }

            var bookViews = document.WorkbookPart
                .Workbook.GetFirstChild<BookViews>();

            var workbookView = bookViews.GetFirstChild<WorkbookView>();
            workbookView.ActiveTab = newIndex;

        }
        /// <summary>
        /// Each dv_dictionary entry maps a key to a column letter. For example, Status with C gives
        /// a list validation over C3:C1048576, down to the last row Excel allows, whose source is
        /// the defined name ViewStatus. ModeFlag and DeleteFlag use ViewModeFlag and
        /// ViewDeleteFlag, which WriteComboValues defines.
        /// </summary>
        public void DefineDataValidation(OpenXmlWriter excelWriter)
        {
            foreach (KeyValuePair<string, string> view in dv_dictionary)
            {
                DataValidation dataValidation = new DataValidation
                {
                    Type = DataValidationValues.List,
                    AllowBlank = true,
                    ShowInputMessage = true,
                    ShowErrorMessage = true,
                    SequenceOfReferences = new ListValue<StringValue>() { InnerText = view.Value + "3:" + view.Value + "1048576" }
                };

                Formula1 formula = new Formula1();
                formula.Text = "View" + view.Key;

                excelWriter.WriteStartElement(dataValidation);
                excelWriter.WriteElement(formula);
                excelWriter.WriteEndElement();
            }
        }
        /// <summary>
        /// Writes the list sheet, one list per column, and defines a workbook name for each list's
        /// selectable range. Column A holds the mode flag list and column B the delete flag list;
        /// each list view then takes the next column from C. Replacing DefinedNames drops any names
        /// the template had.
        /// </summary>
        public void WriteComboValues(WorkbookPart workbookPart, WorksheetPart worksheetPart, OpenXmlWriter hidnExcelWriter)
        {
            //Index starts from 3.
            // 1. Mode Flag
            // 2. Delete Flag
            // 3. View Data starts
            int startColumn = 3;

            //Loop through editable and combo box views only.

            workbookPart.Workbook.DefinedNames = new DefinedNames();

            Cell tmpcell;

            // Rows are 1-based, so list entry 0 goes to row 1.
            int rowIndex = 1;
            List<List<string>> cellValuesCollection = new List<List<string>>();
            List<string> cellValues = null;

            // The first entry of the mode flag list is Y or N, following the visibility switch
            // read from hdnSheet.
            string modeValue;
            if (isModeFlagColumnHidden)
                modeValue = "N";
            else
                modeValue = "Y";

            string delValue;
            if (isDeleteColumnHidden)
                delValue = "N";
            else
                delValue = "Y";

            // With deleteFlag the mode flag list offers I, U, D and S, otherwise I, U and S. The
            // two flag lists start with a visibility marker and a label, so their selectable
            // values begin at row 3.
            if(deleteFlag)
                cellValues = new List<string> { modeValue ,"ModeFlag", "I", "U", "D", "S" };
            else
                cellValues = new List<string> { modeValue, "ModeFlag", "I", "U", "S" };

            cellValuesCollection.Add(cellValues);

            cellValues = new List<string> { delValue, "DeleteFlag", "Yes", "No" };
            cellValuesCollection.Add(cellValues);

            // Only combo box views and views with list-edit links get a list column. Order follows
            // cView, and each added list takes the next column, starting at C.
            foreach (string view in cView.Keys)
            {
                var viewInfo = cView[view];
                if (viewInfo.ViewType == "combobox" || !string.IsNullOrEmpty(viewInfo.ListEditViews))
                {
                    cellValues = new List<string>();

                    if (viewInfo.ViewType == "combobox")
                    {
                        // A combo box view without ListData is skipped completely: no column, no
                        // defined name, and startColumn does not move.
                        if (_gridControl.Views[viewInfo.ViewName].ListData != null)
                        {
                            int listItemCount = _gridControl.Views[viewInfo.ViewName].ListData.Count();

                            // Each view list starts with V followed by the view name in row 1, so
                            // its values begin at row 2, one row higher than in the flag lists.
                            cellValues.Add("V" + viewInfo.ViewName);

                            for (var i = 0; i < listItemCount; i++)
                            {
                                cellValues.Add(_gridControl.Views[viewInfo.ViewName].ListData[i].Value);
                            }
                        }
                        else
                            continue;
                    }
                    if (!string.IsNullOrEmpty(viewInfo.ListEditViews) && !string.IsNullOrEmpty(viewInfo.SearchColum))
                    {
                        string resItem = string.Empty;
                        string[] lstViews = viewInfo.ListEditViews.Split(';');
                        string[] setViews = viewInfo.SetData.Split(';');
                        //Get Associated setdata with a listedit.
                        string lstSetData = string.Empty;
                        // ListEditViews and SetData are parallel ;-separated lists. The list-edit
                        // at the position where SetData names this view supplies the items; e.g.
                        // lvs "L1;L2" with sd "A;B" gives L2 for view B. With no match lstSetData
                        // stays empty.
                        for (int i = 0; i < lstViews.Length; i++)
                        {
                            if (string.CompareOrdinal(setViews[i], viewInfo.ViewName) == 0)
                            {
                                lstSetData = lstViews[i];
                                break;
                            }
                        }

                        //Get listitems for associated setdataview and fill collections.
                        cellValues.Add("V" + viewInfo.ViewName);
                        // Items come from another control on the screen when the data container is
                        // not this grid, otherwise from the grid itself.
                        if (_gridControl.GetControlName() != viewInfo.DataContainer)
                        {
                            _lstEditContainer = objILBO.GetControl(viewInfo.DataContainer) as IMultiValuedControl;
                        }
                        else
                        {
                            _lstEditContainer = _gridControl;
                        }
                        // List items are numbered from 1 to GetNumberOfListItems, both ends
                        // included.
                        for (long i = 1, j = _lstEditContainer.GetNumberOfListItems(lstSetData); i <= j; i++)
                        {
                            resItem = _lstEditContainer.GetListItemValue(lstSetData, i);
                            cellValues.Add(resItem);
                        }
                    }
                    cellValuesCollection.Add(cellValues);

                    // The name covers the values below the header cell. The third list column with
                    // 4 entries (header plus 3 values) gives hidnSheetNew!$C$2:$C$4.
                    DefinedName definedNames1 = new DefinedName();
                    definedNames1.Name = "View" + viewInfo.ViewName;
                    definedNames1.Text = "hidnSheetNew!$" + GetColumnId(startColumn) + "$2:$" + GetColumnId(startColumn) + "$" + cellValues.Count + "";
                    workbookPart.Workbook.DefinedNames.Append(definedNames1);

                    startColumn += 1;
                }
            }

            // The number of rows is the length of the longest list. Max would throw on an empty
            // collection, but the two flag lists are always present.
            int maxcolumns = cellValuesCollection.Select(v => v.Count()).Max();

            for (int rowCount = 0; rowCount < maxcolumns; rowCount++)
            {
                int columnNumber = 1;
                // One row per list position holds every list's entry there. Rows and cell
                // references are 1-based: list entry 0 goes to row 1.
                hidnExcelWriter.WriteStartElement(new Row() { RowIndex = (uint)(rowCount + rowIndex) });
                // columnNumber advances for every list, even when it has no entry in this row, so
                // each list stays in the column its defined name points to.
                foreach (List<string> valueList in cellValuesCollection)
                {
                    if (valueList.Count() > rowCount)
                    {
                        tmpcell =
                                    new Cell()
                                    {
                                        CellValue = new CellValue(Convert.ToString(valueList[rowCount])),
                                        CellReference = new StringValue(GetColumnId(columnNumber) + (rowCount + rowIndex)),
                                        DataType = new EnumValue<CellValues>(CellValues.String),
                                        StyleIndex = (UInt32Value)1U
                                    };

                        hidnExcelWriter.WriteElement(tmpcell);
                    }
                    columnNumber++;
                }
                hidnExcelWriter.WriteEndElement();
            }

            // Covers the selectable mode values from row 3: 6 entries give A3:A6 (I, U, D, S), and
            // 5 entries give A3:A5.
            DefinedName modeFlagName = new DefinedName();
            modeFlagName.Name = "ViewModeFlag";
            modeFlagName.Text = "hidnSheetNew!$" + GetColumnId(1) + "$3:$" + GetColumnId(1) + "$" + cellValuesCollection[0].Count;
            workbookPart.Workbook.DefinedNames.Append(modeFlagName);

            DefinedName deleteFlagName = new DefinedName();
            deleteFlagName.Name = "ViewDeleteFlag";
            // The delete flag list always has 4 entries, so this is B3:B4, the Yes and No values.
            deleteFlagName.Text = "hidnSheetNew!$B$3:$B$" + cellValuesCollection[1].Count;
            workbookPart.Workbook.DefinedNames.Append(deleteFlagName);
        }
        /// <summary>
        /// Builds the column description stored in the workbook: first the two fixed flag views,
        /// then one view element per cView entry, in the same order as the sheet columns from C.
        /// Attributes with empty values are left out, and data types are reduced to a short fixed
        /// set.
        /// </summary>
        public string getCustomXmlPart()
        {
            XDocument customXmlDoc = new XDocument();
            string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"no\"  ?>";
            XElement customXmlPart = new XElement("customxmlpart");

            XElement viewInfo = new XElement("viewinfo");
            //Implicit view
            XElement customView = new XElement("view",
                                        new XAttribute("viewname", "rtmodeflag")
                                        , new XAttribute("caption", "rtmodeflag")
                                        , new XAttribute("viewtype", "string")
                                        , new XAttribute("datatype", "string")
                                        );
            viewInfo.Add(customView);

            customView = new XElement("view",
                                        new XAttribute("viewname", "deleteflag")
                                        , new XAttribute("caption", "deleteflag")
                                        , new XAttribute("viewtype", "string")
                                        , new XAttribute("datatype", "string")
                                        );
            viewInfo.Add(customView);

            foreach (string name in cView.Keys)
            {
                XAttribute dataTypeAttribute = null;
                var view = _gridControl.Views[name];
                customView = new XElement("view",
                                        new XAttribute("viewname", cView[name].ViewName)
                                        , string.IsNullOrEmpty(cView[name].Caption) ? null : new XAttribute("caption", cView[name].Caption)
                                        , string.IsNullOrEmpty(cView[name].ViewType) ? null : new XAttribute("viewtype", cView[name].ViewType)
                                        , string.IsNullOrEmpty(cView[name].ft) ? null : new XAttribute("format", cView[name].ft)
                                        , string.IsNullOrEmpty(cView[name].ido) ? null : new XAttribute("isdisponly", cView[name].ido)
                                        , string.IsNullOrEmpty(cView[name].Visible.ToString()) ? null : new XAttribute("visible", cView[name].Visible)
                                        , string.IsNullOrEmpty(cView[name].Mandatory.ToString()) ? null : new XAttribute("mandatory", cView[name].Mandatory));

                // Grid data types are reduced to string, date, time, datetime, integer or decimal;
                // any other type, bool included, is written as string.
                switch (view.DataType)
                {
                    case "char":
                    case "string":
                    case "enumerated":
                        dataTypeAttribute = new XAttribute("datatype", "string");
                        customView.Add(dataTypeAttribute);
                        break;
                    case "date":
                        dataTypeAttribute = new XAttribute("datatype", "date");
                        customView.Add(dataTypeAttribute);
                        break;
                    case "time":
                        dataTypeAttribute = new XAttribute("datatype", "time");
                        customView.Add(dataTypeAttribute);
                        break;
                    case "date-time":
                    case "datetime":
                        dataTypeAttribute = new XAttribute("datatype", "datetime");
                        customView.Add(dataTypeAttribute);
                        break;
                    case "integer":
                        dataTypeAttribute = new XAttribute("datatype", "integer");
                        customView.Add(dataTypeAttribute);
                        break;
                    case "double":
                    case "decimal":
                    case "numeric":
                        dataTypeAttribute = new XAttribute("datatype", "decimal");
                        customView.Add(dataTypeAttribute);
                        break;
                    default:
                        dataTypeAttribute = new XAttribute("datatype", "string");
                        customView.Add(dataTypeAttribute);
                        break;
                }
                viewInfo.Add(customView);
            }
            customXmlPart.Add(viewInfo);
            customXmlDoc.Add(customXmlPart);
            // XDocument.ToString leaves out the XML declaration, so it is added in front.
            return xmlDeclaration + customXmlDoc.ToString();
        }
        public XAttribute WriteViewAttribute(string AttributeName, string AttributeValue)
        {
            return null;
        }
        /// <summary>
        /// Writes one Column per sheet column. A and B get fixed widths and are hidden by the flag
        /// switches; each view then takes the next column number in cView order, with its parsed
        /// width, a style chosen by data type, and hidden when it is not visible. rowIdx holds that
        /// 1-based column number.
        /// </summary>
        public void DefineColumn(OpenXmlWriter excelWriter)
        {

            // Reset the Column Names
            UInt32Value rowIdx = 1;

            excelWriter.WriteElement(
            new Column()
            {
                Min = rowIdx,
                Max = rowIdx,
                CustomWidth = true,
                Width = 11.50,
                Hidden = isModeFlagColumnHidden
            });

            rowIdx = 2;
            excelWriter.WriteElement(
                    new Column()
                    {
                        Min = rowIdx,
                        Max = rowIdx,
                        CustomWidth = true,
                        Width = 13.50,
                        Hidden = isDeleteColumnHidden
                    });

            foreach (string name in cView.Keys)
            {
                var view = _gridControl.Views[name];
                rowIdx = rowIdx + 1;
                Column sampleColumn = new Column();
                sampleColumn.Min = rowIdx;
                sampleColumn.Max = rowIdx;
                sampleColumn.CustomWidth = true;
                sampleColumn.Width = cView[name].Width;
                // Combo box and list-edit columns get no column style. Types without a case, such
                // as date-time or bool, get none either.
                if (view.ColumnType != ViewType.combobox && string.IsNullOrEmpty(cView[name].ListEditViews))
                {
                    switch (view.DataType)
                    {
                        case "char":
                        case "string":
                            sampleColumn.Style = 1U;
                            break;
                        case "date":
                            sampleColumn.Style = 2U;
                            break;
                        case "time":
                            sampleColumn.Style = 8U;
                            break;
                        case "integer":
                            sampleColumn.Style = 3U;
                            break;
                        case "double":
                        case "decimal":
                        case "numeric":
                            sampleColumn.Style = 5U;
                            break;
                    }
                }
                sampleColumn.Hidden = !cView[name].Visible;

                excelWriter.WriteElement(sampleColumn);

            }
        }
        /// <summary>
        /// Writes row 1, hidden: modeflag, deleteflag and then each view name in cView order. The
        /// cells carry no CellReference, so they fill columns A, B, C and onward in the order they
        /// are written.
        /// </summary>
        public void HiddenRow(OpenXmlWriter excelWriter)
        {

            //Create view Header row
            Row headerRow = new Row();

            headerRow.Hidden = true;
            excelWriter.WriteStartElement(headerRow);
            //ModeFlag
            Cell sampleCell = new Cell()
            {
                CellValue = new CellValue("modeflag"),
                DataType = new EnumValue<CellValues>(CellValues.String),
                StyleIndex = (UInt32Value)1U
            };
            excelWriter.WriteElement(sampleCell);

            //DeleteFlag
            sampleCell =
                        new Cell()
                        {
                            CellValue = new CellValue("deleteflag"),
                            DataType = new EnumValue<CellValues>(CellValues.String),
                            StyleIndex = (UInt32Value)1U
                        };

            excelWriter.WriteElement(sampleCell);
            foreach (string name in cView.Keys)
            {
                var hidnView = cView[name];
                var view = _gridControl.Views[name];
                //Caption
                sampleCell =
                        new Cell()
                        {
                            CellValue = new CellValue(hidnView.ViewName),
                            DataType = new EnumValue<CellValues>(CellValues.String),
                            StyleIndex = (UInt32Value)1U
                        };

                excelWriter.WriteElement(sampleCell);
            }
            excelWriter.WriteEndElement();
        }

        /// <summary>
        /// Create Header hidden row and gridview header row.
        /// </summary>
        /// <param name="excelWriter"></param>
        public void CreateGridHeader(OpenXmlWriter excelWriter)
        {

            //Create view Header row
            Row headerRow = new Row();

            // Captions written here must match the names PopulateTableDefinitionPart gives the
            // table columns, since this row is the table's header row.
            excelWriter.WriteStartElement(headerRow);
            //ModeFlag
            Cell sampleCell = new Cell()
            {
                CellValue = new CellValue("RTModeFlag"),
                DataType = new EnumValue<CellValues>(CellValues.String),
                StyleIndex = (UInt32Value)1U
            };
            excelWriter.WriteElement(sampleCell);

            //DeleteFlag
            sampleCell =
                        new Cell()
                        {
                            CellValue = new CellValue("DeleteFlag"),
                            DataType = new EnumValue<CellValues>(CellValues.String),
                            StyleIndex = (UInt32Value)1U
                        };
            
            excelWriter.WriteElement(sampleCell);
            foreach (string name in cView.Keys)
            {
                var hidnView = cView[name];
                var view = _gridControl.Views[name];
                // Leftover entity names are turned back into characters, e.g. "A&ampB" becomes
                // "A&B". This must stay in step with PopulateTableDefinitionPart.
                string caption = hidnView.Caption.Replace("&apos", "'").Replace("&amp", "&").Replace("&quot", "\"")
                                .Replace("&lt", "<").Replace("&gt", ">");
                //Caption
                sampleCell =
                        new Cell()
                        {
                            CellValue = new CellValue(caption),
                            DataType = new EnumValue<CellValues>(CellValues.String),
                            StyleIndex = (UInt32Value)(hidnView.Mandatory ? 18U : 1U)
                        };

                excelWriter.WriteElement(sampleCell);
            }
            excelWriter.WriteEndElement();
        }

        /// <summary>
        /// Yields every column name from A to ZZ: first A to Z (empty first letter), then AA, AB to
        /// ZZ, 702 names in all. The Where clause keeps every pair because the second letter is
        /// never empty.
        /// </summary>
        public static IEnumerable<string> GetExcelColumnLetters()
        {
            IEnumerable<string> alphabet = new string[] { "" }.Union(Enumerable.Range(65, 26).Select(c => Convert.ToString((char)c)));

            return alphabet.SelectMany(c1 => alphabet.Skip(1), (c1, c2) => new { c1, c2 })
                            .Where(c => c.c1 == string.Empty || c.c2 != string.Empty)
                            .Select(c => c.c1 + c.c2);
        }
        /// <summary>
        /// Counts the cView entries, one per exported view; the Views lookup made for each name
        /// does not change the count.
        /// </summary>
        private int GetRenderableViewCount()
        {
            int count = 0;
            foreach (string name in cView.Keys)
            {
                var view = _gridControl.Views[name];
                count += 1;
            }
            return count;
        }


        /// <summary>
        /// Export GridData to Excel Sheet
        /// </summary>
        public void FillGridData(OpenXmlWriter excelWriter)
        {
            //Get Columns in excel sheet as a List
            List<string> cellreferenceList = new List<string>(GetExcelColumnLetters().ToList().GetRange(0, GetRenderableViewCount() + 2));

            // Create View[Name] and Columns[A of 1st batch]
            dv_dictionary.Add("ModeFlag", "A");
            // Fixed keys added with Add, so a second call on the same instance throws.
            dv_dictionary.Add("DeleteFlag", "B");

            Cell tmpcell;

            // Deleted instances are written first, as indices 1..GetNumDeletedInst(), so they fill
            // the top data rows from row 3. GetControlValueEx reads in that numbering once
            // GetNumInstancesEx has reset its cursor.
            _gridControl.GetNumInstancesEx();
            for (long gridRead = 1; gridRead <= _gridControl.GetNumDeletedInst(); gridRead++)
            {
                // Index 2 is column C, the first view column; it advances once per view in cView
                // order.
                int lst = 2;
                Row valrow = new Row();
                excelWriter.WriteStartElement(valrow);
                
                tmpcell =
                        new Cell()
                        {
                            CellValue = new CellValue(_gridControl.GetControlValueEx("modeflag", gridRead)),
                            DataType = new EnumValue<CellValues>(CellValues.String),
                            StyleIndex = (UInt32Value)1U
                        };
                excelWriter.WriteElement(tmpcell);
                // Every exported row, deleted or live, gets No in the delete flag column.
                tmpcell =
                            new Cell()
                            {
                                CellValue = new CellValue("No"),
                                DataType = new EnumValue<CellValues>(CellValues.String),
                                StyleIndex = (UInt32Value)1U
                            };

                excelWriter.WriteElement(tmpcell);
                foreach (string name in cView.Keys)
                {
                    ViewInfo view = _gridControl.Views[name];

                    // A list view's letter is recorded the first time the view is met. The letter
                    // is the same on every row, so one entry per view is enough for its
                    // validation.
                    if ((view.ColumnType == ViewType.combobox || !string.IsNullOrEmpty(cView[name].ListEditViews))
                            && !dv_dictionary.ContainsKey(view.ViewName))
                    {
                        dv_dictionary.Add(view.ViewName, cellreferenceList[lst].ToString());
                    }

                    tmpcell = CreateCellFormat(view.DataType, view.ViewName, cellreferenceList[lst].ToString(), (int)gridRead);
                    excelWriter.WriteElement(tmpcell);

                    lst = lst + 1;
                }
                excelWriter.WriteEndElement();

            }

            // With live instances the loop runs from deleted+1 to deleted+live; e.g. 2 deleted and
            // 3 live give indices 3 to 5, sheet rows 5 to 7. With no live instances newInst is 0
            // and the bound becomes deleted+1, so one row is still written.
            int newInst = _gridControl.GetNumInstances() > 0 ? 1 : 0;

            for (long gridRead = _gridControl.GetNumDeletedInst() + 1; gridRead <= (_gridControl.GetNumDeletedInst() + 1 - newInst) + _gridControl.GetNumInstances(); gridRead++)
            {
                int lst = 2;
                Row valrow = new Row();
                excelWriter.WriteStartElement(new Row());
                tmpcell =
                            new Cell()
                            {
                                CellValue = new CellValue(_gridControl.GetControlValueEx("modeflag", gridRead)),
                                DataType = new EnumValue<CellValues>(CellValues.String),
                                StyleIndex = (UInt32Value)1U
                            };
                excelWriter.WriteElement(tmpcell);
                tmpcell =
                            new Cell()
                            {
                                CellValue = new CellValue("No"),
                                DataType = new EnumValue<CellValues>(CellValues.String),
                                StyleIndex = (UInt32Value)1U
                            };

                excelWriter.WriteElement(tmpcell);
                foreach (string name in cView.Keys)
                {
                    ViewInfo view = _gridControl.Views[name];
                    if (view.ColumnType == ViewType.combobox || !string.IsNullOrEmpty(cView[name].ListEditViews))
                    {
                        if (!dv_dictionary.ContainsKey(view.ViewName))
                            dv_dictionary.Add(view.ViewName, cellreferenceList[lst].ToString());
                    }

                    tmpcell = CreateCellFormat(view.DataType, view.ViewName, cellreferenceList[lst].ToString(), (int)gridRead);
                    excelWriter.WriteElement(tmpcell);

                    lst = lst + 1;
                }
                excelWriter.WriteEndElement();
                lst = 0;
            }
        }
        /// <summary>
        /// Creates an empty Columns element before SheetData when there is none, since cols comes
        /// before sheetData in a worksheet, then removes all Column entries.
        /// </summary>
        public void ResetColumnSection(WorksheetPart worksheetPart)
        {
            Columns desiredColumns =
                            worksheetPart.RootElement.Descendants<Columns>().FirstOrDefault();
            if (desiredColumns == null)
            {
                var sheetData = worksheetPart.RootElement.Descendants<SheetData>().FirstOrDefault();
                desiredColumns = worksheetPart.RootElement.InsertBefore(new Columns(), sheetData);
            }

            desiredColumns.RemoveAllChildren<Column>();
        }
        /// <summary>
        /// Creates a TableParts element after PageMargins when there is none, then empties it, so
        /// only the generated TablePart ends up in the sheet.
        /// </summary>
        public void ResetTableParts(WorksheetPart worksheetPart)
        {
            TableParts desiredTableParts =
                            worksheetPart.RootElement.Descendants<TableParts>().FirstOrDefault();
            if (desiredTableParts == null)
            {
                PageMargins pageMargins = worksheetPart.RootElement.Descendants<PageMargins>().FirstOrDefault();
                desiredTableParts = worksheetPart.RootElement.InsertAfter(new TableParts(), pageMargins);
            }

            desiredTableParts.RemoveAllChildren<TablePart>();
        }

        /// <summary>
        /// Only makes sure a DataValidations element exists, placed after SheetData; validations
        /// already present are left in place.
        /// </summary>
        public void ResetDataValidation(WorksheetPart worksheetPart)
        {
            var desiredDataValidation = worksheetPart.RootElement.Descendants<DataValidations>()
                .FirstOrDefault();

            // If the worksheet does not contain DataValidations, create it
            if (desiredDataValidation == null)
            {
                var sheetData = worksheetPart.RootElement.Descendants<SheetData>().FirstOrDefault();
                desiredDataValidation = worksheetPart.RootElement.InsertAfter(
                                        new DataValidations(), sheetData);

            }
        }
        /// <summary>
        /// Fills a comments part with one author and one comment on A2, whose text is "Column
        /// Type:" in bold 9 point Tahoma. AuthorId 0 refers to the single author added here.
        /// </summary>
        public void GenerateComments(WorksheetCommentsPart workcommentsheetPart)
        {
            var comments = new Comments();

            Authors authors = new Authors();
            var author = new Author() { Text = "10232" };
            authors.Append(author);

            var commentlist = new CommentList();
            Comment comment = new Comment()
            {
                Reference = "A2",
                AuthorId = (UInt32Value)0U
            };

            CommentText commentText = new CommentText();
            Run run1 = new Run();
            RunProperties runProperties1 = new RunProperties();
            Bold bold1 = new Bold();
            FontSize fontSize1 = new FontSize() { Val = 9D };
            Color color1 = new Color() { Indexed = (UInt32Value)81U };
            RunFont runFont1 = new RunFont() { Val = "Tahoma" };
            RunPropertyCharSet runPropertyCharSet1 = new RunPropertyCharSet() { Val = 1 };

            runProperties1.Append(bold1);
            runProperties1.Append(fontSize1);
            runProperties1.Append(color1);
            runProperties1.Append(runFont1);
            runProperties1.Append(runPropertyCharSet1);
            Text text1 = new Text();
            text1.Text = "Column Type:";
            run1.Append(runProperties1);
            run1.Append(text1);
            commentText.Append(run1);

            comment.Append(commentText);
            commentlist.Append(comment);
            comments.Append(authors);
            comments.Append(commentlist);
            workcommentsheetPart.Comments = comments;
        }

        /// <summary>
        /// Reads the view's value for the given instance, chooses the cell type and style from the
        /// data type, and converts dates, date-times and times. The reference is the column letter
        /// plus the instance index plus 2: letter D with index 1 gives D3. An unknown data type
        /// throws, which ends the whole export.
        /// </summary>
        private Cell CreateCellFormat(string vDataType, string vwName, string cellrange, int rowindx)
        {
       
            Cell sampleCell =
                            new Cell();

            string viewValue = _gridControl.GetControlValueEx(vwName, rowindx);

            switch (vDataType.ToLowerInvariant())
            {
                case "date":
                    {

                        sampleCell.DataType = new EnumValue<CellValues>(CellValues.Number);
                        sampleCell.StyleIndex = (UInt32Value)2U;
                    }
                    break;
                case "date-time":
                case "datetime":
                    {
                        sampleCell.DataType = new EnumValue<CellValues>(CellValues.Number);
                        sampleCell.StyleIndex = (UInt32Value)7U;
                    }
                    break;
                case "char":
                case "string":
                case "enumerated":
                    {
                        sampleCell.DataType = new EnumValue<CellValues>(CellValues.String);
                        sampleCell.StyleIndex = (UInt32Value)1U;
                    }
                    break;
                case "integer":
                    {
                        sampleCell.DataType = new EnumValue<CellValues>(CellValues.Number);
                        sampleCell.StyleIndex = (UInt32Value)3U;
                    }
                    break;
                case "double":
                case "decimal":
                case "numeric":
                    {
                        // Precision "" or "0" gives style 3, "1" gives style 5, and "2" to "10"
                        // give styles 9 to 17. Any other precision text leaves StyleIndex unset.
                        precisionvalue = _gridControl.Views[vwName].PrecisionValue;
                        sampleCell.DataType = new EnumValue<CellValues>(CellValues.Number);
                        switch (precisionvalue)
                        {
                            case "1":
                                sampleCell.StyleIndex = (UInt32Value)5U;
                                break;
                            case "0":
                                sampleCell.StyleIndex = (UInt32Value)3U;
                                break;
                            case "":
                                sampleCell.StyleIndex = (UInt32Value)3U;
                                break;
                            case "2":
                                sampleCell.StyleIndex = (UInt32Value)9U;
                                break;
                            case "3":
                                sampleCell.StyleIndex = (UInt32Value)10U;
                                break;
                            case "4":
                                sampleCell.StyleIndex = (UInt32Value)11U;
                                break;
                            case "5":
                                sampleCell.StyleIndex = (UInt32Value)12U;
                                break;
                            case "6":
                                sampleCell.StyleIndex = (UInt32Value)13U;
                                break;
                            case "7":
                                sampleCell.StyleIndex = (UInt32Value)14U;
                                break;
                            case "8":
                                sampleCell.StyleIndex = (UInt32Value)15U;
                                break;
                            case "9":
                                sampleCell.StyleIndex = (UInt32Value)16U;
                                break;
                            case "10":
                                sampleCell.StyleIndex = (UInt32Value)17U;
                                break;
                        }

                    }
                    break;
                case "bool":
                    {
                        // Bool cells get no style, and their value is written unchanged.
                        sampleCell.DataType = new EnumValue<CellValues>(CellValues.Boolean);// only 1 or 0
                    }
                    break;
                case "time":
                    {
                        sampleCell.DataType = new EnumValue<CellValues>(CellValues.String);
                        sampleCell.StyleIndex = (UInt32Value)8U;
                    }
                    break;
                default:
                    {
                        throw new Exception("Invalid Data Type");
                    }
            }
            sampleCell.CellReference = cellrange + (rowindx + 2);

            if (!string.IsNullOrEmpty(viewValue) && ((vDataType == "date") ||
                (vDataType == "date-time" || vDataType == "datetime")))
            {
                // Convert.ToDateTime parses with the current culture; ToOADate turns the result
                // into the day serial Excel stores, with the time of day as a fraction, so noon
                // adds 0.5. Formatting with en-US keeps the period as the decimal separator.
                DateTime date = Convert.ToDateTime(viewValue);
                sampleCell.CellValue = new CellValue(date.ToOADate().ToString(new CultureInfo("en-US")));
            }
            else if (!string.IsNullOrEmpty(viewValue) && vDataType == "time")
            {
                // Times stay text cells, and the context's format and separator decide how they
                // are written.
                string timeFmt = (string)ISMContext.GetContextValue("SCT_TIMEFMT");
                string timeSeparator = (string)ISMContext.GetContextValue("SCT_TIMESEP");
                string time24 = string.Empty;
                if (string.CompareOrdinal(timeFmt, "12-Hour") == 0)
                {
                    // The value must be in H:m:s form. With separator "." the value 14:05:09
                    // becomes 02.05.09 PM.
                    DateTime date = DateTime.ParseExact(viewValue, "H:m:s", null);
                    string time12 = date.ToString("hh" + timeSeparator + "mm" + timeSeparator + "ss tt",
                                                   CultureInfo.InvariantCulture);

                    time24 = time12.ToString();

                }
                else
                {
                    // Expects at least three colon-separated parts; with separator "-" the value
                    // 14:05:09 becomes 14-05-09.
                    string[] timeSplit = viewValue.Split(':');
                    time24 = timeSplit[0] + timeSeparator + timeSplit[1] + timeSeparator + timeSplit[2];
                }
                sampleCell.CellValue = new CellValue(time24);
            }
            else
            {
                sampleCell.CellValue = new CellValue(viewValue);
            }
            return sampleCell;
        }
        /// <summary>
        /// First throws InvalidOperationException when no sheet has that name. The sheet's Id is
        /// the workbook's relationship id to its worksheet part.
        /// </summary>
        private DocumentFormat.OpenXml.Packaging.WorksheetPart GetWorkSheetPart(WorkbookPart workbookPart, string sheetName)
        {
            string relationshipId = workbookPart.Workbook.Descendants<Sheet>().First(s => s.Name.Value.Equals(sheetName)).Id;
            return (DocumentFormat.OpenXml.Packaging.WorksheetPart)workbookPart.GetPartById(relationshipId);
        }
        /// <summary>
        /// Throws an Exception naming the sheet when it is missing, and returns null if the id
        /// points to a part that is not a worksheet.
        /// </summary>
        public WorksheetPart GetWorksheetFromSheetName(WorkbookPart workbookPart, string sheetName)
        {
            Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(s => s.Name == sheetName);

            if (sheet == null)
            {
                throw new Exception(string.Format("Could not find sheet with name {0}", sheetName));
            }

            return workbookPart.GetPartById(sheet.Id) as WorksheetPart;
        }
        /// <summary>
        /// Convet numeric index value to reference character.
        /// </summary>
        /// <param name="columnNumber">Pass numeric column value</param>
        /// <returns></returns>
        private string GetColumnId(int columnNumber)
        {
            string columnId = "";
            do
            {
                columnId = ((char)(65 + (columnNumber - 1) % 26)) + columnId;
                columnNumber = (columnNumber - 1) / 26;
            } while (columnNumber != 0);

            return columnId;
        }

        /// <summary>
        /// Replaces the part's table with one named excelTableName over reference, optionally with
        /// an autofilter on the same range. Its columns are RTModeFlag, DeleteFlag and then each
        /// cView caption with entity text decoded, numbered from 1.
        /// </summary>
        public void PopulateTableDefinitionPart(TableDefinitionPart part, string excelTableName,
           String reference, Boolean addAutoFilters)
        {
            Table table1 = new Table()
            {
                Id = (UInt32Value)0x5U,
                Name = excelTableName,
                DisplayName = excelTableName,
                Reference = reference,
                TotalsRowShown = false
            };

            AutoFilter autoFilter = null;
            if (addAutoFilters)
            {
                autoFilter = new AutoFilter()
                {
                    Reference = reference
                };
            }

            // Views.Count plus the two flag columns; this equals the number of columns appended
            // below as long as cView holds exactly the grid's views.
            TableColumns tableColumns1 = new TableColumns() { Count = (UInt32Value)(Convert.ToUInt32(_gridControl.Views.Count()) + 2) };

            int colIndex = 1;//1. RTModeFlag

            tableColumns1.Append(new TableColumn() { Id = (UInt32Value)Convert.ToUInt32(colIndex), Name = "RTModeFlag" });

            colIndex = 2;//2. DeleteFlag

            tableColumns1.Append(new TableColumn() { Id = (UInt32Value)Convert.ToUInt32(colIndex), Name = "DeleteFlag" });

            foreach (string name in cView.Keys)
            {
                var view = _gridControl.Views[name];
                colIndex = colIndex + 1;

                string caption = cView[name].Caption.Replace("&apos", "'").Replace("&amp", "&").Replace("&quot", "\"")
                                .Replace("&lt", "<").Replace("&gt", ">");
                tableColumns1.Append(
                            new TableColumn()
                            {
                                Id = (UInt32Value)Convert.ToUInt32(colIndex),
                                Name = caption
                            }
                    );
            }

            // TableStyleMedium9 is a built-in Excel table style; row stripes are on and column
            // stripes are off.
            TableStyleInfo tableStyleInfo1 = new TableStyleInfo()
            {
                Name = "TableStyleMedium9",
                ShowFirstColumn = false,
                ShowLastColumn = false,
                ShowRowStripes = true,
                ShowColumnStripes = false
            };

            // The autoFilter element must come before tableColumns inside a table, so it is
            // appended first.
            if (addAutoFilters)
            {
                table1.Append(autoFilter);
            }

            table1.Append(tableColumns1);
            table1.Append(tableStyleInfo1);
            part.Table = table1;
        }

        #region Dispose & Destructor

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Call only after TransformData, which creates ms; this method calls ms.Dispose directly.
        /// Closing ms also closes the stream TransformData returned, so the caller must finish
        /// reading first.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ms.Dispose();
                ms = null;
                byteArray = null;

                if (outputDebugString != null)
                    outputDebugString.Dispose();
                cView = null;
                dv_dictionary = null;
                tableDefPart = null;              
            }
        }
        #endregion
    }
}

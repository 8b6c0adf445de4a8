/*
 * Declares the steps for writing a grid into a spreadsheet through the Open XML SDK's streaming
 * OpenXmlWriter: data validation, column definitions, a hidden row, header and data rows, and
 * comments. Combo values go through a second writer along with the workbook and worksheet parts.
 * The reset methods work on an existing WorksheetPart. A table definition part is filled with a
 * name, a cell reference and an auto-filter flag.
 */
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;


namespace Norvano.VW.RT.Web.Core.DataTransformation
{
    public interface IExcel
    {
        void DefineDataValidation(OpenXmlWriter excelWriter);
        void WriteComboValues(WorkbookPart workbookPart, WorksheetPart worksheetPart, OpenXmlWriter hidnExcelWriter);
        void DefineColumn(OpenXmlWriter excelWriter);
        void HiddenRow(OpenXmlWriter excelWriter);
        void CreateGridHeader(OpenXmlWriter excelWriter);
        void FillGridData(OpenXmlWriter excelWriter);
        void ResetColumnSection(WorksheetPart worksheetPart);
        void ResetTableParts(WorksheetPart worksheetPart);
        void ResetDataValidation(WorksheetPart worksheetPart);
        void GenerateComments(WorksheetCommentsPart workcommentsheetPart);
        void PopulateTableDefinitionPart(TableDefinitionPart part, String excelTableName, String reference, Boolean addAutoFilters);
        WorksheetPart GetWorksheetFromSheetName(WorkbookPart workbookPart, string sheetName);
    }
}

/*
 * Builds the stylesheet for the grid export workbook as a Stylesheet subclass, and its constructor
 * fills in every part. A local counter numbers the custom number formats as they are registered.
 * Cell formats are appended in a fixed order, because a cell's style index is its position in that
 * list. The finished parts are appended in the order the SpreadsheetML schema requires.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Norvano.VW.RT.Web.Core.DataTransformation
{
    /// <summary>
    /// Styles of the exported grid workbook.
    /// </summary>
    public class CreateExcelFile
    {
        /// <summary>
        /// The stylesheet ExportExcel writes and ImportExcel reads back. Cell format indexes:
        /// 0 general, 1 text, 2 date, 3 integer, 4 and 6 general, 5 one decimal, 7 date-time,
        /// 8 time, 9-17 two to ten decimals, 18 mandatory column header (bold, red, text).
        /// Custom number format ids start at 164.
        /// </summary>
        public class CustomStylesheet : Stylesheet
        {
            public CustomStylesheet()
            {
                NumberingFormats numberingFormats = new NumberingFormats();
                CellFormats cellFormats = new CellFormats();
                // SpreadsheetML reserves ids below 164 for built-in formats, so custom ones start
                // here; the calls below use ids 164 to 176.
                uint nextFormatId = 164;
                // Returns the id of a new custom number format.
                System.Func<string, uint> custom = code =>
                {
                    numberingFormats.Append(new NumberingFormat { NumberFormatId = nextFormatId, FormatCode = code });
                    // The post-increment returns the id just registered and then advances the
                    // counter, so the date format gets 164 and the next call gets 165.
                    return nextFormatId++;
                };
                // ApplyNumberFormat and ApplyFont are set only for a non-default format or font,
                // so index 0 stays general format in font 0.
                System.Action<uint, uint> add = (numberFormatId, fontId) => cellFormats.Append(new CellFormat
                {
                    NumberFormatId = numberFormatId, FontId = fontId, FillId = 0U, BorderId = 0U, FormatId = 0U,
                    ApplyNumberFormat = numberFormatId != 0, ApplyFont = fontId != 0
                });

                add(0, 0);                               // 0 general
                // Built-in number format 49 is the text format "@".
                add(49, 0);                              // 1 text
                add(custom("yyyy-mm-dd"), 0);            // 2 date
                add(1, 0);                               // 3 integer
                add(0, 0);                               // 4
                add(custom("#0.0"), 0);                  // 5 one decimal
                add(0, 0);                               // 6
                add(custom("yyyy-mm-dd hh:mm:ss"), 0);   // 7 date-time
                add(custom("hh:mm:ss"), 0);              // 8 time
                // Places 2 to 10 give the formats #0.00 through #0.0000000000, at cell format
                // indexes 9 to 17 and number format ids 168 to 176.
                for (int places = 2; places <= 10; places++)
                    add(custom("#0." + new string('0', places)), 0);   // 9-17
                add(49, 1);                              // 18 mandatory header
                // Both counts are taken from the children actually appended: 13 number formats and
                // 19 cell formats.
                numberingFormats.Count = (uint)numberingFormats.ChildElements.Count;
                cellFormats.Count = (uint)cellFormats.ChildElements.Count;

                Fonts fonts = new Fonts(
                    new Font(new FontSize { Val = 11D }, new FontName { Val = "Calibri" }),
                    new Font(new Bold(), new FontSize { Val = 11D }, new Color { Rgb = HexBinaryValue.FromString("FFFF0000") }, new FontName { Val = "Calibri" }))
                { Count = 2U };
                // The first two fills must be None and Gray125, because spreadsheet applications
                // reserve fill ids 0 and 1 for them.
                Fills fills = new Fills(
                    new Fill(new PatternFill { PatternType = PatternValues.None }),
                    new Fill(new PatternFill { PatternType = PatternValues.Gray125 }))
                { Count = 2U };
                Borders borders = new Borders(
                    new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()))
                { Count = 1U };
                CellStyleFormats cellStyleFormats = new CellStyleFormats(
                    new CellFormat { NumberFormatId = 0U, FontId = 0U, FillId = 0U, BorderId = 0U })
                { Count = 1U };
                CellStyles cellStyles = new CellStyles(new CellStyle { Name = "Normal", FormatId = 0U, BuiltinId = 0U }) { Count = 1U };

                // The children are appended in schema sequence order; in any other order Excel
                // reports the file as corrupt.
                Append(numberingFormats, fonts, fills, borders, cellStyleFormats, cellFormats, cellStyles);
            }
        }
    }
}

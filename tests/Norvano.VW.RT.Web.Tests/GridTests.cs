/*
 * Drives the sample screens over HTTP through a signed-in Browser against the site fixture, then
 * reads the XML answers back with LINQ to XML. Open launches the sample activity, initialises its
 * screen and posts the grid rows on the details tab; the paging, selection, search, filter and
 * default tests then send grid events against that same session. Export and import bypass Browser
 * through Raw, which reuses the browser's cookies so the server sees the grid state the session
 * built up. Edit rewrites an exported workbook with the Open XML SDK before it is imported. The
 * tree and pivot tests launch their own activities through an extra query string on every request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>Grid jobs over HTTP: Multiline events, Excel export and import, tree grid, pivot grid.</summary>
    [Collection("site")]
    public class GridTests
    {
        /// <summary>
        /// Query suffix for the grid events: they name the details tab and the grid grdlines.
        /// </summary>
        private const string Lines = "tab=details&control=grdlines";
        /// <summary>
        /// Body of every export request: three views, whose captions become the workbook's header
        /// row after RTModeFlag and DeleteFlag.
        /// </summary>
        private const string ViewInfo = "<trqi><vi df=\"true\"><vw n=\"item\" c=\"Item\" w=\"90\" dt=\"char\"/><vw n=\"qty\" c=\"Quantity\" w=\"90\" dt=\"integer\"/>"
            + "<vw n=\"price\" c=\"Price\" w=\"90\" dt=\"numeric\"/></vi></trqi>";
        /// <summary>
        /// One fixture shared by every test class in the xUnit "site" collection, so these tests
        /// share one running site and do not run in parallel with that collection.
        /// </summary>
        private readonly SiteFixture _site;

        /// <summary>
        /// xUnit injects the shared fixture here.
        /// </summary>
        public GridTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>The posted screen info with the sample grid's node holding inner.</summary>
        private static string Post(string inner = "")
        {
            // Browser.Scri wraps this grid node into the posted screen info; an empty inner posts
            // the grid with no rows or selection.
            return Browser.Scri("<c n=\"grdlines\">" + inner + "</c>");
        }

        /// <summary>Opens the sample screen (in the OU given) and posts rows item1..itemN (qty i, price i.5) into grdlines, 15 rows a page.</summary>
        private Browser Open(int rows, string launch = "")
        {
            // Each call signs in a fresh Browser, so every test starts from its own session.
            Browser browser = new Browser(_site).SignedIn();
            // The launch suffix adds query parameters such as role and OU to the launch only.
            browser.Send("tskstdlaunch" + launch);
            // The screen must be initialised before the tab init below, which is where the rows
            // are posted.
            browser.Send("tskstdscreeninit", Post());
            // For rows = 3 this posts item1/1/1.5, item2/2/2.5 and item3/3/3.5 with row numbers 1
            // to 3.
            string posted = string.Concat(Enumerable.Range(1, rows).Select(i =>
                $"<i rn=\"{i}\"><v n=\"item\" v=\"item{i}\"/><v n=\"qty\" v=\"{i}\"/><v n=\"price\" v=\"{i}.5\"/></i>"));
            // The tr attribute of the answer must equal the posted row count, so a row refused by
            // the server fails every test that opens the screen.
            Assert.Equal(rows.ToString(), (string)Grid(browser.Send("tskstdtabinit&tab=details", Post("<id>" + posted + "</id>"))).Attribute("tr"));
            return browser;
        }

        /// <summary>
        /// Single throws unless the answer holds exactly one c node of that name, so an answer
        /// lacking the grid fails the test here.
        /// </summary>
        private static XElement Grid(XContainer answer, string name = "grdlines")
        {
            return answer.Descendants("c").Single(c => (string)c.Attribute("n") == name);
        }

        /// <summary>The first column's value of each row the answer shows.</summary>
        private static string[] Column(XContainer answer, string view = "item", string name = "grdlines")
        {
            // Reads each r under the grid's id node and takes the v attribute of its vw of the
            // given name; a row without that view throws.
            return Grid(answer, name).Element("id").Elements("r").Select(r => (string)r.Elements("vw").Single(v => (string)v.Attribute("n") == view).Attribute("v")).ToArray();
        }

        /// <summary>Sends a request with a binary body in the browser's session and answers the body's bytes.</summary>
        private byte[] Raw(Browser browser, string query, byte[] body)
        {
            // The query carries op, act, ilbo and control instead of a task name.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_site.Url + "?" + query);
            // Takes the browser's private _cookies field by reflection so the request joins the
            // session; if that field is renamed, GetField answers null and this line throws.
            request.CookieContainer = (CookieContainer)typeof(Browser).GetField("_cookies", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(browser);
            request.Method = "POST";
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            // GetResponse throws WebException on an error status, which the OU test catches to
            // read the 403.
            using (WebResponse response = request.GetResponse())
            using (MemoryStream bytes = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        private byte[] Export(Browser browser)
        {
            // Posts ViewInfo as UTF-8 and answers the workbook bytes.
            return Raw(browser, "op=export&act=sampleact&ilbo=sampleilbo&control=grdlines", Encoding.UTF8.GetBytes(ViewInfo));
        }

        private static string Text(SpreadsheetDocument document, Cell cell)
        {
            // A shared-string cell holds an index into the shared string table, so its text is
            // looked up there; any other cell answers its own value, or null when it has none.
            return cell.DataType != null && cell.DataType == CellValues.SharedString
                ? document.WorkbookPart.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(cell.CellValue.Text)).InnerText
                : cell.CellValue?.Text;
        }

        /// <summary>
        /// Edits an exported workbook the way a user in the spreadsheet program does: every cell gets
        /// its reference on saving, then edit changes the grid sheet's rows.
        /// </summary>
        private static byte[] Edit(byte[] exported, Action<Row[]> edit)
        {
            // An expandable MemoryStream is used so the package can grow when it is saved back.
            MemoryStream file = new MemoryStream();
            file.Write(exported, 0, exported.Length);
            // Opened for editing; disposing the document saves the changes into the stream before
            // ToArray below.
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(file, true))
            {
                // The grid sheet is the first worksheet carrying a table.
                Worksheet sheet = document.WorkbookPart.WorksheetParts.Select(p => p.Worksheet).First(w => w.Descendants<TableParts>().Any());
                Row[] rows = sheet.Descendants<Row>().ToArray();
                for (int r = 0; r < rows.Length; r++)
                {
                    // Rows are renumbered from 1 in document order, so rows[1] is the header row
                    // and rows[2] the first data row.
                    rows[r].RowIndex = (uint)r + 1;
                    Cell[] cells = rows[r].Elements<Cell>().ToArray();
                    // Letters come from 'A' plus the column index, which covers at most 26
                    // columns; the exported grid has five.
                    for (int c = 0; c < cells.Length; c++)
                        cells[c].CellReference = (char)('A' + c) + (r + 1).ToString();
                }
                edit(rows);
            }
            return file.ToArray();
        }

        private static Cell Cell(string reference, string value)
        {
            // An inline String cell, so Text reads the value straight from CellValue.
            return new Cell { CellReference = reference, DataType = CellValues.String, CellValue = new CellValue(value) };
        }

        [Fact]
        public void MultilinePagesFromFirstToBeyondTheLast()
        {
            // Twenty rows at 15 a page make two pages: rows 1 to 15, then 16 to 20.
            Browser browser = Open(20);
            XDocument next = browser.Send("tskstdnext&" + Lines, Post());
            // si is the start row of the page shown; after next it is 16.
            Assert.Equal("16", (string)Grid(next).Attribute("si"));
            Assert.Equal(new[] { "item16", "item17", "item18", "item19", "item20" }, Column(next));
            // Prev from the second page shows a full page of 15 rows again.
            Assert.Equal(15, Column(browser.Send("tskstdprev&" + Lines, Post())).Length);
            Assert.Equal("item16", Column(browser.Send("tskstdend&" + Lines, Post()))[0]);
            Assert.Equal("item1", Column(browser.Send("tskstdhome&" + Lines, Post()))[0]);
            // Insert is checked only through the page start, which stays at 16.
            Assert.Equal("16", (string)Grid(browser.Send("tskstdinsert&" + Lines, Post())).Attribute("si"));
            // A row index posted with an empty current row is taken, not refused.
            Assert.Empty(browser.Send("tskstdhome&" + Lines, Browser.Scri("<c n=\"grdlines\" cr=\"\" vsi=\"1\" ri=\"2\"/>")).Root.Element("mi").Elements());
        }

        [Fact]
        public void MultilineSelectsDeletesAndAppendsRows()
        {
            Browser browser = Open(20);
            // Select-all answers with no scri element.
            Assert.Null(browser.Send("tskstdselectall&" + Lines, Post()).Root.Element("scri"));
            // nsr counts the selected rows: all 20 after select-all.
            Assert.Equal("20", (string)Grid(browser.Send("tskstdhome&" + Lines, Post())).Attribute("nsr"));
            browser.Send("tskstdunselectall&" + Lines, Post());
            // Deleting rows 2 and 3 of 20 leaves 18, and item4 moves up behind item1.
            XDocument deleted = browser.Send("tskstddelete&" + Lines, Post("<sri><r rn=\"2\" sel=\"1\"/><r rn=\"3\" sel=\"1\"/></sri>"));
            Assert.Equal("18", (string)Grid(deleted).Attribute("tr"));
            Assert.Equal(new[] { "item1", "item4" }, Column(deleted).Take(2));
            // Copy-append of row 1 adds one row, 19 in all, and puts the copy at the end of the
            // grid.
            XDocument appended = browser.Send("tskstdcopyappend&" + Lines, Post("<sri><r rn=\"1\" sel=\"1\"/></sri>"));
            Assert.Equal("19", (string)Grid(appended).Attribute("tr"));
            Assert.Equal("item1", Column(browser.Send("tskstdend&" + Lines, Post())).Last());
        }

        [Fact]
        public void MultilineSearchesAndSorts()
        {
            Browser browser = Open(20);
            // srr is the row number of the match, 18 for item18, and the answer shows the page
            // holding it.
            XDocument found = browser.Send("tskstdsearch&" + Lines + "&view=item&details=item18", Post());
            Assert.Equal("18", (string)found.Root.Element("sci").Attribute("srr"));
            Assert.Contains("item18", Column(found));
            // A search with no match answers no sci element and no messages.
            XDocument missing = browser.Send("tskstdsearch&" + Lines + "&view=item&details=nothing", Post());
            Assert.Null(missing.Root.Element("sci"));
            Assert.Empty(missing.Root.Element("mi").Elements());
            // details=1 sorts descending by number: "20" comes before "9", and "1" is last.
            string[] sorted = Column(browser.Send("tskstdsort&" + Lines + "&view=qty&details=1", Post()), "qty");
            Assert.Equal(sorted.OrderByDescending(int.Parse), sorted);
            Assert.Equal("1", sorted.Last());
        }

        [Fact]
        public void MultilineFiltersClearsAndAppliesDefaults()
        {
            Browser browser = Open(20);
            // With fcnd empty, "ITEM1" matches item1 and item10 to item19 regardless of case: 11
            // rows.
            XDocument filtered = browser.Send("tskstdfiltergrid&" + Lines, Post("<fid><v n=\"item\" v=\"ITEM1\" fcnd=\"\"/></fid>"));
            Assert.Equal(new[] { "item1", "item10", "item11" }, Column(filtered).Take(3));
            Assert.Equal("11", (string)Grid(filtered).Attribute("tr"));
            // A filter whose values are all empty lets every row through.
            Assert.Equal("20", (string)Grid(browser.Send("tskstdfiltergrid&" + Lines, Post("<fid><v n=\"item\" v=\"\" fcnd=\"eq\"/></fid>"))).Attribute("tr"));
            // An "eq" filter on item2 leaves exactly one shown row.
            browser.Send("tskstdfiltergrid&" + Lines, Post("<fid><v n=\"item\" v=\"item2\" fcnd=\"eq\"/></fid>"));
            // Deleting shown row 1 under that filter removes item2 and leaves 0 rows shown.
            Assert.Equal("0", (string)Grid(browser.Send("tskstddelete&" + Lines, Post("<sri><r rn=\"1\" sel=\"1\"/></sri>"))).Attribute("tr"));
            XDocument cleared = browser.Send("tskstdclearfilter&" + Lines, Post());
            // Clearing the filter shows the other 19 rows; item2 stays deleted.
            Assert.Equal("19", (string)Grid(cleared).Attribute("tr"));
            Assert.DoesNotContain("item2", Column(cleared));
            // The default posts qty 7 with overwrite set, and every shown row then has qty 7.
            XDocument defaulted = browser.Send("tskstdgriddefault&" + Lines, Post("<did um=\"1\"><v n=\"qty\" v=\"7\" owr=\"1\"/></did>"));
            Assert.All(Column(defaulted, "qty"), qty => Assert.Equal("7", qty));
        }

        [Fact]
        public void ExportsTheGridToAWorkbook()
        {
            // Exports three rows and reads the workbook without editing it.
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(new MemoryStream(Export(Open(3))), false))
            {
                WorkbookPart workbook = document.WorkbookPart;
                Sheet sheet = workbook.Workbook.Descendants<Sheet>().First();
                Assert.Equal("grdlines", sheet.Name.Value);
                Row[] rows = ((WorksheetPart)workbook.GetPartById(sheet.Id)).Worksheet.Descendants<Row>().ToArray();
                // rows[1] is the header: two flag columns, then the view captions from ViewInfo.
                Assert.Equal(new[] { "RTModeFlag", "DeleteFlag", "Item", "Quantity", "Price" }, rows[1].Elements<Cell>().Select(c => Text(document, c)));
                // rows[4] is the third data row: mode flag I, not deleted, item3, 3, 3.5.
                Assert.Equal(new[] { "I", "No", "item3", "3", "3.5" }, rows[4].Elements<Cell>().Select(c => Text(document, c)));
                Assert.Contains(workbook.Workbook.DefinedNames.Elements<DefinedName>(), n => n.Name == "ViewModeFlag");
            }
        }

        [Fact]
        public void ImportsTheEditedWorkbookAndRefusesABadValue()
        {
            Browser browser = Open(3);
            // rows[2] to rows[4] hold item1 to item3; item1 is renamed and item2 marked D for
            // deletion.
            byte[] edited = Edit(Export(browser), rows =>
            {
                rows[2].Elements<Cell>().ElementAt(2).CellValue = new CellValue("changed");
                rows[3].Elements<Cell>().First().CellValue = new CellValue("D");
                // A new row 6 is appended with mode flag I.
                rows[4].Parent.Append(new Row(Cell("A6", "I"), Cell("B6", "No"), Cell("C6", "new"), Cell("D6", "9"), Cell("E6", "9.5")) { RowIndex = 6 });
                // A row with a blank mode flag, whose cells carry no style.
                rows[4].Parent.Append(new Row(Cell("B7", "No"), Cell("C7", "plain"), Cell("D7", "4")) { RowIndex = 7 });
            });
            // The import answer holds the grid's rows, and its ok attribute is "1" on success.
            XElement imported = XDocument.Parse(Encoding.UTF8.GetString(Raw(browser, "op=import&act=sampleact&ilbo=sampleilbo&control=grdlines", edited))).Root;
            Assert.Equal("1", (string)imported.Attribute("ok"));
            // Without the deleted item2, the grid holds changed, item3, new and plain in that
            // order, with qty 1, 3, 9 and 4.
            Assert.Equal(new[] { "changed", "item3", "new", "plain" }, Column(imported));
            Assert.Equal(new[] { "1", "3", "9", "4" }, Column(imported, "qty"));
            // A new export lists the deleted row first, then the live rows.
            string[] items = null;
            // The export after import lists the deleted item2 ahead of the live rows.
            Edit(Export(browser), rows => items = rows.Skip(2).Select(r => r.Elements<Cell>().ElementAt(2).CellValue.Text).ToArray());
            Assert.Equal(new[] { "item2", "changed", "item3", "new", "plain" }, items);

            // Replaces the qty cell of the first data row with text, which the integer view
            // refuses.
            byte[] bad = Edit(Export(browser), rows => rows[2].ReplaceChild(Cell("D3", "abc"), rows[2].Elements<Cell>().ElementAt(3)));
            imported = XDocument.Parse(Encoding.UTF8.GetString(Raw(browser, "op=import&act=sampleact&ilbo=sampleilbo&control=grdlines", bad))).Root;
            Assert.Equal("0", (string)imported.Attribute("ok"));
            // The message names the cell by the reference Edit gave it, D3.
            Assert.Equal("The value \"abc\" at position D3 from the importing excel is invalid", (string)imported.Attribute("msg"));
        }

        [Fact]
        public void TreeGridExpandsSearchesDeletesAndSorts()
        {
            // The tree activity is launched and addressed through this query string on every
            // request.
            const string tree = "comp=SAMPLE&act=treeact&ilbo=treeilbo&type=2";
            Func<string, string> post = inner => Browser.Scri("<c n=\"trgtasks\">" + inner + "</c>");
            Func<XDocument, string[]> nodes = answer => Grid(answer, "trgtasks").Descendants("tn").Select(n => (string)n.Attribute("nid") + (string)n.Attribute("ex")).ToArray();
            Browser browser = new Browser(_site).SignedIn();
            browser.Send("tskstdlaunch", null, tree);
            Assert.Equal("RSTreeGrid", (string)Grid(browser.Send("tskstdscreeninit", post(""), tree), "trgtasks").Attribute("ct"));
            // Each row holds nid, parent nid, task and hours; A1 and A2 are children of A, A11 is
            // a child of A1, and A and B are roots.
            string[,] rows = { { "A", "", "Build", "10" }, { "A1", "A", "Walls", "6" }, { "A11", "A1", "Bricks", "4" }, { "A2", "A", "Roof", "3" }, { "B", "", "Paint", "2" } };
            string posted = string.Concat(Enumerable.Range(0, 5).Select(i => $"<i rn=\"{i + 1}\"><v n=\"nid\" v=\"{rows[i, 0]}\"/><v n=\"pnid\" v=\"{rows[i, 1]}\"/>"
                + $"<v n=\"ex\" v=\"0\"/><v n=\"task\" v=\"{rows[i, 2]}\"/><v n=\"hours\" v=\"{rows[i, 3]}\"/></i>"));
            // Every node is posted collapsed, so only the two roots are shown: tr is 2.
            XDocument loaded = browser.Send("tskstdhome&control=trgtasks", post("<id>" + posted + "</id>"), tree);
            Assert.Equal("2", (string)Grid(loaded, "trgtasks").Attribute("tr"));
            Assert.Equal(new[] { "A0", "A10", "A110", "A20", "B0" }, nodes(loaded));
            // Expanding shown row 1, A, adds its children A1 and A2: 4 rows.
            Assert.Equal("4", (string)Grid(browser.Send("tskstdhome&control=trgtasks", post("<id><i rn=\"1\"><v n=\"ex\" v=\"1\"/></i></id>"), tree), "trgtasks").Attribute("tr"));
            // Searching for Bricks answers srr 3, the row where A11 is shown once its ancestors
            // are opened.
            XDocument found = browser.Send("tskstdsearch&control=trgtasks&view=task&details=Bricks", post(""), tree);
            Assert.Equal("3", (string)found.Root.Element("sci").Attribute("srr"));
            Assert.Equal(new[] { "A1", "A11", "A111", "A20", "B0" }, nodes(found));
            // details=0 sorts ascending by hours among siblings: B (2) before A (10), and A2 (3)
            // before A1 (6).
            Assert.Equal(new[] { "B0", "A1", "A20", "A11", "A111" }, nodes(browser.Send("tskstdsort&control=trgtasks&view=hours&details=0", post(""), tree)));
            // Deleting shown row 4, A1, also removes its child A11.
            Assert.Equal(new[] { "B0", "A1", "A20" }, nodes(browser.Send("tskstddelete&control=trgtasks", post("<sri><r rn=\"4\" sel=\"1\"/></sri>"), tree)));
        }

        [Fact]
        public void TreeGridLeavesOutRowsUnderAMissingParentAndTakesAnEmptyCurrentRow()
        {
            const string tree = "comp=SAMPLE&act=treeact&ilbo=treeilbo&type=2";
            Func<string, string, string> post = (attributes, inner) => Browser.Scri("<c n=\"trgtasks\"" + attributes + ">" + inner + "</c>");
            Browser browser = new Browser(_site).SignedIn();
            browser.Send("tskstdlaunch", null, tree);
            browser.Send("tskstdscreeninit", post("", ""), tree);
            // C names parent Z, which no row holds; A is posted expanded.
            string[,] rows = { { "A", "", "1" }, { "A1", "A", "0" }, { "C", "Z", "0" } };
            string posted = string.Concat(Enumerable.Range(0, 3).Select(i => $"<i rn=\"{i + 1}\"><v n=\"nid\" v=\"{rows[i, 0]}\"/><v n=\"pnid\" v=\"{rows[i, 1]}\"/><v n=\"ex\" v=\"{rows[i, 2]}\"/></i>"));
            XElement loaded = Grid(browser.Send("tskstdhome&control=trgtasks", post("", "<id>" + posted + "</id>"), tree), "trgtasks");
            // C is left out, so only A and its child A1 are shown.
            Assert.Equal("2", (string)loaded.Attribute("tr"));
            Assert.Equal(new[] { "A", "A1" }, loaded.Descendants("tn").Select(n => (string)n.Attribute("nid")));

            // An empty current row with a row index is accepted: no messages, and the two rows
            // remain.
            XDocument answer = browser.Send("tskstdhome&control=trgtasks", post(" cr=\"\" vsi=\"1\" ri=\"2\"", ""), tree);
            Assert.Empty(answer.Root.Element("mi").Elements());
            Assert.Equal("2", (string)Grid(answer, "trgtasks").Attribute("tr"));
        }

        [Fact]
        public void PivotGridTotalsTheRowsAndDrillsDown()
        {
            // The pivot activity is launched and addressed through this query string on every
            // request.
            const string pivot = "comp=SAMPLE&act=pivotact&ilbo=pivotilbo&type=2";
            Func<string, string, string> post = (grid, inner) => Browser.Scri("<c n=\"" + grid + "\">" + inner + "</c>");
            Browser browser = new Browser(_site).SignedIn();
            browser.Send("tskstdlaunch", null, pivot);
            browser.Send("tskstdscreeninit", post("grdsales", ""), pivot);
            string[,] sales = { { "North", "2023", "10" }, { "North", "2024", "20" }, { "South", "2023", "5" }, { "South", "2023", "7" }, { "South", "2024", "1" } };
            // The sales rows are saved through a service, then fetched back into grdsales.
            browser.Send("salessave", post("grdsales", "<id>" + string.Concat(Enumerable.Range(0, 5).Select(i =>
                $"<i rn=\"{i + 1}\"><v n=\"region\" v=\"{sales[i, 0]}\"/><v n=\"year\" v=\"{sales[i, 1]}\"/><v n=\"amount\" v=\"{sales[i, 2]}\"/></i>")) + "</id>"), pivot);
            browser.Send("salesfetch", post("grdsales", ""), pivot);

            // Rows by region, columns by year, and sum, count and average of amount.
            XElement data = Grid(browser.Send("tskstdrenderpivot&control=pvtsales", post("pvtsales", "<pcf><rws><f n=\"region\"/></rws><cls><f n=\"year\"/></cls>"
                + "<fts><f n=\"amount\" agg=\"sum\"/><f n=\"amount\" agg=\"count\"/><f n=\"amount\" agg=\"average\"/></fts></pcf>"), pivot), "pvtsales").Element("pgd");
            // A data key is ROW#COLUMN with an empty part for a total; each cell answers one value
            // per fact.
            Func<string, string[]> cell = key => data.Element("ri").Descendants("vw").Single(v => (string)v.Attribute("dk") == key).Elements("v").Select(v => (string)v.Attribute("val")).ToArray();
            // South 2023 holds 5 and 7: sum 12, count 2, average 6.
            Assert.Equal(new[] { "12", "2", "6" }, cell("SOUTH#2023"));
            // North across all years: 10 + 20 = 30 over 2 rows, average 15.
            Assert.Equal(new[] { "30", "2", "15" }, cell("NORTH#"));
            // Year 2024 across regions: 20 + 1 = 21, average 10.5.
            Assert.Equal(new[] { "21", "2", "10.5" }, cell("#2024"));
            // The grand total: 43 over 5 rows, average 8.6.
            Assert.Equal(new[] { "43", "5", "8.6" }, cell("#"));

            // Drilling into SOUTH#2023 answers the two source rows behind that cell.
            XElement drill = Grid(browser.Send("tskstdpivotdrilldown&control=pvtsales", post("pvtsales", "<psc dk=\"SOUTH#2023\"/>"), pivot), "pvtsales").Element("ddd");
            Assert.Equal("2", (string)drill.Attribute("tr"));
            // The drill rows are wrapped in a c node named d so Column can read them.
            Assert.Equal(new[] { "5", "7" }, Column(new XDocument(new XElement("c", new XAttribute("n", "d"), drill.Element("id"))), "amount", "d"));
            // Next on the pivot grid still answers the same two drill rows.
            Assert.Equal("2", (string)Grid(browser.Send("tskstdnext&control=pvtsales", post("pvtsales", ""), pivot), "pvtsales").Element("ddd").Attribute("tr"));
        }

        [Fact]
        public void ExportAndImportFollowTheGridFlagsOfTheOU()
        {
            // In OU 2 the user is a clerk, whose grid flags (YNN) allow export only.
            Browser browser = Open(2, "&role=clerk&ou=2");
            // The clerk may export, so the workbook is not empty.
            Assert.NotEmpty(Export(browser));
            // Import is refused with HTTP 403, which GetResponse raises as a WebException.
            WebException refused = Assert.Throws<WebException>(() => Raw(browser, "op=import&act=sampleact&ilbo=sampleilbo&control=grdlines", Export(browser)));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
        }
    }
}

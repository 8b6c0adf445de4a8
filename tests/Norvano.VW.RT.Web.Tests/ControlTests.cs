/*
 * Builds each control type through factory methods, then posts client values to it and renders it,
 * checking the XML it produces. Post wraps attributes in a "c" element that stands for the
 * client's data. Render writes into a fresh "ci" element and hands back the control's "c" element,
 * or null when nothing was written. Values collects one attribute from every node an XPath
 * selects. A theory runs every factory through the same pending-render check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Norvano.VW.RT.Web.Controls;
using Norvano.VW.RT.Web.Core;
using Xunit;

namespace Norvano.VW.RT.Web.Tests
{
    /// <summary>
    /// Controls set up as the screen code does (SetIdentity, AddView, list items, context), then
    /// fed a client post ("c" under "ci") and rendered back to their "c" element.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Each call parses its own document, so every render writes into an empty "ci" unless the
        /// caller passes one.
        /// </summary>
        static XmlElement Ci(string xml = "<ci/>")
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// The posted element is always named "x", whatever the control's identity.
        /// </summary>
        static XmlNode Post(string attributes) => Ci("<ci><c n=\"x\" " + attributes + "/></ci>").FirstChild;

        /// <summary>
        /// Defaults to a complete render. The "as" cast returns null when the control wrote no "c",
        /// which the hidden-combo test relies on.
        /// </summary>
        static XmlElement Render(IControl control, RenderType renderType = RenderType.renderComplete, XmlElement ci = null)
        {
            ci = ci ?? Ci();
            control.RenderAsXML(renderType, ci);
            return ci.SelectSingleNode("c") as XmlElement;
        }

        /// <summary>
        /// Returns the attribute of every match in document order, and an empty array when nothing
        /// matches.
        /// </summary>
        static string[] Values(XmlElement element, string xpath, string attribute) =>
            element.SelectNodes(xpath).Cast<XmlElement>().Select(e => e.GetAttribute(attribute)).ToArray();

        static Edit NewEdit()
        {
            var edit = new Edit();
            edit.SetIdentity("txtamount", ControlType.RSEdit);
            edit.AddView("amount", true, "numeric", string.Empty, "2");
            return edit;
        }

        static Combo NewCombo()
        {
            var combo = new Combo();
            combo.SetIdentity("cmbrole", ControlType.RSCombo);
            combo.AddView("role", true, "char", string.Empty, string.Empty);
            combo.AddView("hrole", false, "integer", string.Empty, string.Empty);
            string[] names = { "Admin", "Buyer", "Clerk" };
            for (int i = 1; i <= names.Length; i++)
            {
                // Item i gets hrole i*10 and the i-th name: 1 is Admin/10, 2 is Buyer/20 and 3 is
                // Clerk/30. The combo tests check these pairs.
                combo.AddListItem("hrole", i, (i * 10).ToString());
                combo.AddListItem("role", i, names[i - 1]);
            }
            return combo;
        }

        static Check NewCheck()
        {
            var check = new Check();
            check.SetIdentity("chkactive", ControlType.RSCheck);
            check.AddView("active", true, "char", string.Empty, string.Empty);
            // On and off values used by the check test: an empty post is stored as "N", and "Y" is
            // rendered as osv.
            check.SetContextValue("CCT_ON_STATE_VALUE", "Y");
            check.SetContextValue("CCT_OFF_STATE_VALUE", "N");
            return check;
        }

        static Group NewGroup()
        {
            var group = new Group();
            group.SetIdentity("grpgender", ControlType.RSGroup);
            group.AddView("gender", true, "char", string.Empty, string.Empty);
            return group;
        }

        static ListEdit NewListEdit()
        {
            var listEdit = new ListEdit();
            listEdit.SetIdentity("lecustomer", ControlType.ctRSEdit);
            listEdit.AddView("customer", true, "char", string.Empty, string.Empty);
            listEdit.AddView("hcustomerid", false, "char", string.Empty, string.Empty);
            // "alps" is lower case, so a filter of "AL" in any case matches items 1 and 3 but not
            // Beta.
            string[] names = { "Alpha", "Beta", "alps" };
            for (int i = 1; i <= names.Length; i++)
            {
                listEdit.AddListItem("customer", i, names[i - 1]);
                listEdit.AddListItem("hcustomerid", i, "C" + i);
            }
            return listEdit;
        }

        static Slider NewSlider()
        {
            var slider = new Slider();
            slider.SetIdentity("sldage", ControlType.RSSlider);
            foreach (string view in new[] { "minvalue", "maxvalue", "stepvalue", "startvalue", "endvalue", "rangelabels", "rangevalues", "rangetooltip", "rangestep" })
                slider.AddView(view, false, "integer", string.Empty, string.Empty);
            // Bounds 0 to 100 with step 5 and one range, "Young" at 30. The render test reads
            // these back from rd and from the "c" element itself.
            slider.SetControlValue("minvalue", "0");
            slider.SetControlValue("maxvalue", "100");
            slider.SetControlValue("stepvalue", "5");
            slider.AddListItem("rangelabels", 1, "Young");
            slider.AddListItem("rangevalues", 1, "30");
            slider.AddListItem("rangetooltip", 1, "under 30");
            slider.AddListItem("rangestep", 1, "1");
            return slider;
        }

        static StackedLinks NewStackedLinks()
        {
            var links = new StackedLinks();
            links.SetIdentity("stklinks", ControlType.RSStackedLinks);
            foreach (string view in new[] { "linkname", "launchtype", "target", "componentname", "activityname", "ilboname" })
                links.AddView(view, false, "char", string.Empty, string.Empty);
            links.AddView("caption", true, "char", string.Empty, string.Empty);
            links.SetControlValue("linkname", "lnkorders", 1);
            links.SetControlValue("caption", "Orders", 1);
            // Row 1 uses launch type 2 with a target. Row 2 uses launch type 1 and names
            // INV/StockAct/StockIlbo, which the test expects back in lower case once row 2 is
            // selected.
            links.SetControlValue("launchtype", "2", 1);
            links.SetControlValue("target", "orders.htm", 1);
            links.SetControlValue("linkname", "lnkstock", 2);
            links.SetControlValue("caption", "Stock", 2);
            links.SetControlValue("launchtype", "1", 2);
            links.SetControlValue("componentname", "INV", 2);
            links.SetControlValue("activityname", "StockAct", 2);
            links.SetControlValue("ilboname", "StockIlbo", 2);
            return links;
        }

        static Assorted NewAssorted()
        {
            var assorted = new Assorted();
            assorted.SetIdentity("asrtorder", ControlType.RSAssorted);
            assorted.AddView("qty", true, "numeric", string.Empty, "2");
            assorted.AddView("status", true, "char", string.Empty, string.Empty);
            assorted.AddView("hstatus", false, "char", string.Empty, string.Empty);
            assorted.SetColumnProperties("qty", "editbox", string.Empty);
            // status is shown as a combobox linked to hstatus, so setting status to "Closed" is
            // expected to set hstatus to "C", the item at the same index.
            assorted.SetColumnProperties("status", "combobox", "hstatus");
            assorted.AddListItem("status", 1, "Open");
            assorted.AddListItem("status", 2, "Closed");
            assorted.AddListItem("hstatus", 1, "O");
            assorted.AddListItem("hstatus", 2, "C");
            return assorted;
        }

        [Fact]
        public void EditTakesPostAndRendersValueTypeAndProperties()
        {
            Edit edit = NewEdit();
            edit.SetControlValue("amount", "1.00");
            // The post replaces the 1.00 set just before, so 12.50 is what renders.
            edit.UpdateControlData(Post("v=\"12.50\""));
            edit.SetControlProperty(PropertySetter.Application, PropertyNames.SetForegroundColor, "red");

            XmlElement c = Render(edit);

            Assert.Equal("txtamount", c.GetAttribute("n"));
            Assert.Equal("RSEdit", c.GetAttribute("ct"));
            Assert.Equal("numeric", c.GetAttribute("dt"));
            Assert.Equal("2", c.GetAttribute("prec"));
            Assert.Equal("12.50", c.GetAttribute("v"));
            Assert.Equal("red", c.GetAttribute("sfc"));
        }

        [Fact]
        public void ComboRendersListAndMatchesPostToItemAndKey()
        {
            Combo combo = NewCombo();
            // The post differs in case; it snaps to the list item, and the hidden key follows.
            combo.UpdateControlData(Post("v=\"buyer\""));

            XmlElement c = Render(combo);

            Assert.Equal("RSCombo", c.GetAttribute("ct"));
            Assert.Equal(new[] { "Admin", "Buyer", "Clerk" }, Values(c, "ld/r", "v"));
            Assert.Equal("Buyer", c.GetAttribute("v"));
            Assert.Equal("20", combo.GetControlValue("hrole"));
        }

        [Fact]
        public void CheckStoresOffStateForEmptyPostAndRendersOnState()
        {
            Check check = NewCheck();
            check.SetControlValue("active", "Y");
            // "Y" was set first, yet an empty post is expected to store the off value "N".
            check.UpdateControlData(Post("v=\"\""));

            XmlElement c = Render(check);

            Assert.Equal("RSCheck", c.GetAttribute("ct"));
            Assert.Equal("Y", c.GetAttribute("osv"));
            Assert.Equal("N", c.GetAttribute("v"));
        }

        [Fact]
        public void GroupTakesPostAndRendersValue()
        {
            Group group = NewGroup();
            group.UpdateControlData(Post("v=\"F\""));

            XmlElement c = Render(group);

            Assert.Equal("grpgender", c.GetAttribute("n"));
            Assert.Equal("RSGroup", c.GetAttribute("ct"));
            Assert.Equal("F", c.GetAttribute("v"));
        }

        [Fact]
        public void ListEditRendersListItemsMatchingFilterWithLinkedViews()
        {
            ListEdit listEdit = NewListEdit();
            listEdit.UpdateControlData(Post("v=\"Beta\""));

            // The client asks for list items starting with "al" (any case) on the search column.
            XmlElement c = Render(listEdit, RenderType.renderListItems, Ci("<ci fv=\"AL\" sc=\"customer\" lvs=\"\"/>"));

            // The rows matching the filter, Alpha and alps, are numbered 0 and 1 in the returned
            // list. Their hcustomerid values, C1 and C3, still follow their original positions 1
            // and 3.
            Assert.Equal(new[] { "0", "1" }, Values(c, "ld/r", "no"));
            Assert.Equal(new[] { "C1", "C3" }, Values(c, "ld/r/vw[@n='hcustomerid']", "v"));
            Assert.Equal("Beta", c.GetAttribute("v"));
            // The posted "Beta" is item 2, so its linked hidden view becomes C2.
            Assert.Equal("C2", listEdit.GetControlValue("hcustomerid"));
        }

        [Fact]
        public void SliderTakesPostedRangeAndRendersBoundsAndRanges()
        {
            Slider slider = NewSlider();
            // The post names the range through stav and endv, which are rendered back unchanged.
            slider.UpdateControlData(Post("stav=\"20\" endv=\"60\""));

            XmlElement c = Render(slider);

            Assert.Equal("RSSlider", c.GetAttribute("ct"));
            Assert.Equal("0", ((XmlElement)c.SelectSingleNode("rd")).GetAttribute("minv"));
            Assert.Equal("100", ((XmlElement)c.SelectSingleNode("rd")).GetAttribute("maxv"));
            Assert.Equal("5", c.GetAttribute("stpv"));
            Assert.Equal(new[] { "Young" }, Values(c, "rd/r", "rla"));
            Assert.Equal(new[] { "30" }, Values(c, "rd/r", "rva"));
            Assert.Equal("20", c.GetAttribute("stav"));
            Assert.Equal("60", c.GetAttribute("endv"));
        }

        [Fact]
        public void StackedLinksRendersLinksAndPostSelectsOneBasedRow()
        {
            StackedLinks links = NewStackedLinks();

            XmlElement c = Render(links);

            // tr counts the rows, one per link set in NewStackedLinks.
            Assert.Equal("2", c.GetAttribute("tr"));
            Assert.Equal(new[] { "lnkorders", "lnkstock" }, Values(c, "id/r/lnk", "na"));
            Assert.Equal(new[] { "Orders", "Stock" }, Values(c, "id/r/lnk", "ca"));
            // Only launch type 2 carries its target as a url.
            Assert.Equal(new[] { "orders.htm" }, Values(c, "id/r/lnk[@url]", "url"));

            // Selection is 1-based: "2" picks the Stock row, not Orders.
            links.UpdateControlData(Post("sel=\"2\""));

            Assert.True(links.IsRowSelected(2));
            Assert.False(links.IsRowSelected(1));
            Assert.Equal("inv", links.ComponentName);
            Assert.Equal("stockilbo", links.ILBOName);
        }

        [Fact]
        public void AssortedRendersViewMetadataListAndValues()
        {
            Assorted assorted = NewAssorted();
            assorted.SetControlValue("qty", "5");
            assorted.SetControlValue("status", "Closed");

            XmlElement c = Render(assorted);

            Assert.Equal("RSAssorted", c.GetAttribute("ct"));
            // Only qty and status appear in the view metadata. hstatus, added with false, is not
            // listed.
            Assert.Equal(new[] { "qty", "status" }, Values(c, "md/vi/vw", "n"));
            Assert.Equal(new[] { "editbox", "combobox" }, Values(c, "md/vi/vw", "vt"));
            Assert.Equal("2", ((XmlElement)c.SelectSingleNode("md/vi/vw[@n='qty']")).GetAttribute("prec"));
            Assert.Equal(new[] { "Open", "Closed" }, Values(c, "md/vi/vw[@n='status']/ld/r", "v"));
            Assert.Equal(new[] { "5", "Closed" }, Values(c, "id/vw", "v"));
            Assert.Equal("C", assorted.GetControlValue("hstatus"));
        }

        /// <summary>
        /// Each row gives the type name, for the test's messages, and the factory. create() runs
        /// once here only to read the name, and the theory calls the factory again to get its own
        /// control.
        /// </summary>
        public static IEnumerable<object[]> AllControls() => new Func<IControl>[]
        {
            NewEdit, NewCombo, NewCheck, NewGroup, NewListEdit, NewSlider, NewStackedLinks, NewAssorted,
        }.Select(create => new object[] { create().GetType().Name, create });

        [Theory]
        [MemberData(nameof(AllControls))]
        public void PendingRenderIsWrittenOnceThenCleared(string controlType, Func<IControl> create)
        {
            IControl control = create();
            XmlElement ci = Ci();

            // The one-argument render writes only a pending render, and a newly built control is
            // expected to have none, even after its values were set.
            control.RenderAsXML(ci);
            Assert.True(ci.SelectSingleNode("c") == null, controlType + " rendered with no pending render");

            // Asking for a modified render queues one. The next render writes it, and a further
            // render into a new ci is expected to write nothing.
            control.RenderTypeAs = RenderType.renderModified;
            control.RenderAsXML(ci);
            Assert.True(ci.SelectSingleNode("c") != null, controlType + " did not render its pending render");

            // A new ci is used so the "c" left by the previous render is not counted.
            ci = Ci();
            control.RenderAsXML(ci);
            Assert.True(ci.SelectSingleNode("c") == null, controlType + " rendered twice");
        }

        [Fact]
        public void DisabledControlIgnoresPost()
        {
            Edit edit = NewEdit();
            edit.SetControlValue("amount", "7");
            // With Enable set to "n" by the application, the post of 99 is ignored, "7" stays, and
            // se renders as "n".
            edit.SetControlProperty(PropertySetter.Application, PropertyNames.Enable, "n");

            edit.UpdateControlData(Post("v=\"99\""));

            XmlElement c = Render(edit);
            Assert.Equal("7", c.GetAttribute("v"));
            Assert.Equal("n", c.GetAttribute("se"));
        }

        [Fact]
        public void HiddenControlSendsOnlyVisibilityOnceAndNoValue()
        {
            Combo combo = NewCombo();
            combo.SetControlValue("role", "Admin");
            combo.SetControlProperty(PropertySetter.Application, PropertyNames.SetCaption, "Role");
            // A user-set Visible of "n" is expected to render sv and st but neither the caption
            // (scc) nor the value, even though both were set.
            combo.SetControlProperty(PropertySetter.User, PropertyNames.Visible, "n");

            XmlElement c = Render(combo);

            Assert.Equal("n", c.GetAttribute("sv"));
            Assert.Equal("2", c.GetAttribute("st"));
            Assert.False(c.HasAttribute("scc"));
            Assert.False(c.HasAttribute("v"));
            // Once the hide has been sent, modified renders skip the control.
            Assert.Null(Render(combo, RenderType.renderModified));
        }

        [Fact]
        public void ComboPostOutsideListFallsBackToFirstItem()
        {
            Combo combo = NewCombo();
            // "Zed" is not in the list, so the value is expected to fall back to item 1, Admin,
            // with hrole 10.
            combo.UpdateControlData(Post("v=\"Zed\""));

            Assert.Equal("Admin", combo.GetControlValue("role"));
            Assert.Equal("10", combo.GetControlValue("hrole"));
        }
    }
}

/*
 * Checks the Web Forms helper extensions. They fill drop-down lists with years, months, models and
 * level-indented plan and outlay rows, copy values between controls and models by ID, and set
 * read-only, enabled and visible state. They also clear and restore search fields and report
 * failed value checks through an alert script. Each test body runs through OwnDomain.Run, in an
 * AppDomain of its own. DisableTestParallelization makes xUnit run all tests one after another.
 * Control IDs carry a prefix such as txt_, lbl_, ddl_, chk_ or hid_ before the model's property
 * name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ShareWebCtrl.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShareFunc.Tests {
    public class WebControlsTests {
        /// <summary>
        /// Model mixes string, int, nullable DateTime and decimal properties, so control text must
        /// be parsed into each type; Flag is an int filled from a check box.
        /// </summary>
        public class Model {
            public string Name { get; set; }
            public int Age { get; set; }
            public DateTime? Day { get; set; }
            public decimal Amt { get; set; }
            public string Kind { get; set; }
            public int Flag { get; set; }
            public DateTime? EndDate { get; set; }
        }

        static string[] Values(ListControl ddl) => ddl.Items.Cast<ListItem>().Select(i => i.Value).ToArray();
        static string[] Texts(ListControl ddl) => ddl.Items.Cast<ListItem>().Select(i => i.Text).ToArray();

        /// <summary>
        /// KindDDL starts with a blank item, which the clearing tests expect a list to fall back
        /// to.
        /// </summary>
        static DropDownList KindDDL(string id) {
            var ddl = new DropDownList { ID = id };
            ddl.Items.Add(new ListItem("", ""));
            ddl.Items.Add(new ListItem("甲", "A"));
            ddl.Items.Add(new ListItem("乙", "B"));
            return ddl;
        }

        [Fact]
        public void YearMonthAndListDropDowns() => OwnDomain.Run(() => {
            var ddl = new DropDownList();
            // Year 105 with a span of 2 gives 103 to 107, each shown with the text followed by 年.
            ddl.BindYearDDL(105, 2);
            Assert.Equal(new[] { "103", "104", "105", "106", "107" }, Values(ddl));
            Assert.Equal("105 年", ddl.Items[2].Text);
            // SetDefault appends an item only when its value is missing: 99 is added at the end,
            // while 105 already exists and is not added twice.
            ddl.SetDefault("99 年", "99");
            ddl.SetDefault("105 年", "105");
            Assert.Equal(new[] { "103", "104", "105", "106", "107", "99" }, Values(ddl));

            // BindMonthDDL replaces the earlier items with 12 months, values 01 to 12 in two
            // digits.
            ddl.BindMonthDDL();
            Assert.Equal(12, ddl.Items.Count);
            Assert.Equal("01 月", ddl.Items[0].Text);
            Assert.Equal("12", ddl.Items[11].Value);

            ddl.BindDDL("Name", "Kind", new[] { new Model { Name = "甲", Kind = "A" }, new Model { Name = "乙", Kind = "B" } });
            Assert.Equal(new[] { "A", "B" }, Values(ddl));
            Assert.Equal(new[] { "甲", "乙" }, Texts(ddl));
        });

        [Fact]
        public void PlanAndOutlayDropDownsByLevel() => OwnDomain.Run(() => {
            var plan = new DataTable();
            foreach (var c in new[] { "plnPlanCode", "plnPlanName", "plnLevel", "plnLevelEnd" }) plan.Columns.Add(c);
            plan.Rows.Add("P1", "總計畫", "1", "1");
            plan.Rows.Add("P11", "子計畫", "2", "99");

            var ddl = new DropDownList();
            // With the last flag false, the expected values show 0 in place of P1 after the blank
            // item, and the extra P0 item comes last; a level-2 row is indented with one
            // full-width space.
            ddl.BindPlanDDL(plan, "舊計畫", "P0", false);
            Assert.Equal(new[] { "", "0", "P11", "P0" }, Values(ddl));
            Assert.Equal("　子計畫", ddl.Items[2].Text);
            // Without extra arguments, P1 keeps its own code and nothing is appended.
            ddl.BindPlanDDL(plan);
            Assert.Equal(new[] { "", "P1", "P11" }, Values(ddl));

            // The grouped form puts the code in brackets before the name and fills DataSource with
            // GroupedListItem entries; P11 is grouped under its level-1 parent, while the blank
            // and appended items have no group.
            ddl.BindPlanGDDL(plan, "舊計畫", "P0", true);
            Assert.Equal(new[] { "", "P1", "P11", "P0" }, Values(ddl));
            Assert.Equal("　[P11] 子計畫", ddl.Items[2].Text);
            var groups = ((List<GroupedListItem>)ddl.DataSource).Select(g => g.Group).ToArray();
            Assert.Equal(new[] { null, "[P1] 總計畫", null }, groups);

            var outlay = new DataTable();
            foreach (var c in new[] { "oulOutlayCode", "oulOutlayName", "oulLevel", "oulLevelEnd" }) outlay.Columns.Add(c);
            outlay.Rows.Add("O1", "經常門", "1", "1");
            outlay.Rows.Add("O11", "人事費", "3", "99");
            // With groupLevel 1 no item gets a group, and a level-3 row is indented with two
            // full-width spaces, one fewer than its level, as with the level-2 plan row.
            ddl.BindOutlayDDL(outlay, isGroup: true, groupLevel: 1);
            Assert.Equal(new[] { "", "O1", "O11" }, Values(ddl));
            Assert.Equal("　　[O11] 人事費", ddl.Items[2].Text);
            Assert.All((List<GroupedListItem>)ddl.DataSource, g => Assert.Null(g.Group));
        });

        [Fact]
        public void ControlValuesAndModels() => OwnDomain.Run(() => {
            var form = new FormView { ID = "FormView1" };
            var name = new TextBox { ID = "txt_Name" };
            var age = new Label { ID = "lbl_Age" };
            var day = new TextBox { ID = "txt_Day" };
            var kind = KindDDL("ddl_Kind");
            var flag = new CheckBox { ID = "chk_Flag" };
            var amt = new HiddenField { ID = "hid_Amt" };
            foreach (Control c in new Control[] { name, age, day, kind, flag, amt }) form.Controls.Add(c);

            // SetControlValue finds a child by ID and sets its text, selection or check state by
            // the control's kind; Y checks the check box.
            form.SetControlValue("txt_Name", "王小明");
            form.SetControlValue("lbl_Age", "30");
            form.SetControlValue("txt_Day", "105/04/27");
            form.SetControlValue("ddl_Kind", "B");
            form.SetControlValue("chk_Flag", "Y");
            amt.Value = "12.5";
            var model = new Model();
            // SetModel is expected to parse each control by its property: 30 to int, 105/04/27 to
            // 2016-04-27, a checked box to 1, and the hidden field's 12.5 to decimal.
            model.SetModel(form.Controls);
            Assert.Equal("王小明", model.Name);
            Assert.Equal(30, model.Age);
            Assert.Equal(new DateTime(2016, 4, 27), model.Day);
            Assert.Equal("B", model.Kind);
            Assert.Equal(1, model.Flag);
            Assert.Equal(12.5m, model.Amt);

            // A grid row is read the same way, with its controls nested inside table cells.
            var row = new GridViewRow(0, 0, DataControlRowType.DataRow, DataControlRowState.Normal);
            foreach (Control c in new Control[] { new TextBox { ID = "txt_Name", Text = "列一" }, KindDDL("ddl_Kind") }) {
                var cell = new TableCell();
                cell.Controls.Add(c);
                row.Cells.Add(cell);
            }
            ((DropDownList)row.Cells[1].Controls[0]).SelectedValue = "A";
            var fromRow = new Model();
            fromRow.SetModel(row);
            Assert.Equal("列一", fromRow.Name);
            Assert.Equal("A", fromRow.Kind);

            var copy = new Model();
            // The model overload copies same-named property values from another model.
            copy.SetModel(model);
            Assert.Equal(model.Day, copy.Day);
            Assert.Equal("王小明", copy.Name);

            var panel = new Panel();
            var back = new[] { new TextBox { ID = "txt_Name" }, new TextBox { ID = "txt_Day" } };
            var backKind = KindDDL("ddl_Kind");
            var backFlag = new CheckBox { ID = "chk_Flag" };
            var backEnd = new TextBox { ID = "txt_EndDate" };
            foreach (Control c in back.Concat(new Control[] { backKind, backFlag, backEnd })) panel.Controls.Add(c);
            // SetControls writes model values back by ID, showing Day as the ROC date 105/04/27.
            panel.Controls.SetControls(model);
            Assert.Equal("王小明", back[0].Text);
            Assert.Equal("105/04/27", back[1].Text);
            Assert.Equal("B", backKind.SelectedValue);
            Assert.True(backFlag.Checked);
            model.EndDate = new DateTime(2016, 4, 28);
            // With RocDateFlag, EndDate 2016-04-28 shows as 105/04/28; a fresh Model then clears
            // the check box (Flag 0) and empties the box for its null EndDate.
            panel.Controls.SetControls(model, RocDateFlag: true);
            Assert.Equal("105/04/28", backEnd.Text);
            panel.Controls.SetControls(new Model(), RocDateFlag: true);
            Assert.False(backFlag.Checked);
            Assert.Equal("", backEnd.Text);
        });

        [Fact]
        public void ReadOnlyEnabledVisibleAndClear() => OwnDomain.Run(() => {
            var inner = new TextBox { ID = "txtInner" };
            var panel = new Panel();
            panel.Controls.Add(inner);
            var date = new TextBox { ID = "txtDate", Text = "x" };
            var unit = KindDDL("ddlWorkUnitNo");
            var kind = KindDDL("ddlKind");
            kind.SelectedValue = "B";
            var year = new DropDownList { ID = "ddlYear" };
            year.BindYearDDL(105, 1);
            year.SelectedValue = "106";
            var page = new Panel();
            foreach (Control c in new Control[] { panel, date, unit, kind, year }) page.Controls.Add(c);

            // SetReadOnly also reaches the text box nested inside the panel.
            page.Controls.SetReadOnly();
            Assert.True(inner.ReadOnly && date.ReadOnly);
            // SetEnabled(false) disables the lists and the panel, while the text box inside the
            // panel keeps Enabled true.
            page.Controls.SetEnabled(false);
            Assert.False(kind.Enabled || panel.Enabled);
            Assert.True(inner.Enabled);
            page.Controls.SetVisible(false);
            Assert.False(kind.Visible);

            // ClearCtrlsData(100, "A") is expected to put the last day of year 100 in the date box
            // and select A in the work-unit list. It also resets other lists to their blank item
            // and moves the year list, bound from 104 to 106, back from 106 to 104.
            page.Controls.ClearCtrlsData(100, "A");
            Assert.Equal("100/12/31", date.Text);
            Assert.Equal("A", unit.SelectedValue);
            Assert.Equal("", kind.SelectedValue);
            Assert.Equal("104", year.SelectedValue);
            // With the current ROC year, the date box gets today's date, and the work unit stays A
            // even though B is passed.
            page.Controls.ClearCtrlsData(DateTime.Now.Year - 1911, "B", "2");
            Assert.Equal(DateTime.Now.ToRocDate(), date.Text);
            Assert.Equal("A", unit.SelectedValue);
            // With no arguments, both the date text and the work-unit selection end up empty.
            page.Controls.ClearCtrlsData();
            Assert.Equal("", date.Text + unit.SelectedValue);
        });

        [Fact]
        public void SearchFormState() => OwnDomain.Run(() => {
            var panel = new Panel();
            var inner = new Panel();
            var name = new TextBox { ID = "tsbName", Text = "<b>王'小明</b>" };
            var kind = KindDDL("tsbKind");
            kind.SelectedValue = "A";
            inner.Controls.Add(name);
            panel.Controls.Add(inner);
            panel.Controls.Add(kind);

            var search = new Dictionary<string, string> { { "tsbYear", "100" } };
            // SetSearchValue collects nested controls by ID into the dictionary, stripping <, >
            // and ' from text, and overwrites tsbYear with the given year.
            search.SetSearchValue(panel, "105");
            Assert.Equal("b王小明/b", search["tsbName"]);
            Assert.Equal("A", search["tsbKind"]);
            Assert.Equal("105", search["tsbYear"]);

            var page = new Panel();
            var name2 = new TextBox { ID = "tsbName" };
            var kind2 = KindDDL("tsbKind");
            page.Controls.Add(name2);
            page.Controls.Add(kind2);
            // SetSearchCtrls writes entries back by ID; a later call without tsbKind resets that
            // list to its blank item.
            page.Controls.SetSearchCtrls(search);
            Assert.Equal("b王小明/b", name2.Text);
            Assert.Equal("A", kind2.SelectedValue);
            page.Controls.SetSearchCtrls(new Dictionary<string, string> { { "tsbName", "王" } });
            Assert.Equal("王", name2.Text);
            Assert.Equal("", kind2.SelectedValue);
        });

        [Fact]
        public void CheckValueAnswersWithAlert() => OwnDomain.Run(() => {
            var page = new Page();
            var page2 = new Page();
            // CheckValue reports through the page set as HttpContext.Current.Handler, so a context
            // with a page handler is built first and removed in finally.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null)) { Handler = page };
            try {
                Assert.True("abc".CheckValue("名稱"));
                // maxLength 3 accepts abc, which has length 3; blank text or abcd fails and
                // registers a startup script under the key Msg on the Page type.
                Assert.True("abc".CheckValue("名稱", "maxLength", "3"));
                Assert.False(page.ClientScript.IsStartupScriptRegistered(page.GetType(), "Msg"));
                Assert.False(" ".CheckValue("名稱"));
                Assert.True(page.ClientScript.IsStartupScriptRegistered(page.GetType(), "Msg"));

                // Switching the handler to a second page shows the script goes to whichever page
                // is current.
                HttpContext.Current.Handler = page2;
                Assert.False("abcd".CheckValue("名稱", "maxLength", "3"));
                Assert.True(page2.ClientScript.IsStartupScriptRegistered(page.GetType(), "Msg"));
            } finally {
                HttpContext.Current = null;
            }

            var page3 = new Page();
            var form = new HtmlForm { ID = "f" };
            page3.Controls.Add(form);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null)) { Handler = page3 };
            // Alert escapes the text for a single-quoted script string: each backslash is doubled
            // and each apostrophe gets a backslash before it, as the expected rendering shows.
            JSFunc.Alert(@"C:\new 'a' \'b' \\ end\");
            HttpContext.Current = null;
            var html = new StringWriter();
            // The script is read back by rendering the form, so the page needs an HtmlForm for it
            // to appear.
            form.RenderControl(new HtmlTextWriter(html));
            Assert.Contains(@"alert('C:\new \'a\' \\\'b\' \\\\ end\\');", html.ToString());
        });
    }
}

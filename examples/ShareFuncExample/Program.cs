using System;
using System.Data;
using System.Web.UI.WebControls;
using ShareFunc;

namespace ShareFuncExample {
    /// <summary>
    /// Writes a few plan rows to the database of App.config's SqlDbConnStr, reads them back,
    /// binds them to a plan drop-down and prints its items, then today's date in the ROC calendar.
    /// </summary>
    public static class Program {
        public static void Main() {
            DBManager.SqlExecute("DROP TABLE IF EXISTS PlanItem; CREATE TABLE PlanItem (plnPlanCode nvarchar(20), plnPlanName nvarchar(50), plnLevel int, plnLevelEnd int)");

            var plans = new DataSet();
            var table = plans.Tables.Add("PlanItem");
            table.Columns.Add("plnPlanCode", typeof(string));
            table.Columns.Add("plnPlanName", typeof(string));
            table.Columns.Add("plnLevel", typeof(int));
            table.Columns.Add("plnLevelEnd", typeof(int));
            table.Rows.Add("A", "總計畫", 1, 1);
            table.Rows.Add("A01", "子計畫一", 2, 99);
            table.Rows.Add("A02", "子計畫二", 2, 99);
            DBFunc.DataTableToDB(plans, 1);

            var planDDL = new DropDownList();
            planDDL.BindPlanDDL(DBManager.SqlQuery("SELECT * FROM PlanItem ORDER BY plnPlanCode"));
            foreach (ListItem item in planDDL.Items)
                Console.WriteLine(item.Value + "\t" + item.Text);

            Console.WriteLine("今天：" + DateTime.Today.ToRocDate());
        }
    }
}

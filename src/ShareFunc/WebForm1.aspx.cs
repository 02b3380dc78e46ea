/*
 * On button click, tests txtTest's text against two alternative phone-number patterns and passes a
 * success or failure message to JSFunc.Alert.
 */
using MyLibrary;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ShareFunc {
    public partial class WebForm1 : System.Web.UI.Page {
        protected void Page_Load(object sender, EventArgs e) {
        }

        protected void btnTry_Click(object sender, EventArgs e) {
            string tel = txtTest.Text;
            string regexFixedLine = @"(^\(?(\d{0,4})\)?[\s\-]?(\d{0,4})?[\s\-]?(\d{0,4})$)";
            string regexFixedLineC = @"(^\(?(\d{0,4})\)?[\s\-]?(\d{0,4})?[\s\-]?(\d{0,4})[\s\#](\d{0,4})$)";


            // Example: "02-2345-6789" matches the first pattern and "02-2345-6789#123" matches the
            // second. Empty input also matches, since every digit group allows zero digits.
            bool isFixed = System.Text.RegularExpressions.Regex.IsMatch(tel, regexFixedLine + "|" + regexFixedLineC);
            if (isFixed)
                JSFunc.Alert("成功");
            else
                JSFunc.Alert("失敗");

        }

    }
}

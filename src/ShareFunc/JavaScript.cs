/*
 * Shows a browser alert by escaping a message into a single-quoted JavaScript string and
 * registering it as startup script on the page that handles the current request. RegisterStartupJS
 * does the registration through ScriptManager when the page has one, and through ClientScript
 * otherwise, and it skips any key already registered.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace ShareFunc {
    /// <summary>
    /// 輔助JavaScript相關功能
    /// </summary>
    public static class JSFunc {
        #region 公用函式(v1.0.0.0)
        /// <summary>
        /// 顯示提示
        /// </summary>
        /// <param name="pMsg">顯示訊息內容</param>
        public static void Alert(string pMsg)
        {
            // Turns null into an empty string before Regex.Replace is called.
            pMsg = !string.IsNullOrEmpty(pMsg) ? pMsg : string.Empty;

            // Escapes quotes, and escapes backslashes not followed by n, t, r, f or b. So It's
            // becomes It\'s and C:\dir becomes C:\\dir, but a typed \n is kept.
            Regex regex = new Regex(@"['""]|[\\](?![ntrfb])");
            MatchEvaluator evaluator = pMatch => @"\" + pMatch.ToString();
            pMsg = regex.Replace(pMsg, evaluator);

            // This runs after the regex step, so the \r\n it inserts is not escaped a second time.
            pMsg = pMsg.Replace(Environment.NewLine, @"\r\n");
            
            // Inside jQuery's ready handler when $ exists; the catch alerts at once if calling $
            // throws.
            pMsg = @"
try {
    $(function(){
        alert('" + pMsg + @"');
    });
} catch (e) {
    alert('" + pMsg + @"');
}
";
            // Because the key is fixed, only the first Alert on a page is registered.
            RegisterStartupJS("Msg", pMsg);
        }

        /// <summary>
        /// 向管理項目註冊啟始指令碼。
        /// </summary>
        /// <param name="pRegisterKey">註冊啟動指令碼的唯一識別碼</param>
        /// <param name="pJavaScript">啟動指令碼的內容</param>
        public static void RegisterStartupJS(string pRegisterKey, string pJavaScript)
        {
            // The cast needs the current request to be handled by a Page.
            Page _thisPage = (Page)HttpContext.Current.Handler;
            if (ScriptManager.GetCurrent(_thisPage) != null)
            {
                // 檢查使用者瀏覽的網頁中，是否已經註冊指定的啟動指令碼
                if (!_thisPage.ClientScript.IsStartupScriptRegistered(_thisPage.GetType(), pRegisterKey))
                {
                    // 將啟動指令碼輸出為網頁程式碼的一部分
                    ScriptManager.RegisterStartupScript(_thisPage, _thisPage.GetType(), pRegisterKey, pJavaScript, true);
                }
            }
            else
            {
                // 檢查使用者瀏覽的網頁中，是否已經註冊指定的啟動指令碼
                if (!_thisPage.ClientScript.IsStartupScriptRegistered(_thisPage.GetType(), pRegisterKey))
                {
                    // 將啟動指令碼輸出為網頁程式碼的一部分
                    _thisPage.ClientScript.RegisterStartupScript(_thisPage.GetType(), pRegisterKey, pJavaScript, true);
                }
            }
        }
        #endregion
    }
}

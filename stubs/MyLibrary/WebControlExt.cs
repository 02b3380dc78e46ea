// Stand-in for MyLibrary.WebControlExt (outside code that can't be had): only GetControlsValue,
// which DataFunc.SetSearchValue calls to read a search panel into its dictionary.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MyLibrary {
    public static class WebControlExt {
        /// <summary>
        /// 將容器內每個 TextBox(Text) 與 DropDownList(SelectedValue) 的值，以控制項 ID 存入 Dictionary
        /// </summary>
        public static void GetControlsValue(Control pCtrl, Dictionary<String, String> dtySearch) {
            foreach (Control item in pCtrl.Controls) {
                if (item is TextBox)
                    dtySearch[item.ID] = ((TextBox)item).Text;
                else if (item is DropDownList)
                    dtySearch[item.ID] = ((DropDownList)item).SelectedValue;
                else
                    GetControlsValue(item, dtySearch);
            }
        }
    }
}

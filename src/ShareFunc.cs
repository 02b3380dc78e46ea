/*
 * Extension helpers for ASP.NET Web Forms pages. They fill year, month and data-bound list
 * controls, switch read-only, enabled and visible state on control collections, and move values
 * between controls and model objects by reflection. A control is paired with the property whose
 * name is its ClientID after naming-container prefixes and a fixed-length control prefix are
 * removed. The control-to-model SetModel overloads send each control through SetProperty,
 * SetControls fills controls back from a model, and SetSearchValue and SetSearchCtrls round-trip a
 * string dictionary of search values. DBConvert supplies default-on-failure conversions and Taiwan
 * (ROC) calendar formatting and parsing, which the other two classes call.
 */
using System;
using System.Data.Entity;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Web;
using MyLibrary;

namespace ShareFunc
{
    /// <summary>
    /// GridView 共同需使用的函數
    /// </summary>
    public static class BindDataFunc
    {
        /// <summary>
        /// 綁定年份選單
        /// </summary>
        /// <param name="tmpDDL"></param>
        public static void BindYearDDL(this DropDownList tmpDDL, Int32 nowYear = 0, Int32 valRange = 3)
        {
            // The catch only rethrows, so any exception reaches the caller unchanged, the same as
            // having no handler.
            try
            {
                // A null list is ignored without an error.
                if (tmpDDL != null)
                {
                    tmpDDL.Items.Clear();
                    // A nowYear of 0 means the current ROC year, the Gregorian year minus 1911;
                    // for example, 2024 gives 113.
                    if (nowYear == 0)
                        nowYear = DateTime.Now.Year - 1911;

                    // This yields 2*valRange+1 entries from nowYear-valRange to nowYear+valRange
                    // inclusive. For example, nowYear 113 with valRange 3 gives 110 through 116,
                    // seven items shown as "110 年" with value "110". A valRange of 0 gives one
                    // item, and a negative valRange gives none.
                    for (Int32 intYear = nowYear - valRange; intYear < nowYear + valRange + 1; intYear++)
                    {
                        ListItem tmpListItem = new ListItem(intYear.ToString() + " 年", intYear.ToString());
                        tmpDDL.Items.Add(tmpListItem);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 綁定月份選單
        /// </summary>
        /// <param name="tmpDDL"></param>
        public static void BindMonthDDL(this DropDownList tmpDDL)
        {
            try
            {
                if (tmpDDL != null)
                {
                    tmpDDL.Items.Clear();
                    // The text is zero-padded but the value is not, so March shows "03 月" with
                    // value "3". Lookups by value must use the unpadded number.
                    for (Int32 intMonth = 1; intMonth <= 12; intMonth++)
                    {
                        ListItem tmpListItem = new ListItem(intMonth.ToString("00") + " 月", intMonth.ToString());
                        tmpDDL.Items.Add(tmpListItem);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// DropDownList 共同函式
        /// </summary>
        /// <param name="tmpDDL"></param>
        /// <param name="text">text 的欄位</param>
        /// <param name="value">value 的欄位</param>
        /// <param name="dataSource">要處理的集合</param>
        public static void BindDDL(this ListControl tmpDDL, String text, String value, IEnumerable<Object> dataSource, Boolean defFlag = false)
        {
            try
            {
                // There is no null check, so a null control throws here.
                tmpDDL.Items.Clear();
                // The placeholder has an empty value. DataBind clears Items unless the control's
                // AppendDataBoundItems is true, so the placeholder is kept only in that case.
                if (defFlag)
                    tmpDDL.Items.Add(new ListItem("....................", ""));

                tmpDDL.DataSource = dataSource;
                // value and text name the members of each object in dataSource that supply the
                // item value and the display text.
                tmpDDL.DataValueField = value;
                tmpDDL.DataTextField = text;
                tmpDDL.DataBind();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 設定指定的預設值
        /// </summary>
        /// <param name="tmpDDL"></param>
        public static void SetDefault(this DropDownList tmpDDL, String defText, String defValue)
        {
            try
            {
                // The item is added only when both text and value are non-blank and no existing
                // item already has that value, so calling this twice never duplicates the entry.
                if (!String.IsNullOrWhiteSpace(defText) && !String.IsNullOrWhiteSpace(defValue))
                    if (tmpDDL.Items.FindByValue(defValue) == null)
                    {
                        tmpDDL.Items.Add(new ListItem(defText, defValue));
                        tmpDDL.DataBind();
                    }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Gridview 共同需使用的函數
    /// </summary>
    public static class DataFunc
    {
        /// <summary>
        /// 檢視模式
        /// </summary>
        /// <param name="Controls"></param>
        /// <param name="isSet"></param>
        public static void SetReadOnly(this ControlCollection Controls, Boolean isSet = true)
        {
            // The method recurses only through WebControl children. Controls that are not
            // WebControls, such as literal or plain container controls, are not searched, and a
            // TextBox's own children are not visited.
            foreach (Control item in Controls)
            {
                if (item is TextBox)
                    ((TextBox)item).ReadOnly = isSet;
                else if (item is WebControl)
                    SetReadOnly(item.Controls, isSet);
            }
        }
        /// <summary>
        /// 啟用關閉
        /// </summary>
        /// <param name="Controls"></param>
        /// <param name="isSet"></param>
        public static void SetEnabled(this ControlCollection Controls, Boolean isSet = true)
        {
            // Unlike SetReadOnly, this touches only the direct children of the collection and does
            // not descend into nested controls.
            foreach (Control item in Controls)
            {
                if (item is WebControl)
                    ((WebControl)item).Enabled = isSet;
            }
        }
        /// <summary>
        /// 顯示關閉
        /// </summary>
        /// <param name="Controls"></param>
        /// <param name="isSet"></param>
        public static void SetVisible(this ControlCollection Controls, Boolean isSet = true)
        {
            // This affects only direct children, and only those that are WebControls.
            foreach (Control item in Controls)
            {
                if (item is WebControl)
                    ((WebControl)item).Visible= isSet;
            }
        }
        /// <summary>
        /// 將對應控制項進行賦值
        /// </summary>
        /// <param name="pControl">現行控制項</param>
        /// <param name="ControlName">名稱</param>
        /// <param name="ControlValue">值</param>
        public static void SetControlValue(this Control pControl,  String ControlName, String ControlValue)
        {
            // FindControl searches within pControl's naming container. An unknown name leaves
            // everything unchanged.
            Control tmpControl = pControl.FindControl(ControlName);
            if (tmpControl != null)
            {
                // RadioButton derives from CheckBox, so a single RadioButton falls through to the
                // CheckBox branch below.
                if (tmpControl is Label)
                {
                    ((Label)tmpControl).Text = ControlValue;

                }
                else if (tmpControl is TextBox)
                    ((TextBox)tmpControl).Text = ControlValue;
                else if (tmpControl is DropDownList)
                    ////若值存在於 Items 中則加上勾選
                    try
                    {
                        // The current selection is cleared first because a DropDownList with two
                        // selected items throws when it renders. If ControlValue is not among the
                        // Items, FindByValue returns null and the NullReferenceException is
                        // swallowed, with the earlier selection already cleared.
                        DropDownList tmpDDL = ((DropDownList)tmpControl);
                        if (tmpDDL.SelectedIndex > -1)
                            tmpDDL.Items.FindByValue(tmpDDL.SelectedValue).Selected = false;
                        tmpDDL.Items.FindByValue(ControlValue).Selected = true;
                    }
                    catch { }
                else if (tmpControl is RadioButtonList)
                    try
                    {
                        // The same clear-then-select order keeps exactly one item selected. An
                        // unknown value is swallowed by the empty catch.
                        RadioButtonList tmpRBL = ((RadioButtonList)tmpControl);
                        if (tmpRBL.SelectedIndex > -1)
                            tmpRBL.Items.FindByValue(tmpRBL.SelectedValue).Selected = false;
                        tmpRBL.Items.FindByValue(ControlValue).Selected = true;
                    }
                    catch { }
                else if (tmpControl is CheckBox)
                    try
                    {
                        CheckBox tmpCB = ((CheckBox)tmpControl);
                        // "1", "Y" or "y", and "true" in any case mean checked; everything else
                        // means unchecked. A null value throws on ToUpper, which is caught, so the
                        // box keeps its state.
                        if (ControlValue == "1" || ControlValue.ToUpper() == "Y" || ControlValue.ToLower() == "true")
                            tmpCB.Checked = true;
                        else tmpCB.Checked = false;
                    }
                    catch { }
            }
        }
        /// <summary>
        /// 所傳入的物件 item的 property，對 Controls 集合置入 Value 用控制項物件擷取的資料繫結方法，最後回傳 item 本體。(「_」劃線後面的名稱，其前的都需要拆掉)
        /// </summary>
        /// <param name="item">model</param>
        /// <param name="Controls">form 裡的控制項</param>
        /// <param name="loseChar">要拿掉的字元長度(FormView4_)</param>
        public static void SetModel<T>(this T item, ControlCollection Controls, Int32 loseChar = 4)
        {
            // Only the direct children of Controls are read; nested controls are not.
            foreach (Control control in Controls)
            {
                var name = control.ClientID;
                // For example, a ClientID of "FormView1_tbx_Title" becomes "tbx_Title" here and
                // then "Title" after the default 4-character cut. The pattern allows one digit,
                // and it also matches when it appears mid-string, so any text before it remains.
                name = Regex.Replace(name, "FormView[0-9]{1}_", "", RegexOptions.None);

                // Names no longer than loseChar are kept whole instead of being cut.
                if (name.Length > loseChar)
                    name = name.Substring(loseChar);


                // GetProperty matches public properties by exact, case-sensitive name. With no
                // match it returns null, and SetProperty then does nothing.
                var itemProperty = item.GetType().GetProperty(name);
                item = SetProperty<T>(item, itemProperty, control);
            }
        }
        /// <summary>
        /// 所傳入的物件 item的 property，對 GridView 每個cell 集合置入 Value 用控制項物件擷取的資料繫結方法，最後回傳 item 本體。(「_」劃線後面的名稱，其前的都需要拆掉)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">model</param>
        /// <param name="tmpRow">Gridview 的某一列</param>
        /// <param name="loseChar">要拿掉的字元長度(ctl00_FormView4_)</param>
        public static void SetModel<T>(this T item, GridViewRow tmpRow, Int32 loseChar = 4)
        {
            for (Int32 i = 0; i < tmpRow.Cells.Count; i++)
            {
                for (Int32 j = 0; j < tmpRow.Cells[i].Controls.Count; j++)
                {

                    Control control = tmpRow.Cells[i].Controls[j];

                    var name = control.ClientID;
                    // Worked example: "GridView1_tbx_Amount_0" loses "GridView1_", then any
                    // "ctlNN_" segment, and then "_0" to become "tbx_Amount", which the cut below
                    // turns into "Amount". The third pattern removes every underscore followed by
                    // one or two digits, including any inside the property name itself.
                    name = Regex.Replace(name, "GridView[0-9]{1}_", "", RegexOptions.None);
                    name = Regex.Replace(name, "ctl[0-9]{2}_", "", RegexOptions.None);
                    name = Regex.Replace(name, "_[0-9]{1,2}", "", RegexOptions.None);

                    if (name.Length > loseChar)
                        name = name.Substring(loseChar);

                    var itemProperty = item.GetType().GetProperty(name);
                    item = SetProperty<T>(item, itemProperty, control);
                }
            }
        }
        /// <summary>
        /// Reads the control's current value as a string, converts it to the property's type and
        /// assigns it. Unsupported control types give null and leave the property untouched, as do
        /// property types other than DateTime, decimal, double, Int32, Int16 and string.
        /// </summary>
        private static T SetProperty<T>(T item, System.Reflection.PropertyInfo tmpInfo, Control xControl)
        {
            if (tmpInfo != null)
            {
                var type = tmpInfo.PropertyType;
                // val starts as "" so that a CheckBoxList with nothing selected yields "" rather
                // than null and still gets assigned.
                string val = "";
                if (xControl is TextBox)
                    val = ((TextBox)xControl).Text;
                else if (xControl is Label)
                    val = ((Label)xControl).Text;
                else if (xControl is HiddenField)
                    val = ((HiddenField)xControl).Value;
                else if (xControl is DropDownList)
                    val = ((DropDownList)xControl).SelectedValue;
                else if (xControl is RadioButtonList)
                    val = ((RadioButtonList)xControl).SelectedValue;
                else if (xControl is RadioButton)
                    val = ((RadioButton)xControl).Checked == true ? "1" : "0";
                else if (xControl is CheckBox)
                    val = ((CheckBox)xControl).Checked == true ? "1" : "0";
                else if (xControl is CheckBoxList)
                {
                    // Selected values are trimmed and joined with commas; for example, " A" and
                    // "B" selected give "A,B".
                    CheckBoxList tmpCBL = xControl as CheckBoxList;

                    for (Int32 i = 0; i < tmpCBL.Items.Count; i++)
                    {
                        if (tmpCBL.Items[i].Selected == true)
                            val += tmpCBL.Items[i].Value.Trim() + ",";
                    }
                    if (!String.IsNullOrWhiteSpace(val))
                        val = val.TrimEnd(',');
                }
                else val = null;

                // null here means the control type was not recognised, so the property keeps its
                // value.
                if (val != null)
                {
                    //當值為可為空值型態時
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        type = type.GetGenericArguments()[0];

                    // Nullable types are unwrapped, so int? and int share a branch. When
                    // reflection is given null for a non-nullable value-type property, it stores
                    // the type's zero value.
                    if (type == typeof(DateTime))
                    {
                        if (String.IsNullOrWhiteSpace(val))
                            tmpInfo.SetValue(item, null, null);
                        else
                        {
                            // When Convert.ToDateTime reads a year below 1000, as a three-digit
                            // ROC year can produce, the string is re-read by ToDate, which adds
                            // 1911 to its first three characters. Text that Convert.ToDateTime
                            // cannot parse throws a FormatException that is not caught here.
                            if (Convert.ToDateTime(val).Year < 1000)
                             tmpInfo.SetValue(item, val.ToDate(), null);
                            else tmpInfo.SetValue(item, Convert.ToDateTime(val), null);
                        }
                    }
                    else if (type == typeof(decimal))
                    {
                        decimal decVal = 0;
                        // A failed parse leaves 0, so a blank or invalid decimal or double is
                        // stored as 0, not null. This differs from the Int32 and Int16 branches.
                        Decimal.TryParse(val, out decVal);
                        tmpInfo.SetValue(item, decVal, null);
                    }
                    else if (type == typeof(double))
                    {
                        double douVal = 0;
                        Double.TryParse(val, out douVal);
                        tmpInfo.SetValue(item, douVal, null);
                    }
                    else if (type == typeof(Int32))
                    {
                        Int32 intVal = 0;
                        // A failed parse stores null, which becomes null for int? or 0 for int.
                        if (Int32.TryParse(val, out intVal))
                            tmpInfo.SetValue(item, intVal, null);
                        else
                            tmpInfo.SetValue(item, null, null);
                    }
                    else if (type == typeof(Int16))
                    {
                        Int16 shortVal = 0;
                        if (Int16.TryParse(val, out shortVal))
                            tmpInfo.SetValue(item, shortVal, null);
                        else
                            tmpInfo.SetValue(item, null, null);
                    }
                    else if (type == typeof(string))
                        tmpInfo.SetValue(item, val, null);
                }
            }
            return item;
        }
        /// <summary>
        /// 兩個物件(型態相同)之間的屬性值互相賦值，將 OtherItem 的值傳入 Item
        /// </summary>
        /// <param name="Item">被賦值對象</param>
        /// <param name="OtherItem">賦值目標對象</param>
        public static void SetModel<T>(this T Item, T OtherItem)
        {
            // Properties are paired by name only, using runtime types. Every public property of
            // OtherItem that has a same-named property on Item is copied across, and a null
            // OtherItem throws here.
            var otherProperties = OtherItem.GetType().GetProperties();
            var itemType = Item.GetType();
            foreach (System.Reflection.PropertyInfo property in otherProperties)
            {
                var tmpInfo = itemType.GetProperty(property.Name);
                if (tmpInfo != null)
                {
                    var objVal = property.GetValue(OtherItem, null);
                    tmpInfo.SetValue(Item, objVal, null);
                }
            }
        }
        /// <summary>
        /// 套用至 DetailView，將所傳入的物件屬性之值，置入 Controls 集合中的 Value 用控制項物件中。(控制項「_」前的都需要拆掉)
        /// </summary>
        /// <param name="Controls"></param>
        /// <param name="item"></param>
        /// <param name="loseChar">要拿掉的字元長度</param>
        public static void SetControls<T>(this ControlCollection Controls, T item, Int32 loseChar = 4, Boolean RocDateFlag = false)
        {
            foreach (Control Control in Controls)
            {
                // Only a fixed-length prefix is cut here, with no naming-container stripping as in
                // SetModel; for example, "tbx_Title" gives "Title". A ClientID shorter than
                // loseChar throws ArgumentOutOfRangeException.
                var name = Control.ClientID.Substring(loseChar);
                var tmpInfo = item.GetType().GetProperty(name);
                if (tmpInfo != null)
                {
                    var type = tmpInfo.PropertyType;
                    String val = "";
                    var obj = tmpInfo.GetValue(item, null);

                    //當值為可為空值型態時
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        type = type.GetGenericArguments()[0];

                    // val is "" for null, an ROC date for DateTime (2024-05-20 gives "113/05/20"),
                    // and otherwise the value's ToString.
                    if (obj == null)
                        val = "";
                    else if (type == typeof(DateTime))
                    {
                        DateTime tmpDT;
                        if (DateTime.TryParse(obj.ToString(), out tmpDT))
                            val = tmpDT.ToRocDate("yyyy/MM/dd");
                        else
                            val = "";
                    }
                    else if (obj != null)
                        val = obj.ToString();

                    // With RocDateFlag set, any property whose name contains "Date" is formatted
                    // through ToRocDate even when it is a string. A null value gives "".
                    if (Control is TextBox)
                    {
                        //TextBox
                        if (RocDateFlag && name.Contains("Date"))
                            ((TextBox)Control).Text = obj.ToRocDate("yyyy/MM/dd");
                        else
                            ((TextBox)Control).Text = val;
                    }
                    // These are independent ifs, so a RadioButton also reaches the CheckBox block
                    // below. The clear-then-select order matches SetControlValue.
                    if (Control is DropDownList)
                        ////若值存在於 Items 中則加上勾選
                        try
                        {
                            DropDownList tmpDDL = ((DropDownList)Control);
                            if (tmpDDL.SelectedIndex > -1)
                                tmpDDL.Items.FindByValue(tmpDDL.SelectedValue).Selected = false;
                            tmpDDL.Items.FindByValue(val).Selected = true;
                        }
                        catch { }
                    if (Control is RadioButtonList)
                        try
                        {
                            RadioButtonList tmpRBL = ((RadioButtonList)Control);
                            if (tmpRBL.SelectedIndex > -1)
                                tmpRBL.Items.FindByValue(tmpRBL.SelectedValue).Selected = false;
                            tmpRBL.Items.FindByValue(val).Selected = true;
                        }
                        catch { }
                    if (Control is CheckBox)
                        try
                        {
                            CheckBox tmpCB = ((CheckBox)Control);
                            if (val == "1" || val.ToUpper() == "Y" || val.ToLower() == "true")
                                tmpCB.Checked = true;
                            else tmpCB.Checked = false;
                        }
                        catch { }
                }
            }
        }

        /// <summary>
        /// 套用查詢模式時， 由 Dictionary 取出符合條件傳給控制項
        /// </summary>
        /// <param name="Controls"></param>
        /// <param name="Search"></param>
        public static void SetSearchCtrls(this ControlCollection Controls, Dictionary<String, String> Search, Int32 loseChar = 3)
        {
            // A null dictionary leaves every control unchanged.
            if (Search != null)
            {
                foreach (Control Control in Controls)
                {
                    // The default cut of 3 suits three-letter prefixes; for example, "txtYear"
                    // gives "Year".
                    var ControlName = Control.ClientID.Substring(loseChar);
                    // Matching is by substring and the first matching key wins, so "Year" matches
                    // the key "tsbYear". With no match, item is the default pair and its Value is
                    // null, which blanks a TextBox and leaves a DropDownList with its prior
                    // selection cleared.
                    var item = Search.FirstOrDefault(x => x.Key.Contains(ControlName));
                    if (Control is TextBox)
                        ((TextBox)Control).Text = item.Value;
                    if (Control is DropDownList)
                    {
                        DropDownList tmpDDL = ((DropDownList)Control);
                        // There is no try block here. A missing value is handled by the null check
                        // below instead of an empty catch.
                        if (tmpDDL.SelectedIndex > -1)
                            tmpDDL.Items.FindByValue(tmpDDL.SelectedValue).Selected = false;
                        ListItem tmpItem = tmpDDL.Items.FindByValue(item.Value);
                        if (tmpItem != null) tmpItem.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// 由所傳入的 Controls(Panel 物件) 讀取出所有的 TextBox，將資料取出 Model 的格式存至 Dictionary
        /// </summary>
        /// <param name="dtySearch">要設定的 Dictionary.</param>
        /// <param name="pCtrl">Panel(用來裝 TextBox 的容器).</param>
        public static void SetSearchValue(this Dictionary<String, String> dtySearch, Control pCtrl, String Default_Year="")
        {
            //讀取畫面物件至 Dictionary 中
            WebControlExt.GetControlsValue(pCtrl, dtySearch);

            //設定額外參數
            if (!String.IsNullOrWhiteSpace(Default_Year))
            {
                // Default_Year overrides whatever value the page held under "tsbYear".
                if (dtySearch.ContainsKey("tsbYear"))
                    dtySearch["tsbYear"] = Default_Year;
                else
                    dtySearch.Add("tsbYear", Default_Year);
            }

            //清除預設的值，避免 Input 攻擊
            var Keys = new string[dtySearch.Keys.Count];
            // Keys are copied to an array first because assigning through the indexer while
            // enumerating the dictionary's own Keys throws InvalidOperationException.
            dtySearch.Keys.CopyTo(Keys, 0);
            foreach (var k in Keys)
                dtySearch[k] = CleanInput(dtySearch[k]);
        }

        /// <summary>
        /// 清除輸入欄位資訊
        /// </summary>
        /// <param name="Controls"></param>
        public static void ClearCtrlsData(this ControlCollection Controls, Int32 Default_Year = 0, String WorkUnitNo = "", String Mod = "")
        {
            foreach (Control Control in Controls)
            {
                if (Control is TextBox)
                {
                    TextBox tmpTextBox = (TextBox)Control;
                    // With a Default_Year, date boxes receive today's ROC date when Default_Year
                    // is the current ROC year, and otherwise that year's last day; for example,
                    // 112 during 2024 gives "112/12/31".
                    if (Default_Year != 0 && tmpTextBox.ID.Contains("Date"))
                    {
                        if (DateTime.Now.Year == Default_Year + 1911)
                            tmpTextBox.Text = DateTime.Now.ToRocDate("yyyy/MM/dd");
                        else
                            tmpTextBox.Text = Default_Year + "/12/31";
                    }
                    else
                        tmpTextBox.Text = "";
                }
                if (Control is DropDownList)
                {
                    DropDownList tmpDDL = (DropDownList)Control;
                    //在新增時套用登入者編碼
                    if (!String.IsNullOrWhiteSpace(WorkUnitNo) && tmpDDL.ID.Contains("WorkUnitNo"))
                    {
                        // With Mod "2" the work-unit list is left as it is; otherwise the given
                        // unit is selected.
                        if (Mod != "2")
                            tmpDDL.SelectedValue = WorkUnitNo;
                    }
                    else
                        tmpDDL.SelectedIndex = tmpDDL.Items.IndexOf(tmpDDL.Items.FindByValue(""));
                }
            }
        }

        /// <summary>
        /// 控制項驗證機制
        /// </summary>
        /// <param name="ControlValue">1.控制項值</param>
        /// <param name="CheckType">2.類型(required,maxLength)</param>
        /// <param name="CheckValue">3.max值</param>
        /// <returns></returns>
        public static Boolean CheckValue(this String ControlValue, String ControlName, String CheckType = "required", String CheckValue = "")
        {
            // Unknown CheckType values pass with true. Each failure passes a message naming the
            // field to JSFunc.Alert and returns false.
            switch (CheckType)
            {
                case "required":
                    if (String.IsNullOrWhiteSpace(ControlValue))
                    {
                        JSFunc.Alert(ControlName + "欄位，不可為空白。");
                        return false;
                    }
                    break;
                case "maxLength":
                    // CheckValue is parsed with a default of 0, so an unparseable limit rejects
                    // any non-empty value. A null ControlValue throws here.
                    if (ControlValue.Length > DBConvert.ToConvert<Int32>(CheckValue, 0))
                    {
                        JSFunc.Alert(ControlName + "欄位，長度不可大於 " + CheckValue + "。");
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// INPUT 替換函式
        /// </summary>
        /// <param name="strIn">傳入的字串</param>
        /// <returns></returns>
        public static string CleanInput(string strIn)
        {
            // 將指定模式中任何不大符合的元件全都取代為空字串。
            try
            {
                // Every character that is not a word character, '.', '@', a backslash, '/', ':',
                // whitespace, '-', '(' or ')' is dropped; for example, "a<b>'c" gives "abc". A
                // null input makes Regex.Replace throw, which the catch turns into "".
                return Regex.Replace(strIn, @"[^\w\.@\\/:\s\-\(\)]", "");
            }
            catch
            {
                return String.Empty;
            }
        }

    }

    /// <summary>
    /// 共用對應函數
    /// </summary>
    public static class DBConvert
    {
        /// <summary>
        /// int 轉 year 新年第一天 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToNewYearDay(this Object value)
        {
            // The ROC year becomes January 1 of the Gregorian year, so 113 gives 2024/01/01. An
            // unparseable value counts as 0 and gives 1911/01/01.
            int year = ToConvert<int>(value, 0) + 1911;
            return Convert.ToDateTime(year + "/01/01");
        }

        /// <summary>
        /// 年底最後一天
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ToYearEndDay(this Object value)
        {
            // Uses the same year rule as ToNewYearDay; 113 gives 2024/12/31.
            int year = ToConvert<int>(value, 0) + 1911;
            return Convert.ToDateTime(year + "/12/31");
        }

        /// <summary>
        /// tmpYear is used as a Gregorian year. type "1" returns the month's first day and anything
        /// else returns its last; for example, month 2 of 2024 gives 2024/02/29. An unparseable
        /// month becomes 0, and the DateTime constructor then throws.
        /// </summary>
        public static DateTime MonthToDate(this Object value, int tmpYear, String type)
        {
            int month = ToConvert<int>(value, 0);
            DateTime StartDate = new DateTime(tmpYear, month, 1);
            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1);
            if (type=="1")
                return StartDate;
            else return EndDate;

        }

        /// <summary>
        /// Years below 1900 are treated as ROC and shifted by 1911. The end value is the month's
        /// last second; for example, month 2 of 113 gives 2024/02/29 23:59:59.
        /// </summary>
        public static DateTime MonthToDateTime(this Object value, int tmpYear, String type)
        {
            int month = ToConvert<int>(value, 0);
            if (tmpYear < 1900)
                tmpYear += 1911;
            DateTime StartDate = new DateTime(tmpYear, month, 1);
            if ("1" == type)
                return StartDate;
            else return StartDate.AddMonths(1).AddSeconds(-1);

        }
        /// <summary>
        /// 數字型態對應
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static T ToConvert<T>(this Object obj, T def = default(T))
        {
            // Checks run in this order: null or DBNull gives def, a value already of type T is
            // cast directly, and a string parse is tried for the listed types. Any other target
            // type or failed parse returns def.
            if (obj == null)
                return def;
            else if (DBNull.Value.Equals(obj))
                return def;
            else if (obj is T)
                return (T)obj;

            //數值與字串轉換
            var v = obj.ToString();
            if (typeof(T).Equals(typeof(Int32)))
            {
                int val = 0;
                // NumberStyles.Number with a null provider uses the current culture and accepts
                // thousands separators and a leading sign, so "1,234" gives 1234. Exponents are
                // rejected.
                if (Int32.TryParse(v, System.Globalization.NumberStyles.Number, null, out val))
                    return (T)(object)val;
            }
            else if (typeof(T).Equals(typeof(Int64)))
            {
                long val = 0;
                if (Int64.TryParse(v, System.Globalization.NumberStyles.Number, null, out val))
                    return (T)(object)val;
            }
            else if (typeof(T).Equals(typeof(decimal)))
            {
                decimal val = 0;
                if (decimal.TryParse(v, System.Globalization.NumberStyles.Number, null, out val))
                    return (T)(object)val;
            }
            else if (typeof(T).Equals(typeof(Int16)))
            {
                Int16 val = 0;
                if (Int16.TryParse(v, System.Globalization.NumberStyles.Number, null, out val))
                    return (T)(object)val;
            }
            else if (typeof(T).Equals(typeof(double)))
            {
                double val = 0;
                // Float allows exponents such as "1e3" but not thousands separators, unlike the
                // integer and decimal branches.
                if (Double.TryParse(v, System.Globalization.NumberStyles.Float, null, out val))
                    return (T)(object)val;
            }
            else if (typeof(T).Equals(typeof(string)))
                return (T)(object)v;
            return def;

        }

        /// <summary>
        /// 將指定數字轉 int32
        /// </summary>
        /// <param name="value">指定數字 </param>
        /// <param name="def">預設值</param>
        /// <returns></returns>
        public static int ToInt(this object value, int def = 0)
        {
            return ToConvert<Int32>(value, def);
        }

        /// <summary>
        /// 將指定數字轉 Decimal
        /// </summary>
        /// <param name="value">指定數字</param>
        /// <param name="def">預設值</param>
        /// <returns></returns>
        public static decimal ToDecimal(this object value, decimal def = 0)
        {
            return ToConvert<decimal>(value, def);
        }
        /// <summary>
        /// 將指定數字轉 Int16
        /// </summary>
        /// <param name="value">指定數字</param>
        /// <param name="def">預設值</param>
        /// <returns></returns>
        public static short ToShort(this object value, short def = 0)
        {
            return ToConvert<short>(value, def);
        }

        /// <summary>
        /// 輸出 yyy/MM/dd 的日期格式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string ToRocDate(this Object value, String format ="yyyy/MM/dd")
        {
            // The "yyyy" token is removed from the format and the TaiwanCalendar year is put in
            // front; for example, 2024-05-20 with "yyyy/MM/dd" gives "113" + "/05/20". Formats
            // without "yyyy" still get the year prefixed. In a custom format, '/' is the culture's
            // date separator.
            if (value == null)
                return "";
            else if (DBNull.Value.Equals(value))
                return "";

            //轉出格式一定要處理
            DateTime adDT = Convert.ToDateTime(value);
            TaiwanCalendar tc = new TaiwanCalendar();
            format = format.Replace("yyyy", "");
            return tc.GetYear(adDT) + adDT.ToString(format);
        }

        public static string ToRocDT(this Object value)
        {
            if (value == null)
                return "";
            else if (DBNull.Value.Equals(value))
                return "";

            //轉出格式一定要處理
            DateTime adDT = Convert.ToDateTime(value);
            TaiwanCalendar tc = new TaiwanCalendar();
            // Gives the same ROC year prefix followed by the time, for example "113/05/20
            // 14:30:00".
            return tc.GetYear(adDT) + adDT.ToString("/MM/dd HH:mm:ss");
        }
        /// <summary>
        /// value must be a string, or the cast throws. It is first validated with DateTime.Parse,
        /// and then exactly its first three characters are taken as the ROC year, so "113/05/20"
        /// gives 2024/05/20.
        /// </summary>
        public static DateTime? ToDate(this Object value)
        {
            //轉出格式一定要處理
            if (!((string)value).IsValidDateTime())
                return null;
            int intYear = ToConvert<Int32>(((string)value).Substring(0, 3), 0) + 1911;
            string rocDate = intYear + ((string)value).Substring(3);
            return Convert.ToDateTime(rocDate);
        }

        /// <summary>
        /// 將日期型態的字串轉成 datetime(間隔符號有年月日，-./)，限西元年份。
        /// </summary>
        /// <param name="parDate">傳入日期型態的字串，間隔符號有年月日，-./，限西元年份。</param>
        /// <returns>DATETIME</returns>
        public static DateTime StrToDate(this String parDate)
        {
            //-.年月日 替換成 '/'
            if (!String.IsNullOrWhiteSpace(parDate))
            {
                // Separators are normalised; for example, "113年5月20日" becomes "113/5/20" and
                // "2024-05-20" becomes "2024/05/20".
                if (parDate.IndexOfAny("-.年月日".ToCharArray()) >= 0)
                    parDate = parDate.Replace("-", "/").Replace(".", "/").Replace("年", "/").Replace("月", "/").Replace("日", "");

                if (parDate.IndexOf("/") > 0)
                {
                    string[] array = parDate.Split('/');
                    if (array.Length == 3)
                    {
                        int intYear = 0;
                        intYear = DBConvert.ToInt(array[0], 0);
                        // Years of up to three digits are read as ROC years, so "113/5/20" becomes
                        // 2024/5/20 while "2024/05/20" is kept as written.
                        if (array[0].Length <= 3)
                            intYear += 1911;
                        String tmpDate = intYear + "/" + array[1] + '/' + array[2];

                        return Convert.ToDateTime(tmpDate);
                    }
                }
            }
            // Any input that does not end in exactly three '/'-separated parts reaches this throw,
            // including non-empty strings.
            throw new ArgumentNullException("parDate");
        }
        public static string ToADDate(this Object value)
        {
            // Convert.ToDateTime returns DateTime.MinValue for null, so a null value gives
            // "0001/01/01", whereas ToADDT returns "".
            return Convert.ToDateTime(value).ToString("yyyy/MM/dd");
        }
        public static string ToADDT(this Object value)
        {
            if (value == null)
                return "";
            return Convert.ToDateTime(value).ToString("yyyy/MM/dd HH:mm:ss");
        }
        public static string ToMoney(this Object value)
        {
            decimal tmpValue = ToConvert<Decimal>(value, 0);
            // Zero and unparseable values both give "0". Other values are rounded to whole numbers
            // with culture group separators; for example, 1234567.5 gives "1,234,568".
            if (tmpValue == 0)
                return "0";
            return String.Format("{0:N0}", tmpValue);
        }
        public static string ToNewLine(this Object value)
        {
            // A null value throws on ToString.
            return value.ToString().Replace("\n", "<br/>");
        }
        public static string ToSQLString<T>(this Object value)
        {
            // Anything other than an ObjectQuery<T> becomes null and throws on the next line.
            // Otherwise the call returns the SQL text that the query would send.
            var tmpValue = value as System.Data.Objects.ObjectQuery<T>;
            return tmpValue.ToTraceString();
        }

        public static string ToErrorMsg(this Object value)
        {
            string Msg = value.ToString();
            // Two database error phrases, data truncation and duplicate key, are found by
            // substring and replaced with user-facing messages. Any other text passes through
            // unchanged, and every result ends with a newline.
            if (Msg.IndexOf("二進位資料會被截斷") != -1)
                return "此筆資料的某個欄位輸入過長，無法儲存！" + System.Environment.NewLine;
            else if (Msg.IndexOf("插入重複的索引鍵") != -1)
                return "此筆資料已存在，不可重複建立！" + System.Environment.NewLine;
            else
                return Msg + System.Environment.NewLine;
        }

        public static bool IsValidDateTime(this string date)
        {
            try
            {
                // Parsing uses the current culture. A null string makes Parse throw, and this
                // method returns false.
                DateTime dt = DateTime.Parse(date);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //判斷整數
        public static Boolean IsWholeNumber(this String tmpValue)
        {
            // The result is true only for non-blank strings made entirely of the digits 0–9, so
            // "-5" and " 12" are false.
            String pattern = @"[^0-9]";
            if (!String.IsNullOrWhiteSpace(tmpValue))
                return !Regex.IsMatch(tmpValue, pattern);
            else
                return false;
        }
        /// <summary>
        /// 判斷電話號碼或分機
        /// </summary>
        /// <param name="tmpValue"></param>
        /// <returns></returns>
        public static Boolean IsTelePhone(this String tmpValue)
        {
            // The first pattern takes up to three groups of 0–4 digits, with optional parentheses
            // around the first group and optional space or hyphen separators, so "(02) 2345-6789"
            // matches. The second pattern adds an extension after a space or '#', as in
            // "02-2345-6789#123".
            String telePatternY = @"(^\(?(\d{0,4})\)?[\s\-]?(\d{0,4})?[\s\-]?(\d{0,4})$)";
            String telePatternN = @"(^\(?(\d{0,4})\)?[\s\-]?(\d{0,4})?[\s\-]?(\d{0,4})[\s\#](\d{0,4})$)";

            if (!String.IsNullOrWhiteSpace(tmpValue))
                return Regex.IsMatch(tmpValue, telePatternY + "|" + telePatternN);
            else
                return false;
        }
    }
}

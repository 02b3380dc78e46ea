/*
 * Extension methods fill a Web Forms DropDownList from a DataTable of hierarchical rows, indenting
 * each row's text by its level. Each method first clears the list and puts a dotted placeholder
 * with an empty value at the top. It then adds one item per row in table order. Last, it appends a
 * default item only when defText and defValue are both non-blank and no item already has that
 * value. BindPlanDDL adds ListItems directly, while the other two build a GroupedListItem list
 * with "[code] name" text and data-bind it. Levels are read through DBConvert.ToConvert with 0 as
 * its second argument, and a null list is left untouched.
 */
using ShareWebCtrl.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;

namespace ShareFunc {
    public static class MellavelFunc {
        /// <summary>
        /// 傳入 dt 指定計畫名稱綁定至 DDL
        /// </summary>
        /// <param name="tmpDT"></param>
        /// <param name="tmpDDL"></param>
        public static void BindPlanDDL(this DropDownList tmpDDL, DataTable tmpDT, string defText = "", string defValue = "", bool SearchFlag = true) {
            try {
                if (tmpDDL != null) {
                    tmpDDL.Items.Clear();

                    tmpDDL.Items.Add(new ListItem("..........................................................", ""));
                    foreach (DataRow dr in tmpDT.Rows) {
                        //==階層1-5 用 code 做區別顯示用==
                        string planName = dr["plnPlanName"].ToString();
                        string planCode = dr["plnPlanCode"].ToString();

                        short plnLevel = DBConvert.ToConvert<short>(dr["plnLevel"], 0);
                        //是否為最末階層
                        short plnLevelEnd = DBConvert.ToConvert<short>(dr["plnLevelEnd"], 0);

                        ListItem li = new ListItem(planName, planCode);

                        // Prefixes plnLevel minus one full-width spaces, e.g. two for level 3.
                        // Levels 0 and 1 get none.
                        for (int idx = 1; idx < plnLevel; idx++) {
                            li.Text = "　" + li.Text;
                        }

                        // When SearchFlag is false, every row whose plnLevelEnd is not 99 gets the
                        // value "0", so those rows share one value and only rows marked 99 keep
                        // their plan code.
                        if (!SearchFlag) {
                            if (plnLevelEnd != 99) {
                                li.Value = "0";
                            }
                        }

                        tmpDDL.Items.Add(li);
                    }

                    // Checked after all rows are added. If defValue equals an existing plan code,
                    // nothing is added; otherwise the default item goes last.
                    if (!string.IsNullOrWhiteSpace(defText) && !string.IsNullOrWhiteSpace(defValue))
                        if (tmpDDL.Items.FindByValue(defValue) == null)
                            tmpDDL.Items.Add(new ListItem(defText, defValue));

                }
            } catch (Exception) {
                throw;
            }
        }//--func


        /// <summary>
        /// 傳入 dt 指定計畫名稱綁定至 DDL
        /// ＊groupLevel 3  => 顯示至第一層
        /// ＊groupLevel 99 => 顯示全層級
        /// </summary>
        /// <param name="tmpDT"></param>
        /// <param name="tmpDDL"></param>
        public static void BindPlanGDDL(this DropDownList tmpDDL, DataTable tmpDT, string defText = "", string defValue = "", bool isGroup = false, int groupLevel = 3) {//plan
            try {
                if (tmpDDL != null) {
                    tmpDDL.Items.Clear();

                    List<GroupedListItem> groupedListItemList = new List<GroupedListItem>();
                    groupedListItemList.Add(new GroupedListItem(".................................", ""));

                    foreach (DataRow dr in tmpDT.Rows) {
                        //==階層1-5 用 code 做區別顯示用==
                        string planName = dr["plnPlanName"].ToString();
                        string planCode = dr["plnPlanCode"].ToString();

                        short plnLevel = DBConvert.ToConvert<short>(dr["plnLevel"], 0);
                        //是否為最末階層
                        short plnLevelEnd = DBConvert.ToConvert<short>(dr["plnLevelEnd"], 0);

                        // Rebuilt for each row. Returns count minus one full-width spaces, e.g.
                        // three for level 4 and none for level 0 or 1.
                        Func<short, string> Func_AddLevelSpace = (count) => {
                            string space = "";
                            for (int idx = 1; idx < count; idx++) {
                                space = space + "　";
                            }
                            return space;
                        };

                        GroupedListItem gliTmp = new GroupedListItem();

                        #region ==決定 Group 各階層架構==
                        gliTmp.Value = planCode;
                        // Example: level 2 with code A01 and name Budget gives one full-width
                        // space followed by "[A01] Budget".
                        gliTmp.Text = Func_AddLevelSpace(plnLevel) + "[" + planCode + "] " + planName;

                        if (isGroup) {
                            // Example with groupLevel 3: plnLevelEnd 2 sets Group to the item's
                            // own text, while 3 or 99 leaves Group unset. With groupLevel 99,
                            // every row whose plnLevelEnd is below 99 qualifies.
                            if (plnLevelEnd != 99 && plnLevelEnd < groupLevel) {
                                gliTmp.Group = gliTmp.Text;
                            }
                        }

                        groupedListItemList.Add(gliTmp);
                        #endregion
                    }//--foreach

                    // The bind names only Text and Value as fields. DataBind replaces the cleared
                    // items with this list, placeholder included.
                    tmpDDL.DataSource = groupedListItemList;
                    tmpDDL.DataTextField = "Text";
                    tmpDDL.DataValueField = "Value";
                    tmpDDL.DataBind();

                    // Added after DataBind, because items added before it would be replaced by the
                    // bound list.
                    if (!string.IsNullOrWhiteSpace(defText) && !string.IsNullOrWhiteSpace(defValue))
                        if (tmpDDL.Items.FindByValue(defValue) == null)
                            tmpDDL.Items.Add(new ListItem(defText, defValue));
                }//--if
            } catch (Exception) {
                throw;
            }
        }//--func

        /// <summary>
        /// 傳入 dt 指定計畫名稱綁定至 DDL
        /// ＊groupLevel 3  => 顯示至第一層
        /// ＊groupLevel 99 => 顯示全層級
        /// </summary>
        /// <param name="tmpDT"></param>
        /// <param name="tmpDDL"></param>
        public static void BindOutlayDDL(this DropDownList tmpDDL, DataTable tmpDT, string defText = "", string defValue = "", bool isGroup = false, int groupLevel = 3) {//outlay
            try {
                if (tmpDDL != null) {
                    tmpDDL.Items.Clear();

                    List<GroupedListItem> groupedListItemList = new List<GroupedListItem>();
                    groupedListItemList.Add(new GroupedListItem(".................................", ""));

                    foreach (DataRow dr in tmpDT.Rows) {
                        //==階層1-5 用 code 做區別顯示用==
                        string oulName = dr["oulOutlayName"].ToString();
                        string oulCode = dr["oulOutlayCode"].ToString();

                        short oulLevel = DBConvert.ToConvert<short>(dr["oulLevel"], 0);
                        //是否為最末階層
                        short oulLevelEnd = DBConvert.ToConvert<short>(dr["oulLevelEnd"], 0);

                        Func<short, string> Func_AddLevelSpace = (count) => {
                            string space = "";
                            for (int idx = 1; idx < count; idx++) {
                                space = space + "　";
                            }
                            return space;
                        };

                        GroupedListItem gliTmp = new GroupedListItem();

                        #region ==決定 Group 各階層架構==
                        gliTmp.Value = oulCode;
                        gliTmp.Text = Func_AddLevelSpace(oulLevel) + "[" + oulCode + "] " + oulName;

                        if (isGroup) {
                            // Same grouping rule as the plan version: oulLevelEnd must not be 99
                            // and must be below groupLevel.
                            if (oulLevelEnd != 99 && oulLevelEnd < groupLevel) {
                                gliTmp.Group = gliTmp.Text;
                            }
                        }

                        groupedListItemList.Add(gliTmp);
                        #endregion
                    }//--foreach

                    tmpDDL.DataSource = groupedListItemList;
                    tmpDDL.DataTextField = "Text";
                    tmpDDL.DataValueField = "Value";
                    tmpDDL.DataBind();


                    if (!string.IsNullOrWhiteSpace(defText) && !string.IsNullOrWhiteSpace(defValue))
                        if (tmpDDL.Items.FindByValue(defValue) == null)
                            tmpDDL.Items.Add(new ListItem(defText, defValue));
                }//--if
            } catch (Exception) {
                throw;
            }
        }//--func
    }
}

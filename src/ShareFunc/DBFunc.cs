/*
 * Moves data between ADO.NET tables, model objects and SQL text. ToIList and ToMixIList map each
 * DataRow to a new object by reflection, matching columns to property names. ToIList matches names
 * directly; ToMixIList fills nested member objects from prefixed columns. ModelToDT goes the other
 * way. DataTableToDB sends each table of a DataSet through GetInsertSQL, GetUpdateSQL or
 * GetDeleteSQL, which write literal T-SQL with QuoteName and ToSqlLiteral, and passes the joined
 * script to DBManager.SqlQuery. BulkCopy loads a DataSet in one transaction, GetOLEDBConnStr opens
 * an Excel file, and the log methods append formatted SQL to the file named by the SQLLogFile
 * setting through WriteFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace ShareFunc
{
    /// <summary>
    /// DBFunc 的摘要描述
    /// </summary>
    public static class DBFunc
    {
        /// <summary>
        /// 將DataTable轉成List（自訂型別）
        /// </summary>
        /// <typeparam name="T">自訂型別</typeparam>
        /// <param name="table">DataTable</param>
        /// <returns>自訂型別List</returns>
        public static IList<T> ToIList<T>(this DataTable table) where T : new()
        {
            // The property list is read once per call and reused for every row, so reflection cost
            // does not grow with the row count.
            IList<PropertyInfo> properties = typeof(T).GetProperties().ToList();
            IList<T> result = new List<T>();

            T item;
            foreach (DataRow row in table.Rows)
            {
                // Each row gets its own fresh object from MappingItem, so no values carry over
                // between rows; an empty table gives an empty list.
                item = MappingItem<T>(row, properties);
                result.Add(item);
            }

            return result;
        }

        private static T MappingItem<T>(DataRow row, IList<PropertyInfo> properties) where T : new()
        {
            // For a reference type, default(T) is null, so a new instance is built; for a value
            // type, default(T) itself is the starting value.
            T item = default(T) == null ? new T() : default(T);
            double douValue;
            decimal decValue;

            foreach (var property in properties)
            {
                // Properties with no matching column are skipped and keep their initial values;
                // column lookup uses the DataTable's name comparison, not reflection.
                if (row.Table.Columns.Contains(property.Name))
                {
                    var dataType = property.PropertyType;
                    // Every value is turned into text first, and DBNull becomes "", so a NULL
                    // column reaches the numeric branches below as an empty string.
                    var dataValue = row[property.Name].ToString();

                    if (dataType == typeof(DateTime))
                        property.SetValue(item, DBConvert.ToDate(dataValue), null);
                    //由於Decimal,int可能為Null值所以特別轉換
                    else if (dataType == typeof(decimal))
                    {
                        decValue = new decimal(0);
                        // TryParse sets the out value to 0 when parsing fails, so NULL, blank or
                        // non-numeric text all end up as 0 rather than throwing; for example, ""
                        // gives 0 and "12.5" gives 12.5.
                        decimal.TryParse(dataValue, out decValue);
                        property.SetValue(item, decValue, null);
                    }
                    else if (dataType == typeof(double))
                    {
                        douValue = 0;
                        double.TryParse(dataValue, out douValue);
                        property.SetValue(item, douValue, null);
                    }
                    else if (dataType == typeof(short))
                    {
                        short shoValue = 0;
                        short.TryParse(dataValue, out shoValue);
                        property.SetValue(item, shoValue, null);
                    }
                    else if (dataType == typeof(int))
                    {
                        int intValue = 0;
                        int.TryParse(dataValue, out intValue);
                        property.SetValue(item, intValue, null);
                    }
                    else
                    {
                        // This branch covers nullable and all other types; a DBNull column is
                        // skipped, so a nullable property stays null.
                        if (row[property.Name] != System.DBNull.Value)
                        {
                            //若型別為可為null值型別
                            Type underlyingType = Nullable.GetUnderlyingType(dataType);
                            // GetUnderlyingType returns null for non-nullable types, which is how
                            // the two paths are told apart; for an int? property, it returns int.
                            if (underlyingType != null)
                            {
                                // The text is converted to the underlying type and boxed, which
                                // SetValue accepts for the nullable property; for example, "42"
                                // for an int? property gives 42.
                                var changeValue = Convert.ChangeType(dataValue, underlyingType);
                                property.SetValue(item, changeValue, null);
                            }
                            else
                            {
                                // A string or object property takes the text as is; any other type
                                // is parsed by its TypeConverter, for example "True" for a bool.
                                // Text the converter cannot parse makes it throw.
                                property.SetValue(item, dataType.IsInstanceOfType(dataValue) ? dataValue : TypeDescriptor.GetConverter(dataType).ConvertFromString(dataValue), null);
                            }
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// 將DataTable轉成List（自訂型別）
        /// 可針對多個Table Join後再做ToList
        /// </summary>
        /// <typeparam name="T">Model</typeparam>
        /// <param name="table">DataTable</param>
        /// <returns>IList自訂型別</returns>
        public static IList<T> ToMixIList<T>(this DataTable table) where T : new()
        {
            // Every property of T is treated as a nested member object to fill, not as a scalar
            // column; this lets one row of a join fill several models.
            var properties = typeof(T).GetProperties().ToList();
            IList<T> result = new List<T>();

            foreach (DataRow row in table.Rows)
            {
                // Unlike MappingItem, this always uses new T(), so T is expected to be a class
                // with a parameterless constructor.
                var item = new T();

                foreach (var property in properties)
                {
                    var memberType = property.PropertyType;

                    //Member名稱
                    string memberName = property.Name;

                    // The member's own properties are the targets; Activator.CreateInstance below
                    // requires the member type to have a public parameterless constructor.
                    var memberProperties = memberType.GetProperties().ToList();

                    //建立會員資料
                    object memberObj = Activator.CreateInstance(memberType);

                    // The member property name must contain an underscore, or indexing [1] throws.
                    // The text between the first and second underscore is the column prefix: a
                    // property named "M_Order" gives the prefix "Order".
                    string memberPrefix = memberName.Split('_')[1];

                    foreach (var memberProperty in memberProperties)
                    {
                        // Columns are named prefix_property; for example, the Id field of the
                        // "M_Order" member is read from column "Order_Id".
                        string columnName = memberPrefix + '_' + memberProperty.Name;

                        //判斷此SQL是否有查詢
                        if (row.Table.Columns.Contains(columnName))
                        {
                            var dataType = memberProperty.PropertyType;
                            var dataValue = row[columnName].ToString();

                            if (dataType == typeof(DateTime))
                                memberProperty.SetValue(memberObj, DBConvert.ToDate(dataValue), null);
                            //由於Decimal,int可能為Null值所以特別轉換
                            else if (dataType == typeof(decimal) || dataType == typeof(Nullable<decimal>))
                            {
                                // Nullable numeric types share this path, so a NULL or unparsable
                                // value becomes 0 rather than null for decimal?, double?, short?
                                // and int?.
                                decimal decValue = new decimal(0);
                                decimal.TryParse(dataValue, out decValue);
                                memberProperty.SetValue(memberObj, decValue, null);
                            }
                            else if (dataType == typeof(double) || dataType == typeof(Nullable<double>))
                            {
                                double douValue = 0;
                                double.TryParse(dataValue, out douValue);
                                memberProperty.SetValue(memberObj, douValue, null);
                            }
                            else if (dataType == typeof(short) || dataType == typeof(Nullable<short>))
                            {
                                short shoValue = 0;
                                short.TryParse(dataValue, out shoValue);
                                memberProperty.SetValue(memberObj, shoValue, null);
                            }
                            else if (dataType == typeof(int) || dataType == typeof(Nullable<int>))
                            {
                                int intValue = 0;
                                int.TryParse(dataValue, out intValue);
                                memberProperty.SetValue(memberObj, intValue, null);
                            }
                            else
                            {
                                // Only types outside the listed numeric types reach here; DBNull
                                // leaves the member property at its constructed value.
                                if (row[columnName] != System.DBNull.Value)
                                {
                                    //若型別為可為null值型別
                                    Type underlyingType = Nullable.GetUnderlyingType(dataType);
                                    if (underlyingType != null)
                                    {
                                        var changeValue = Convert.ChangeType(dataValue, underlyingType);
                                        memberProperty.SetValue(memberObj, changeValue, null);
                                    }
                                    else
                                    {
                                        memberProperty.SetValue(memberObj, dataType.IsInstanceOfType(dataValue) ? dataValue : TypeDescriptor.GetConverter(dataType).ConvertFromString(dataValue), null);
                                    }
                                }
                            }
                        }
                    }

                    //Member賦值
                    property.SetValue(item, memberObj, null);

                }

                // Each member object is assigned even when none of its columns were present, in
                // which case it holds only constructor defaults.
                result.Add(item);
            }

            return result;
        }
        /// <summary>
        /// 將Model轉成DataTable
        /// </summary>
        /// <param name="Model">Linq Model</param>
        /// <returns></returns>
        public static DataTable ModelToDT<T>(this IEnumerable<T> Model)
        {
            //字段列表
            DataTable returnData = new DataTable();
            // Columns are built lazily from the first item, so an empty sequence gives a table
            // with no columns and no rows.
            PropertyInfo[] properties = null;//保存反射獲取的字段
            foreach (T t in Model)
            {
                if (properties == null)
                {
                    // The runtime type of the first item defines the schema, and later items are
                    // read with these same PropertyInfo objects, so all items should share that
                    // type.
                    properties = t.GetType().GetProperties();//反射獲取字段
                    foreach (PropertyInfo p in properties)
                    {
                        // DataColumn cannot hold a Nullable<T> type, so int? becomes an int column
                        // and nulls are stored as DBNull instead.
                        Type thisType = p.PropertyType;
                        //判斷是否為可以為空的列
                        if (thisType.IsGenericType && thisType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            thisType = thisType.GetGenericArguments()[0];

                        returnData.Columns.Add(p.Name, thisType);
                    }

                }
                DataRow newRow = returnData.NewRow(); //返回一個DataRow           
                foreach (PropertyInfo p in properties)
                {
                    // DataRow rejects a CLR null, so null property values are written as
                    // DBNull.Value.
                    newRow[p.Name] = (p.GetValue(t, null) ?? DBNull.Value);
                }
                returnData.Rows.Add(newRow);
            }
            return returnData;
        }

        /// <summary>
        /// 資料批次建立DML方法
        /// INSERT,Update,Delete
        /// </summary>
        /// <param name="tmpTableName">TableName</param>
        /// <param name="tmpInsertData">tmpInsertData</param>
        /// <returns>SQL</returns>
        public static string GetInsertSQL(string tmpTableName, DataTable tmpInsertData)
        {
            // Produces one INSERT per row, joined with ";" and newlines; an empty table returns
            // "". The table name is inserted as given, without brackets.
            string tmpSQL1 = "";
            foreach (DataRow tmpRow in tmpInsertData.Rows)
            {
                // Placeholders are swapped by plain Replace at the end, so the three tokens must
                // not occur in the table or column text.
                string tmpSQLSource1 = " \r\nINSERT INTO    {@replace_Table} \r\n(\r\n   {@replace_Columns}  \r\n)\r\nVALUES\r\n(\r\n   {@replace_Columns_value}  \r\n) ";

                string tmpColumns = "";
                string tmpValue = "";
                foreach (DataColumn tmpColumn in tmpInsertData.Columns)
                {
                    // Column names are bracket-quoted in table column order, so the value list
                    // built alongside keeps the same order.
                    tmpColumns = tmpColumns + QuoteName(tmpColumn.ColumnName) + ",";

                    string tmpSQLSource2 = "";
                    string tmpParas = "";

                    string tmpValue2 = tmpRow[tmpColumn].ToString();

                    // The string check comes before the null check, so a NULL in a string column
                    // is written as '' rather than Null; apostrophes are doubled, so O'Neil
                    // becomes 'O''Neil'.
                    if (tmpColumn.DataType == typeof(string))
                        tmpSQLSource2 = "'" + tmpValue2.Replace("'", "''") + "'" + Environment.NewLine;
                    else if (tmpRow.IsNull(tmpColumn))
                        tmpParas = "Null";
                    else if (tmpColumn.DataType == typeof(DateTime))
                        tmpSQLSource2 = "'" + Convert.ToDateTime(tmpRow[tmpColumn]).ToString("yyyy/MM/dd HH:mm:ss") + "'" + Environment.NewLine;
                    else if (tmpColumn.DataType == typeof(int) || tmpColumn.DataType == typeof(short) || tmpColumn.DataType == typeof(long))
                        tmpParas = DBConvert.ToConvert<long>(tmpValue2, 0).ToString();
                    else if (tmpColumn.DataType == typeof(decimal))
                        tmpParas = DBConvert.ToConvert<decimal>(tmpValue2, 0).ToString();
                    else if (tmpColumn.DataType == typeof(double))
                        tmpParas = DBConvert.ToConvert<double>(tmpValue2, 0).ToString();
                    else
                        tmpParas = ToSqlLiteral(tmpRow[tmpColumn]);

                    // Only one of the two buffers is filled per column; when the quoted form is
                    // empty, the unquoted tmpParas text is used.
                    if (tmpSQLSource2 == "") tmpSQLSource2 = tmpParas + Environment.NewLine;
                    // A blank result would leave an empty slot in VALUES, so it is replaced with
                    // Null.
                    if (string.IsNullOrWhiteSpace(tmpSQLSource2)) tmpSQLSource2 = "Null";

                    tmpValue = tmpValue + tmpSQLSource2 + ",";
                }

                // Each column and value was followed by a comma, so removing the last comma
                // removes only the trailing one. For ([A],[B],) this gives ([A],[B]).
                if (tmpColumns.Length > 0) tmpColumns = tmpColumns.Remove(tmpColumns.LastIndexOf(','), 1);
                if (tmpValue.Length > 0) tmpValue = tmpValue.Remove(tmpValue.LastIndexOf(','), 1);


                // Example: table T, row Name="O'Neil", Age=30 gives INSERT INTO T ([Name],[Age])
                // VALUES ('O''Neil', 30), with line breaks after each value.
                tmpSQLSource1 = tmpSQLSource1.Replace("{@replace_Table}", tmpTableName).Replace("{@replace_Columns}", tmpColumns).Replace("{@replace_Columns_value}", tmpValue);

                tmpSQL1 = tmpSQL1 + tmpSQLSource1 + ";" + Environment.NewLine;
            }

            return tmpSQL1;
        }

        /// <summary>
        /// Produces one UPDATE per row. Columns named in tmpKey form the WHERE clause and all other
        /// columns form SET. tmpKey must not be null, because Contains is called on it for every
        /// column.
        /// </summary>
        public static string GetUpdateSQL(string tmpTableName, DataTable tmpUpdateData, List<string> tmpKey)
        {
            string tmpSQL1 = "";
            foreach (DataRow tmpRow in tmpUpdateData.Rows)
            {
                // "where 1= 1" lets every key clause start with AND, no matter how many keys there
                // are.
                string tmpSQLSource1 = " \r\nUpdate    {@replace_Table} \r\nset\r\n   {@replace_UpdateData}\r\nwhere  1= 1\r\n {@where}  ;";
                string tmpSetTemplate = " {@column} = {@column_value}";
                string tmpWhereTemplate = "AND {@column} = {@column_value}";

                string tmpWhereSource = "";
                string tmpSetSource = "";

                foreach (DataColumn tmpColumn in tmpUpdateData.Columns)
                {
                    // The match is an exact, case-sensitive string comparison against ColumnName.
                    if (tmpKey.Contains(tmpColumn.ColumnName))
                    {
                        string tmpClause = "";

                        string tmpValue = tmpRow[tmpColumn].ToString();
                        // Key values are quoted like SET values, but a NULL DateTime or another
                        // type falls to ToSqlLiteral, which renders DBNull as Null.
                        if (tmpColumn.DataType == typeof(string))
                            tmpClause = tmpWhereTemplate.Replace("{@column}", QuoteName(tmpColumn.ColumnName)).Replace("{@column_value}", "'" + tmpValue.Replace("'", "''") + "'") + Environment.NewLine;
                        else if (tmpColumn.DataType == typeof(DateTime) && !tmpRow.IsNull(tmpColumn))
                            tmpClause = tmpWhereTemplate.Replace("{@column}", QuoteName(tmpColumn.ColumnName)).Replace("{@column_value}", "'" + Convert.ToDateTime(tmpRow[tmpColumn]).ToString("yyyy/MM/dd HH:mm:ss") + "'") + Environment.NewLine;
                        else
                            tmpClause = tmpWhereTemplate.Replace("{@column}", QuoteName(tmpColumn.ColumnName)).Replace("{@column_value}", ToSqlLiteral(tmpRow[tmpColumn])) + Environment.NewLine;

                        tmpWhereSource = tmpWhereSource + tmpClause + Environment.NewLine;
                    }
                    else
                    {
                        string tmpClause = "";
                        string tmpSQLSource2 = "";

                        string tmpValue = tmpRow[tmpColumn].ToString();

                        // SET values follow the same type order as GetInsertSQL, including '' for
                        // a NULL string column.
                        if (tmpColumn.DataType == typeof(string))
                            tmpSQLSource2 = "'" + tmpValue.Replace("'", "''") + "'";
                        else if (tmpRow.IsNull(tmpColumn))
                            tmpSQLSource2 = "Null";
                        else if (tmpColumn.DataType == typeof(DateTime))
                            tmpSQLSource2 = "'" + Convert.ToDateTime(tmpRow[tmpColumn]).ToString("yyyy/MM/dd HH:mm:ss") + "'";
                        else if (tmpColumn.DataType == typeof(int) || tmpColumn.DataType == typeof(short) || tmpColumn.DataType == typeof(long))
                            tmpSQLSource2 = DBConvert.ToConvert<long>(tmpValue, 0).ToString();
                        else if (tmpColumn.DataType == typeof(decimal))
                            tmpSQLSource2 = DBConvert.ToConvert<decimal>(tmpValue, 0).ToString();
                        else if (tmpColumn.DataType == typeof(double))
                            tmpSQLSource2 = DBConvert.ToConvert<double>(tmpValue, 0).ToString();
                        else
                            tmpSQLSource2 = ToSqlLiteral(tmpRow[tmpColumn]);


                        tmpClause = tmpSetTemplate.Replace("{@column}", QuoteName(tmpColumn.ColumnName)).Replace("{@column_value}", tmpSQLSource2) + Environment.NewLine;

                        // Each SET entry ends with a comma, which is trimmed after the loop.
                        tmpSetSource = tmpSetSource + tmpClause + ",";
                    }
                }

                // A table whose columns are all keys leaves tmpSetSource empty, so this trim is
                // skipped.
                if (tmpSetSource.Length > 0) tmpSetSource = tmpSetSource.Remove(tmpSetSource.LastIndexOf(','), 1);
                // Checked per row, after the row is built; it throws when no column of the table
                // is in tmpKey. An empty table never reaches it.
                if (tmpWhereSource == "") throw new ArgumentException("tmpKey 沒有對應的欄位", "tmpKey");

                tmpSQLSource1 = tmpSQLSource1.Replace("{@replace_Table}", tmpTableName).Replace("{@replace_UpdateData}", tmpSetSource).Replace("{@where}", tmpWhereSource);

                // Example: key Id=5 and Name="A" give Update T set [Name] = 'A' where 1= 1 AND
                // [Id] = 5.
                tmpSQL1 = tmpSQL1 + tmpSQLSource1 + ";" + Environment.NewLine;
            }



            return tmpSQL1;
        }

        /// <summary>
        /// Produces one DELETE per row, built only from the key columns in tmpKey; all other
        /// columns are ignored. tmpKey must not be null.
        /// </summary>
        public static string GetDeleteSQL(string tmpTableName, DataTable tmpDeleteData, List<string> tmpKey)
        {
            string tmpSQL1 = "";
            foreach (DataRow tmpRow in tmpDeleteData.Rows)
            {
                // T-SQL accepts DELETE without FROM, so "Delete T" deletes from table T.
                string tmpSQLSource1 = " \r\nDelete    {@replace_Table} \r\nwhere  1= 1\r\n {@where}  ;";
                string tmpWhereTemplate = "AND {@column} = {@column_value}";

                string tmpWhereSource = "";

                foreach (DataColumn tmpColumn in tmpDeleteData.Columns)
                {
                    if (tmpKey.Contains(tmpColumn.ColumnName))
                    {
                        string tmpClause = "";
                        string tmpSQLSource2 = "";

                        string tmpValue = tmpRow[tmpColumn].ToString();

                        // Key values use the same type order as the INSERT and UPDATE builders.
                        if (tmpColumn.DataType == typeof(string))
                            tmpSQLSource2 = "'" + tmpValue.Replace("'", "''") + "'";
                        else if (tmpRow.IsNull(tmpColumn))
                            tmpSQLSource2 = "Null";
                        else if (tmpColumn.DataType == typeof(DateTime))
                            tmpSQLSource2 = "'" + Convert.ToDateTime(tmpRow[tmpColumn]).ToString("yyyy/MM/dd HH:mm:ss") + "'";
                        else if (tmpColumn.DataType == typeof(int) || tmpColumn.DataType == typeof(short) || tmpColumn.DataType == typeof(long))
                            tmpSQLSource2 = DBConvert.ToConvert<long>(tmpValue, 0).ToString();
                        else if (tmpColumn.DataType == typeof(decimal))
                            tmpSQLSource2 = DBConvert.ToConvert<decimal>(tmpValue, 0).ToString();
                        else if (tmpColumn.DataType == typeof(double))
                            tmpSQLSource2 = DBConvert.ToConvert<double>(tmpValue, 0).ToString();
                        else
                            tmpSQLSource2 = ToSqlLiteral(tmpRow[tmpColumn]);

                        tmpClause = tmpWhereTemplate.Replace("{@column}", QuoteName(tmpColumn.ColumnName)).Replace("{@column_value}", tmpSQLSource2) + Environment.NewLine;

                        tmpWhereSource = tmpWhereSource + tmpClause + Environment.NewLine;
                    }
                }

                // Without this check, a table with no key columns would produce "where 1= 1" and
                // match every row.
                if (tmpWhereSource == "") throw new ArgumentException("tmpKey 沒有對應的欄位", "tmpKey");
                // Example: key Id=7 gives Delete T where 1= 1 AND [Id] = 7.
                tmpSQLSource1 = tmpSQLSource1.Replace("{@replace_Table}", tmpTableName).Replace("{@where}", tmpWhereSource);

                tmpSQL1 = tmpSQL1 + tmpSQLSource1 + ";" + Environment.NewLine;
            }



            return tmpSQL1;
        }

        /// <summary>
        /// Wraps an identifier in brackets and doubles any closing bracket inside it, so "a]b"
        /// becomes "[a]]b]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Fallback literal writer for types the builders do not handle themselves.
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            if (value == null || value == DBNull.Value) return "Null";
            // Invariant culture keeps the decimal point as "." no matter which server culture is
            // in use.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            // Whitespace-only text is also treated as NULL, so a value such as a single space
            // becomes Null rather than ' '.
            if (string.IsNullOrWhiteSpace(text)) return "Null";

            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Boolean:
                    // bool maps to 1 or 0 to fit a SQL Server bit column.
                    return (bool)value ? "1" : "0";
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Numeric types are written unquoted in their invariant form; for example,
                    // 1.5m gives 1.5.
                    return text;
                default:
                    // Every other type, such as char, Guid or DateTime, is quoted with apostrophes
                    // doubled.
                    return "'" + text.Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// 產生Excel SqlConnectionStr
        /// </summary>
        /// <param name="strFullFilePath">Excel Path</param>
        /// <returns></returns>
        public static OleDbConnection GetOLEDBConnStr(string strFullFilePath)
        {//Excel版本判別
            // Each attempt replaces oConn, and the first Open that succeeds ends the chain. The
            // returned connection is already open, so the caller must close it.
            OleDbConnection oConn = null;
            OleDbConnectionStringBuilder xlsbuilder = new OleDbConnectionStringBuilder();
            xlsbuilder.DataSource = strFullFilePath;

            try
            {
                xlsbuilder.Provider = "Microsoft.Ace.OLEDB.12.0";
                // HDR=No makes the first sheet row data rather than column names. IMEX=1 reads
                // mixed-type columns as text.
                xlsbuilder["Extended Properties"] = "Excel 12.0; HDR=No; IMEX=1";

                oConn = new OleDbConnection(xlsbuilder.ConnectionString);
                oConn.Open();
            }
            catch
            {
                try
                {
                    // Reached only if the ACE 12.0 provider failed to open the file.
                    xlsbuilder.Provider = "Microsoft.Ace.OLEDB.14.0";
                    xlsbuilder["Extended Properties"] = "Excel 12.0; HDR=No; IMEX=1";

                    oConn = new OleDbConnection(xlsbuilder.ConnectionString);
                    oConn.Open();
                }
                catch
                {
                    try
                    {
                        // The Jet 4.0 provider with "Excel 8.0" covers the older .xls format.
                        xlsbuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                        xlsbuilder["Extended Properties"] = "Excel 8.0; HDR=No; IMEX=1";

                        oConn = new OleDbConnection(xlsbuilder.ConnectionString);
                        oConn.Open();
                    }
                    catch
                    {
                        // This last attempt is not wrapped, so if it fails, its exception goes to
                        // the caller.
                        xlsbuilder.Provider = "Microsoft.Ace.OLEDB.12.0";
                        xlsbuilder["Extended Properties"] = "Excel 14.0; HDR=No; IMEX=1";

                        oConn = new OleDbConnection(xlsbuilder.ConnectionString);
                        oConn.Open();
                    }
                }
            }

            return oConn;
        }

        /// <summary>
        /// 寫入Log
        /// </summary>
        /// <param name="pContent">pContent</param>
        private static void WriteFile(string pContent)
        {
            // An empty or missing SQLLogFile setting turns off all SQL and Linq logging, because
            // nothing is written.
            var SQLLogFile = System.Configuration.ConfigurationManager.AppSettings["SQLLogFile"];
            if (!string.IsNullOrEmpty(SQLLogFile))
            {
                string FName = SQLLogFile;
                // In a web request, the setting is treated as a virtual path and mapped to disk;
                // otherwise it is used as a file path directly.
                if (HttpContext.Current != null) FName = HttpContext.Current.Server.MapPath(SQLLogFile);

                if (!string.IsNullOrEmpty(FName))
                {
                    if (File.Exists(FName))
                    {
                        FileInfo fileinfo = new FileInfo(FName);
                        // When the file exceeds 5,120,000 bytes it is deleted, so the next append
                        // starts a new file instead of growing it.
                        if (fileinfo.Length > 5120000) fileinfo.Delete();
                    }
                    // AppendAllText creates the file when it does not exist, which includes right
                    // after the delete above.
                    File.AppendAllText(FName, pContent);
                }
            }
        }

        /// <summary>
        /// 資料表批次寫入方法
        /// </summary>
        /// <param name="tmpConnectionTxt">tmpConnectionTxt</param>
        /// <param name="tmpDataSet">tmpDataSet</param>
        /// <returns>bool</returns>
        public static bool BulkCopy(string tmpConnectionTxt, DataSet tmpDataSet)
        {
            // Every table in the DataSet is copied inside one transaction, so either all of them
            // are committed or none are.
            SqlTransaction tmpDbTran = null;
            SqlConnection tmpDbConn = new SqlConnection(tmpConnectionTxt);
            try
            {
                tmpDbConn.Open();
                tmpDbTran = tmpDbConn.BeginTransaction();
                // The bulk copy is bound to the same transaction, so its writes are part of the
                // Commit and Rollback below.
                SqlBulkCopy tmpSqlCopy = new SqlBulkCopy(tmpDbConn, SqlBulkCopyOptions.Default, tmpDbTran);
                // Rows go to the server in batches of 1000, each batch must finish within 60
                // seconds, and the event handler is raised every 10000 rows.
                tmpSqlCopy.BatchSize = 1000;
                tmpSqlCopy.BulkCopyTimeout = 60;
                tmpSqlCopy.NotifyAfter = 10000;
                tmpSqlCopy.SqlRowsCopied += OnSqlRowsCopied;

                foreach (DataTable dt in tmpDataSet.Tables)
                {
                    // Each DataTable's TableName is used as the destination table name, so it must
                    // match an existing server table.
                    tmpSqlCopy.DestinationTableName = dt.TableName;
                    // Mappings are cleared for each table so that columns from the previous table
                    // are not carried over; source and destination columns are matched by the same
                    // name.
                    tmpSqlCopy.ColumnMappings.Clear();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        tmpSqlCopy.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                    }
                    tmpSqlCopy.WriteToServer(dt);
                }
                tmpDbTran.Commit();
                // The method returns true on success and otherwise throws, so false is never
                // returned.
                return true;
            }
            catch (Exception e)
            {
                // Rollback runs only after a transaction exists; the new exception keeps the
                // original message text but not the original exception.
                if (tmpDbTran != null) tmpDbTran.Rollback();
                throw new Exception("DB error !! (" + e.Message + ")");
            }
            finally
            {
                // Runs on both success and failure, so the connection is closed after the commit
                // or the rethrow.
                tmpDbConn.Close();
            }
        }

        private static void OnSqlRowsCopied(object sender, SqlRowsCopiedEventArgs e)
        {
        }
        /// <summary>
        /// 將DataTable轉成新增,修改,刪除SQL
        /// </summary>
        /// <param name="tmpDataSet">DataSet</param>
        /// <param name="SQLKind">類型 1=insert,2 = update,3 = delete</param>
        public static void DataTableToDB(DataSet tmpDataSet, int SQLKind, List<string> tmpKey = null)
        {
            string tmpSQL = "";

            foreach (DataTable dt in tmpDataSet.Tables)
            {
                switch (SQLKind)
                {
                    case 1:
                        // Each table's TableName becomes the target table of its statements.
                        tmpSQL = tmpSQL + GetInsertSQL(dt.TableName, dt);
                        break;
                    case 2:
                        tmpSQL = tmpSQL + GetUpdateSQL(dt.TableName, dt, tmpKey);
                        break;
                    case 3:
                        tmpSQL = tmpSQL + GetDeleteSQL(dt.TableName, dt, tmpKey);
                        break;


                }

                // A blank line separates the statements of each table in the combined script.
                tmpSQL = tmpSQL + Environment.NewLine;

            }
            // All tables are sent together in one script to DBManager.SqlQuery.
            DBManager.SqlQuery(tmpSQL);

        }

        #region 寫入SQL, Linq LOG

        /// <summary>
        /// 將程式宣告寫入DB宣告
        /// </summary>
        /// <param name="tmpArgs"></param>
        /// <returns></returns>
        private static string GetSqlParasDeclare(SqlParameter[] tmpArgs)
        {
            // Turns parameters into DECLARE and SET lines so that a logged query can be rerun by
            // hand.
            if (tmpArgs == null)
                throw new ArgumentNullException("tmpArgs");

            StringBuilder result = new StringBuilder();

            foreach (var arg in tmpArgs)
            {
                var _name = arg.ParameterName;
                var _dataType = arg.SqlDbType;
                var _value = arg.Value;

                // NVARCHAR(1000) is the default declared type for any SqlDbType not handled below.
                string _newDataType = "NVARCHAR(1000)";

                #region 數字類型

                // Int and SmallInt are both declared as INT.
                if (_dataType == SqlDbType.Int || _dataType == SqlDbType.SmallInt)
                {
                    if (_value == null)
                        _value = "NULL";

                    _newDataType = "INT";

                }
                else if (_dataType == SqlDbType.SmallMoney
                    || _dataType == SqlDbType.Float
                    || _dataType == SqlDbType.Decimal
                    || _dataType == SqlDbType.BigInt)
                {

                    if (_value == null)
                        _value = "NULL";

                    // SmallMoney, Float, Decimal and BigInt are all declared as MONEY, a fixed
                    // four-decimal type.
                    _newDataType = "MONEY";
                }

                #endregion

                #region 日期類型
                else if (_dataType == SqlDbType.Date
                    || _dataType == SqlDbType.SmallDateTime
                    || _dataType == SqlDbType.DateTime
                    || _dataType == SqlDbType.DateTime2)
                {
                    if (_value == null)
                    {
                        _value = "NULL";
                    }
                    else
                    {
                        DateTime dtValue;
                        // A value that does not parse leaves dtValue at DateTime.MinValue, which
                        // prints as '0001/01/01 00:00:00.000'.
                        DateTime.TryParse(_value.ToString(), out dtValue);
                        _value = string.Format("'{0}'", dtValue.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                    }
                }

                #endregion

                #region 字串類型
                else
                {
                    if (_value == null)
                    {
                        _value = "NULL";
                    }
                    else
                    {
                        _newDataType = "NVARCHAR(1000)";
                        // String-like values get an N prefix so that Unicode text keeps its
                        // characters in the script.
                        _value = string.Format("N'{0}'", _value);
                    }
                }
                #endregion

                // The name gets "@" added in front; for example, Id with value 5 gives "DECLARE
                // @Id AS INT" and "SET @Id = 5".
                result.AppendLine(string.Format("DECLARE @{0} AS {1}", _name, _newDataType));
                result.AppendLine(string.Format("SET @{0} = {1}", _name, _value));

            }
            return result.ToString();
        }

        /// <summary>
        /// 遮蔽連線字串中的密碼
        /// </summary>
        /// <param name="ConnStr">ConnStr</param>
        /// <returns>遮蔽後的連線字串</returns>
        private static string MaskConnStr(string ConnStr)
        {
            // A null or empty string is returned unchanged.
            if (string.IsNullOrEmpty(ConnStr)) return ConnStr;
            try
            {
                // DbConnectionStringBuilder parses the string into key/value pairs and compares
                // keys case-insensitively, so "password=" and "PWD=" are also matched.
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = ConnStr;
                // Both common password key spellings are replaced with **** before the string is
                // rebuilt.
                foreach (string key in new[] { "Password", "Pwd" })
                    if (builder.ContainsKey(key)) builder[key] = "****";
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                // A string that cannot be parsed is replaced completely, so no part of it goes
                // into the log.
                return "****";
            }
        }

        /// <summary>
        /// 寫入SQL LOG
        /// </summary>
        /// <param name="tmpSql">Sql</param>
        /// <param name="tmpArgs">tmpArgs</param>
        /// <param name="ConnStr">ConnStr</param>
        public static void WriteSqlLog(this string tmpSql, SqlParameter[] tmpArgs, string ConnStr)
        {
            // The log entry contains the time, the masked connection string, a separator, any
            // parameter declarations, the SQL, a separator and two blank lines.
            StringBuilder logData = new StringBuilder();
            logData.AppendLine(string.Format("-- 執行時間：{0} ", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")));
            logData.AppendLine(string.Format("-- 連線字串：{0} ", MaskConnStr(ConnStr)));
            logData.AppendLine("--==============================================================================================================================--");

            // A null tmpArgs means the query had no parameters, so no declarations are written.
            if (tmpArgs != null)
                logData.AppendLine(GetSqlParasDeclare(tmpArgs));
            logData.AppendLine();
            logData.AppendLine(tmpSql);
            logData.AppendLine("--==============================================================================================================================--");
            logData.AppendLine();
            logData.AppendLine();

            // WriteFile does nothing when SQLLogFile is not set, even though the entry has already
            // been built here.
            WriteFile(logData.ToString());
        }

        /// <summary>
        /// 將程式宣告寫入DB宣告
        /// </summary>
        /// <param name="xDataModel"></param>
        /// <returns></returns>
        private static string GetLinqParasDeclare(dynamic xDataModel)
        {
            // pDataModel is dynamic, so Parameters, Name, ParameterType and Value are looked up at
            // runtime; a missing member throws at runtime instead of failing to compile.
            if (xDataModel == null)
                throw new ArgumentNullException("xDataModel");

            StringBuilder result = new StringBuilder();


            //取出本身 SQLDbContext 底下的所有參數
            foreach (dynamic paras in xDataModel.Parameters)
            {
                var _name = paras.Name;
                var _dataType = paras.ParameterType;
                var _value = paras.Value;

                string _newDataType = "NVARCHAR(1000)";

                #region 數字類型

                // The type checks cover only int, decimal and DateTime, each with its nullable
                // form; any other type, including long and double, is declared as NVARCHAR(1000).
                if (_dataType == typeof(Int32?) || _dataType == typeof(Int32))
                {
                    if (_value == null)
                        _value = "NULL";

                    _newDataType = "INT";

                }
                else if (_dataType == typeof(decimal?) || _dataType == typeof(decimal))
                {

                    if (_value == null)
                        _value = "NULL";

                    _newDataType = "MONEY";
                }

                #endregion

                #region 日期類型
                else if (_dataType == typeof(DateTime?) || _dataType == typeof(DateTime))
                {
                    if (_value == null)
                    {
                        _value = "NULL";
                    }
                    else
                    {
                        DateTime dtValue;
                        DateTime.TryParse(_value.ToString(), out dtValue);
                        _value = string.Format("'{0}'", dtValue.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                    }
                }

                #endregion

                #region 字串類型
                else
                {
                    if (_value == null)
                    {
                        _value = "NULL";
                    }
                    else
                    {
                        _newDataType = "NVARCHAR(1000)";
                        _value = string.Format("N'{0}'", _value);
                    }
                }
                #endregion

                // Unlike GetSqlParasDeclare, no "@" is added, so the parameter Name is written as
                // it is stored.
                result.AppendLine(string.Format("DECLARE {0} AS {1}", _name, _newDataType));
                result.AppendLine(string.Format("SET {0} = {1}", _name, _value));

            }
            return result.ToString();
        }

        /// <summary>
        /// 寫入Linq LOG
        /// </summary>
        /// <param name="pSql">pSql</param>
        /// <param name="pDataModel">pDataModel</param>
        public static void WriteLinqLog(this string pSql, dynamic pDataModel)
        {
            // The "database" line of the Linq log shows the container name read from
            // pDataModel.Context, not a connection string.
            string ConnStr = pDataModel.Context.DefaultContainerName;

            StringBuilder logData = new StringBuilder();

            logData.AppendLine(string.Format("-- 執行時間：{0} ", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")));
            logData.AppendLine(string.Format("-- 連線資料庫：{0} ", ConnStr));
            logData.AppendLine("--==============================================================================================================================--");

            if (pDataModel != null)
                logData.AppendLine(GetLinqParasDeclare(pDataModel));

            logData.AppendLine();
            logData.AppendLine(pSql);
            logData.AppendLine("--==============================================================================================================================--");
            logData.AppendLine();
            logData.AppendLine();

            // This shares the SQL log file and the size limit set in WriteFile.
            WriteFile(logData.ToString());
        }
        #endregion
    }
}

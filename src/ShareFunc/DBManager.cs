/*
 * Static helpers run SQL Server commands through ADO.NET. Each call opens a new connection, runs
 * one command and closes the connection in a finally block. The connection string is built on
 * first use and then cached in a static field shared by every caller. If DBIP, DBName, DBUser and
 * DBPassword are all non-blank, it comes from those four values; otherwise it comes from the
 * "SqlDbConnStr" entry in the application config. SqlQuery fills and returns a DataTable, and
 * SqlExecute returns the count from ExecuteNonQuery. The overloads that take a Parameter list copy
 * each entry onto the command as a SqlParameter.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace ShareFunc {
    public class DBManager {

        /// <summary>
        /// Once this field is non-blank, the getter returns it as is, so changing DBIP, DBName,
        /// DBUser or DBPassword later has no effect until the cache is cleared through the setter.
        /// </summary>
        private static string _connStr;
        public static string ConnectionString {
            get {
                if (string.IsNullOrWhiteSpace(_connStr)) {
                    // All four values must be non-blank. For example, if DBIP and DBName are set
                    // but DBUser is blank, the config entry is used and the two values that were
                    // set are ignored.
                    if (!string.IsNullOrWhiteSpace(_dbIP) && !string.IsNullOrWhiteSpace(_dbName) && !string.IsNullOrWhiteSpace(_dbUser) && !string.IsNullOrWhiteSpace(_dbPassWord)) {
                        SqlConnectionStringBuilder sqlCsb = new SqlConnectionStringBuilder() {
                            DataSource = _dbIP,
                            InitialCatalog = _dbName,
                            UserID = _dbUser,
                            Password = _dbPassWord
                        };
                        _connStr = sqlCsb.ConnectionString;
                    } else {
                        _connStr = ConfigurationManager.ConnectionStrings["SqlDbConnStr"].ToString();
                    }
                }
                return _connStr;
            }
            // Setting null or whitespace empties the cache, so the next read rebuilds it. Any
            // other value is used exactly as given.
            set {
                _connStr = value;
            }
        }


        /// <summary>
        /// This field and the three below are read only when the ConnectionString getter rebuilds
        /// its cache.
        /// </summary>
        private static string _dbIP;
        public static string DBIP {
            get {
                return _dbIP;
            }
            set {
                _dbIP = value;
            }
        }

        private static string _dbName;
        public static string DBName {
            get {
                return _dbName;
            }
            set {
                _dbName = value;
            }
        }

        private static string _dbUser;
        public static string DBUser {
            get {
                return _dbUser;
            }
            set {
                _dbUser = value;
            }
        }

        private static string _dbPassWord;
        public static string DBPassword {
            get {
                return _dbPassWord;
            }
            set {
                _dbPassWord = value;
            }
        }

        /// <summary>
        /// 查詢基本
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static DataTable SqlQuery(string SQL) {
            // The connection is created before the try, so a malformed connection string throws
            // here and the finally block never runs.
            SqlConnection conn = new SqlConnection(ConnectionString);
            SqlDataAdapter adpt = null;
            DataTable ReturnValue = new DataTable();

            try {
                conn.Open();

                // create SqlDataAdapter pass sql and connection
                adpt = new SqlDataAdapter(SQL, conn);
                // Fill leaves an already open connection open, so the finally block is what closes
                // it.
                adpt.Fill(ReturnValue);

                return ReturnValue;
            } catch (SqlException SqlEx) {
                throw SqlEx;
            } finally {
                conn.Close();
                // adpt is still null when Open fails, hence the check before disposing it.
                if (adpt != null) adpt.Dispose();
                conn.Dispose();
                adpt = null;
                conn = null;
            }
        }

        /// <summary>
        /// Works like SqlQuery(string) but sends values as parameters. An empty list runs the SQL
        /// with no parameters. A null list throws when Count is read after the connection opens,
        /// and the finally block still closes the connection.
        /// </summary>
        public static DataTable SqlQuery(string SQL, List<Parameter> parameterList) {
            SqlConnection conn = null;
            SqlCommand cmd = null;
            SqlDataAdapter adpt = null;
            DataTable ReturnValue = null;

            try {
                // The connection is created inside the try, so a failure here also reaches the
                // null-checked cleanup.
                conn = new SqlConnection(ConnectionString);
                conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandText = SQL;

                // Each entry's name must match a placeholder in SQL, e.g. "@id" for "WHERE id =
                // @id". The value is assigned after construction, so ParameterValue is what gets
                // sent.
                for (int idx = 0; idx < parameterList.Count; idx++) {
                    SqlParameter p1 = new SqlParameter(parameterList[idx].ParameterNmae, parameterList[idx].ParameterDbType);
                    p1.Value = parameterList[idx].ParameterValue;
                    cmd.Parameters.Add(p1);
                }


                // Building the adapter from the command rather than from the SQL text keeps the
                // added parameters attached when Fill runs.
                adpt = new SqlDataAdapter(cmd);

                ReturnValue = new DataTable();
                adpt.Fill(ReturnValue);

                return ReturnValue;
            } catch (SqlException SqlEx) {
                throw SqlEx;
            } finally {
                // Runs on success and on any exception. Each object is checked for null because
                // the try may stop before it is created.
                if (conn != null) conn.Close();
                if (cmd != null) cmd.Dispose();
                if (adpt != null) adpt.Dispose();
                if (conn != null) conn.Dispose();

                adpt = null;
                cmd = null;
                conn = null;
            }
        }

        /// <summary>
        /// 異動基本
        /// 成功 : return > 0;
        /// 失敗 : return = 0;
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static int SqlExecute(string SQL) {
            // Returns the ExecuteNonQuery count: the rows affected by INSERT, UPDATE or DELETE (0
            // when nothing matched), and -1 for other statements.
            SqlConnection conn = new SqlConnection(ConnectionString);
            SqlCommand cmd = null;

            try {
                conn.Open();
                cmd = new SqlCommand(SQL, conn);
                return cmd.ExecuteNonQuery();
            } catch (SqlException SqlEx) {
                throw SqlEx;
            } finally {
                conn.Close();
                if (cmd != null) cmd.Dispose();
                conn.Dispose();
                cmd = null;
                conn = null;
            }
        }

        /// <summary>
        /// 異動(有SqlParamete)
        /// 異動成功 return > 0 
        /// 異動失敗 return = 0 
        /// </summary>
        /// <param name="SQL"></param>
        /// <param name="parameterList"></param>
        /// <returns></returns>
        public static int SqlExecute(string SQL, List<Parameter> parameterList) {
            // Same parameter rules as the parameterized SqlQuery: each entry's name and value are
            // copied onto the command, and an empty list adds none.
            SqlConnection conn = null;
            SqlCommand cmd = null;

            try {
                conn = new SqlConnection(ConnectionString);
                conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandText = SQL;

                for (int idx = 0; idx < parameterList.Count; idx++) {
                    SqlParameter p1 = new SqlParameter(parameterList[idx].ParameterNmae, parameterList[idx].ParameterDbType);
                    p1.Value = parameterList[idx].ParameterValue;
                    cmd.Parameters.Add(p1);
                }

                return cmd.ExecuteNonQuery();
            } catch (SqlException SqlEx) {
                throw SqlEx;
            } finally {
                if (conn != null) conn.Close();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
                cmd = null;
                conn = null;
            }
        }

    }
}

/*
 * Holds one query parameter's name, DbType and value. DBManager's parameterized SqlQuery and
 * SqlExecute read the name and value into a SqlParameter.
 */
using System;
using System.Data;

namespace ShareFunc {
    public class Parameter {
        private string _ParameterNmae;
        public string ParameterNmae {
            get {
                return _ParameterNmae;
            }
            set {
                _ParameterNmae = value;
            }
        }

        private DbType _ParameterDbType;
        public DbType ParameterDbType {
            get {
                return _ParameterDbType;
            }
            set {
                _ParameterDbType = value;
            }
        }

        private object _ParameterValue;
        public object ParameterValue {
            get {
                return _ParameterValue;
            }
            set {
                _ParameterValue = value;
            }
        }

        /// <summary>
        /// Leaves ParameterValue null, so it must be set before use. ADO.NET sends SQL NULL only
        /// for DBNull.Value, not for a null object.
        /// </summary>
        public Parameter(string parameterNmae, DbType parameterDbType) {
            _ParameterNmae = parameterNmae;
            _ParameterDbType = parameterDbType;
        }

        public Parameter(string parameterNmae, DbType parameterDbType, Object parameterValue) {
            _ParameterNmae = parameterNmae;
            _ParameterDbType = parameterDbType;
            _ParameterValue = parameterValue;
        }
    }
}

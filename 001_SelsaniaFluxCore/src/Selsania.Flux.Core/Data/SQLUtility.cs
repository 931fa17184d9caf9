/*
 * Static helpers that build SqlParameter objects for input, output and input-output use. The
 * DBNull overloads turn a column value into a string, int, DateTime or bool, returning the given
 * default when the value is DBNull.Value.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selsania.Flux.Core.Data
{
	public class SQLUtility
	{
        public static SqlParameter ParameterInOut(string FieldName, SqlDbType type, int len, object val)
        {
            SqlParameter param = new SqlParameter(FieldName, type, len);
            // Text and NText parameters are created without a size; every other type gets the
            // given length.
            if(type == SqlDbType.NText || type == SqlDbType.Text)
                param = new SqlParameter(FieldName, type);
            else
                param = new SqlParameter(FieldName, type, len);
            param.Direction = ParameterDirection.InputOutput;
            param.Value = val;
            return param;
        }		

		public static SqlParameter ParameterIn(string FieldName, SqlDbType type, int len, object val)
		{
			SqlParameter param = null;
            if(type == SqlDbType.NText || type == SqlDbType.Text)
                param = new SqlParameter(FieldName, type);
            else
                param = new SqlParameter(FieldName, type, len);
			param.Value = val;
			return param;
		}
		
		public static SqlParameter ParameterOut(string FieldName, SqlDbType type, int len)
		{
			// No value is set; the caller reads Value after the command has executed.
			SqlParameter param = new SqlParameter(FieldName, type, len);
			param.Direction = ParameterDirection.Output;
			return param;
		}

		public static string DBNull(object field, string def)	
		{
			// Any value other than DBNull.Value is cast directly, so a non-string column throws
			// InvalidCastException.
			if(field == System.DBNull.Value) return def; else return (string)field;
		}

		public static int DBNull(object field, int def)	
		{
			if(field == System.DBNull.Value) return def; 
			// A boxed short cannot be unboxed straight to int, so it is converted first; any other
			// boxed type except int fails the unbox below.
			if(field is Int16) 
			{
				return Convert.ToInt32((short)field);
			}
			return (int)field;
		}

		public static DateTime DBNull(object field, DateTime def)	
		{
			if(field == System.DBNull.Value) return def; else return (DateTime)field;
		}

		public static bool DBNull(object field, bool def)	
		{
			if(field == System.DBNull.Value) return def; else return (bool)field;
		}
	}
}

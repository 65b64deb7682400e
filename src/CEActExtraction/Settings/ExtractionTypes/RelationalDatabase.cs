using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using CECommon.Interfaces;
using Microsoft.Data.SqlClient;
using Npgsql;
using NpgsqlTypes;

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// A database table on a database server (SQL Server or PostgreSQL).
    /// </summary>
    [Serializable]
    public class RelationalDatabase : BaseDatabase
    {
        public override DatabaseTypes DatabaseType => DatabaseTypes.Remote;

        /// <summary>
        /// The server's kind: SqlServer is reached through Microsoft.Data.SqlClient, PostgreSql through Npgsql
        /// </summary>
        public RelationalDbTypes DbType { get; set; }

        /// <summary>
        /// The ADO.NET connection string of the server
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Written before Table in the queries, e.g. a schema "dbo."
        /// </summary>
        public string Prefix { get; set; }
        public string Table { get; set; }

        /// <summary>
        /// The columns of the last result read
        /// </summary>
        List<string> resultColumns = new List<string>();

        protected override List<string> SourceColumns => resultColumns;

        DbConnection OpenConnection()
        {
            DbConnection connection = DbType switch
            {
                RelationalDbTypes.SqlServer => new SqlConnection(ConnectionString),
                RelationalDbTypes.PostgreSql => new NpgsqlConnection(ConnectionString),
                _ => throw new Exception("Unhandled relational database type: " + DbType)
            };
            connection.Open();
            return connection;
        }

        static string Text(object value)
        {
            return value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads all records of the table
        /// </summary>
        public override void LoadDataList()
        {
            DataList = GetRecordsByQuery("SELECT * FROM " + Prefix + Table);
        }

        /// <summary>
        /// Runs the query and returns its rows as records; values are the query's parameters @p0, @p1, ...
        /// </summary>
        public List<LocalDbData> GetRecordsByQuery(string sql, List<string> values = null)
        {
            using DbConnection connection = OpenConnection();
            using DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; values != null && i < values.Count; i++)
                AddParameter(command, "@p" + i, values[i]);
            using DbDataReader reader = command.ExecuteReader();
            resultColumns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            var rows = new List<string[]>();
            while (reader.Read())
            {
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Text(reader.GetValue(i))).ToArray());
            }
            return Records(rows);
        }

        /// <summary>
        /// Whether a record holds the alternative's value in the column; with ignoreLeadingZeros the
        /// zeros before both are left out of the comparison
        /// </summary>
        public bool SearchAlternative(IAlternative alternative, string fieldName, bool ignoreLeadingZeros)
        {
            string value = alternative.Value;
            string column = fieldName;
            if (ignoreLeadingZeros)
            {
                value = value?.TrimStart('0');
                column = DbType == RelationalDbTypes.SqlServer
                    ? $"SUBSTRING({fieldName}, PATINDEX('%[^0]%', {fieldName}+'.'), LEN({fieldName}))"
                    : $"LTRIM({fieldName}, '0')";
            }

            using DbConnection connection = OpenConnection();
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM " + Prefix + Table + " WHERE " + column + " = @value";
            AddParameter(command, "@value", value);
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }

        static void AddParameter(DbCommand command, string name, string value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = (object)value ?? DBNull.Value;
            // Sent untyped, so PostgreSQL compares it with the column's own type as it does a literal
            if (parameter is NpgsqlParameter npgsqlParameter)
                npgsqlParameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            command.Parameters.Add(parameter);
        }
    }
}

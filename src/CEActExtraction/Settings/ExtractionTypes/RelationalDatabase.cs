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
    /// A database table on a database server (SQL Server or PostgreSQL). The records' fields follow
    /// SelectedColumns, or the result's columns when none are selected.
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
        public string RecordIdColumn { get; set; }

        /// <summary>
        /// The position of RecordIdColumn among the records' fields; a record id column that is not
        /// one of the columns is kept after them
        /// </summary>
        public int RecordIdColumnIndex
        {
            get
            {
                int index = Columns().FindIndex(p => p.Equals(RecordIdColumn, StringComparison.InvariantCultureIgnoreCase));
                return index >= 0 ? index : Columns().Count;
            }
        }

        /// <summary>
        /// The columns of the last result read
        /// </summary>
        List<string> resultColumns = new List<string>();

        List<string> Columns() => SelectedColumns.Any() ? SelectedColumns : resultColumns;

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
        /// Runs the query and returns its rows as records
        /// </summary>
        public List<LocalDbData> GetRecordsByQuery(string sql)
        {
            using DbConnection connection = OpenConnection();
            using DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            using DbDataReader reader = command.ExecuteReader();
            resultColumns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            List<string> columns = Columns();
            int recordIdIndex = resultColumns.FindIndex(p => p.Equals(RecordIdColumn, StringComparison.InvariantCultureIgnoreCase));
            List<int> indexes = columns.Select(c => resultColumns.FindIndex(p => p.Equals(c, StringComparison.InvariantCultureIgnoreCase))).ToList();
            if (!string.IsNullOrWhiteSpace(RecordIdColumn) && RecordIdColumnIndex == columns.Count)
                indexes.Add(recordIdIndex);

            var records = new List<LocalDbData>();
            while (reader.Read())
            {
                records.Add(new LocalDbData
                {
                    RecordId = recordIdIndex >= 0 ? Text(reader.GetValue(recordIdIndex)) : null,
                    Fields = indexes.Select(i => i >= 0 ? Text(reader.GetValue(i)) : "")
                        .Select(v => new LocalDbDataField { Key = v, SearchValue = v, ResultValue = v }).ToList()
                });
            }
            return records;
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
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@value";
            parameter.Value = (object)value ?? DBNull.Value;
            // Sent untyped, so PostgreSQL compares it with the column's own type as it does a literal
            if (parameter is NpgsqlParameter npgsqlParameter)
                npgsqlParameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            command.Parameters.Add(parameter);
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }
    }
}

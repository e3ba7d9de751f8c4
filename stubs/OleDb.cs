// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0) behind System.Data.OleDb, which
// Mono does not implement. Only the members QuameLia calls are here; each hands on to Debian's
// mdbtools commands, which read .mdb files. Saved queries are listed with their SQL but not run.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Stubs;

namespace System.Data.OleDb
{
    public sealed class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Indexes = new Guid("c8b5221e-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Foreign_Keys = new Guid("c8b522c4-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Views = new Guid("c8b5222c-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Procedures = new Guid("c8b52224-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection
    {
        // The OLE DB type code of each type name that mdb-schema's access backend prints.
        private static readonly Dictionary<string, OleDbType> TypeCodes = new Dictionary<string, OleDbType>
        {
            { "Byte", OleDbType.UnsignedTinyInt }, { "Integer", OleDbType.SmallInt }, { "Long Integer", OleDbType.Integer },
            { "Single", OleDbType.Single }, { "Double", OleDbType.Double }, { "Currency", OleDbType.Currency },
            { "DateTime", OleDbType.Date }, { "Boolean", OleDbType.Boolean }, { "Replication ID", OleDbType.Guid },
            { "OLE", OleDbType.Binary }, { "Numeric", OleDbType.Numeric }, { "Text", OleDbType.WChar }, { "Memo/Hyperlink", OleDbType.WChar }
        };

        private List<KeyValuePair<string, string>> queries;

        public OleDbConnection(string connectionString)
        {
            // The Provider keyword is ignored and may be absent here, while OleDbConnection
            // rejects a connection string without one.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object source;
            builder.TryGetValue("Data Source", out source);
            DataSource = (source ?? "").ToString();
        }

        public string DataSource { get; private set; }

        /// <summary>Throws when the Data Source is not a database that mdbtools can read.</summary>
        public void Open()
        {
            // Only checks the file with mdb-ver and holds no connection, so a second Open does not
            // throw as it does on an open OleDbConnection.
            MdbTools.Run("mdb-ver", DataSource);
        }

        /// <summary>Of the restrictions, only the table name of Columns (index 2) is used.</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema == OleDbSchemaGuid.Tables) return GetTables();
            // A null table name, which the provider takes as every table, throws here.
            if (schema == OleDbSchemaGuid.Columns) return GetColumns(restrictions[2].ToString());
            if (schema == OleDbSchemaGuid.Indexes) return GetIndexes();
            if (schema == OleDbSchemaGuid.Foreign_Keys) return GetForeignKeys();
            if (schema == OleDbSchemaGuid.Views) return GetQueries(true);
            if (schema == OleDbSchemaGuid.Procedures) return GetQueries(false);
            throw new ArgumentException("Schema not supported: " + schema);
        }

        private DataTable GetTables()
        {
            DataTable schema = NewTable("TABLE_NAME", "TABLE_TYPE");
            List<string> userTables = MdbTools.Lines(MdbTools.Run("mdb-tables", "-1", DataSource));
            foreach (string name in MdbTools.Lines(MdbTools.Run("mdb-tables", "-1", "-S", DataSource)))
            {
                schema.Rows.Add(name, userTables.Contains(name) ? "TABLE" : "SYSTEM TABLE");
            }
            return schema;
        }

        private DataTable GetColumns(string table)
        {
            DataTable schema = NewTable("COLUMN_NAME", "ORDINAL_POSITION", "DATA_TYPE", "IS_NULLABLE", "CHARACTER_MAXIMUM_LENGTH",
                "NUMERIC_PRECISION", "COLUMN_DEFAULT", "DESCRIPTION");
            Dictionary<string, Dictionary<string, string>> owners = MdbTools.Properties(DataSource, table);
            // A column line: "\t[Name]\t\t\tType (size) NOT NULL, ", with "(precision, scale)" for Numeric.
            Regex column = new Regex(@"^\t\[(.*)\]\t+([^(,]+?)(?: \((\d+)(?:, \d+)?\))?( NOT NULL)?,? *$", RegexOptions.Multiline);
            int position = 1;
            foreach (Match m in column.Matches(MdbTools.Run("mdb-schema", "-T", table, DataSource, "access")))
            {
                string type = m.Groups[2].Value;
                OleDbType code;
                object size = m.Groups[3].Success ? (object)int.Parse(m.Groups[3].Value) : DBNull.Value;
                Dictionary<string, string> properties;
                owners.TryGetValue(m.Groups[1].Value, out properties);
                schema.Rows.Add(m.Groups[1].Value, position++, (int)(TypeCodes.TryGetValue(type, out code) ? code : OleDbType.WChar), !m.Groups[4].Success,
                    type == "Numeric" ? DBNull.Value : size, type == "Numeric" ? size : DBNull.Value,
                    Property(properties, "DefaultValue"), Property(properties, "Description"));
            }
            return schema;
        }

        private DataTable GetIndexes()
        {
            DataTable schema = NewTable("TABLE_NAME", "INDEX_NAME", "PRIMARY_KEY", "UNIQUE", "NULLS", "CLUSTERED", "TYPE", "COLUMN_NAME", "COLLATION");
            // "ALTER TABLE `T` ADD [UNIQUE ]INDEX `Name` (`A`, `B`);" or "ALTER TABLE `T` ADD PRIMARY KEY (`A`);"
            Regex index = new Regex(@"^ALTER TABLE `(.*?)` ADD (?:PRIMARY KEY|(UNIQUE )?INDEX `(.*?)`) \((.*)\);$", RegexOptions.Multiline);
            foreach (Match m in index.Matches(MdbTools.Run("mdb-schema", "--indexes", "--no-relations", DataSource, "mysql")))
            {
                bool primary = !m.Groups[3].Success;
                foreach (Match column in Regex.Matches(m.Groups[4].Value, "`(.*?)`"))
                {
                    // NULLS, CLUSTERED, TYPE and COLLATION stay null here, whereas the Jet
                    // provider fills them for each index column.
                    schema.Rows.Add(m.Groups[1].Value, primary ? "PrimaryKey" : m.Groups[3].Value, primary, primary || m.Groups[2].Success,
                        DBNull.Value, DBNull.Value, DBNull.Value, column.Groups[1].Value, DBNull.Value);
                }
            }
            return schema;
        }

        private DataTable GetForeignKeys()
        {
            DataTable schema = NewTable("PK_TABLE_NAME", "PK_COLUMN_NAME", "FK_TABLE_NAME", "FK_COLUMN_NAME", "ORDINAL",
                "UPDATE_RULE", "DELETE_RULE", "PK_NAME", "FK_NAME");
            foreach (DataRow relation in MdbTools.Export(DataSource, "MSysRelationships").Rows)
            {
                int grbit = int.Parse(relation["grbit"].ToString());
                schema.Rows.Add(relation["szReferencedObject"], relation["szReferencedColumn"], relation["szObject"], relation["szColumn"],
                    int.Parse(relation["icolumn"].ToString()) + 1,
                    (grbit & 0x100) != 0 ? "CASCADE" : "NO ACTION", (grbit & 0x1000) != 0 ? "CASCADE" : "NO ACTION",
                    DBNull.Value, relation["szRelationship"]);
            }
            return schema;
        }

        /// <summary>The saved queries: those whose SQL is a SELECT are views, the rest procedures.</summary>
        private DataTable GetQueries(bool views)
        {
            if (queries == null)
            {
                queries = new List<KeyValuePair<string, string>>();
                foreach (string name in MdbTools.Lines(MdbTools.Run("mdb-queries", "-L", "-1", DataSource)))
                {
                    queries.Add(new KeyValuePair<string, string>(name, MdbTools.Run("mdb-queries", DataSource, name).Trim()));
                }
            }
            DataTable schema = views ? NewTable("TABLE_NAME", "VIEW_DEFINITION") : NewTable("PROCEDURE_NAME", "PROCEDURE_TYPE", "PROCEDURE_DEFINITION");
            foreach (KeyValuePair<string, string> query in queries)
            {
                if (query.Value.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase) != views) continue;
                if (views) schema.Rows.Add(query.Key, query.Value);
                else schema.Rows.Add(query.Key, 2, query.Value); // 2: DB_PT_PROCEDURE
            }
            return schema;
        }

        private static object Property(Dictionary<string, string> properties, string name)
        {
            string value = null;
            if (properties != null) properties.TryGetValue(name, out value);
            return (object)value ?? DBNull.Value;
        }

        private static DataTable NewTable(params string[] columns)
        {
            DataTable schema = new DataTable();
            foreach (string column in columns)
            {
                // Every schema column is typed object here, whereas the provider's schema tables
                // type theirs, such as integers for ORDINAL_POSITION and booleans for IS_NULLABLE.
                schema.Columns.Add(column, typeof(object));
            }
            return schema;
        }
    }

    public class OleDbDataAdapter
    {
        private readonly string selectCommandText;
        private readonly OleDbConnection selectConnection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            this.selectCommandText = selectCommandText;
            this.selectConnection = selectConnection;
        }

        /// <summary>Understands "select * from [T]" alone: adds a table of T's rows to the data set.</summary>
        public int Fill(DataSet dataSet)
        {
            Match m = Regex.Match(selectCommandText, @"^select \* from \[(.*)\]$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new NotSupportedException("Only select * from [table] can be run: " + selectCommandText);
            }
            // Every column comes back as text, with binary ones empty, whereas the real adapter
            // fills columns typed from the fields.
            DataTable rows = MdbTools.Export(selectConnection.DataSource, m.Groups[1].Value);
            rows.TableName = "Table";
            dataSet.Tables.Add(rows);
            return rows.Rows.Count;
        }
    }
}

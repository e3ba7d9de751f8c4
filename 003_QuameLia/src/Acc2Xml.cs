/*
 * Exports an Access database to one GB2312-encoded XML file whose root element is sydalin.
 * AccToXml calls AccToString, which opens the OLE DB connection kept in the conn field and appends
 * its parts in order: the connection result, foreign keys and saved queries, then each table's
 * fields, indexes and rows and each view's rows. Every schema and data helper reads through that
 * shared connection, so all of them must run after it opens. Captions, input masks, validation
 * rules and formats come from a separate DAO open of the same file, once per column. Connection,
 * table-list and file-write failures go into the XML or an append-only log instead of being
 * thrown.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;

namespace QuameLia{
	public class Acc2Xml{
        
        /// <summary>
        /// Set in AccToString and then read by every schema and data helper; it stays null until
        /// that method runs.
        /// </summary>
        private OleDbConnection conn = null;
        public void AccToXml(string mdbFile,string xmlFile)
        {
            string xml = AccToString(mdbFile);
            // AccToString never writes the closing root tag, on the error path or the normal one,
            // so it is added here before the text is written out.
            xml += "\r\n</sydalin>";
            WriteFile(xmlFile, xml,"GB2312");
        }

		/// <summary>
		/// 连接ACCESS数据库，读取字段和数据，生成XML文本
		/// </summary>
		/// <param name="mdbFile">access mdb路径</param>
		/// <returns>XML文本</returns>
        private string AccToString(string mdbFile){
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version='1.0' encoding='gb2312'?>\r\n<sydalin>");
			// The Jet 4.0 OLE DB provider opens .mdb files, and the path is inserted into the
			// connection string as given.
			string ConnStr = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdbFile;
            try
            {
                // If opening fails, the result is the header, the root and one errconn element
                // holding the cleaned message, and no schema or data is read.
                conn = new OleDbConnection(ConnStr);
                conn.Open();
                xml.Append("\r\n<conn>");
                xml.Append(str2simple(mdbFile));
                xml.Append("</conn>");
            }
            catch (Exception oo)
            {
                xml.Append("\r\n<errconn>");
                xml.Append(str2simple(oo.Message));
                xml.Append("</errconn>");
                return xml.ToString();
            }


            // Neither of these helpers nor the table loop below catches exceptions, so a schema or
            // query error here ends AccToXml before WriteFile and no file is produced.
            xml.Append(GetForeignKey());
            xml.Append(GetQueryDefinition());

            List<zxTabel> MbList = GetTableNameList();
            // Null means the schema read threw and the message was logged, so a failed read and a
            // database with no tables both produce the same errtb element.
            if (MbList == null||MbList.Count<1)
            {
                xml.Append("\r\n<errtb>");
                xml.Append("没有表！");
                xml.Append("</errtb>");
            }
            else
            {
                foreach (zxTabel table in MbList)
                {
                    // Only the exact types TABLE and VIEW are written, so other schema rows such
                    // as system tables are skipped; a view gets data rows but no fields or keys.
                    if (table.tableType.ToUpper() == "TABLE")
                    {
                        xml.Append("\r\n<table name='");
                        xml.Append(table.tableName);
                        xml.Append("'>");
                        xml.Append(GetTableFieldNameList(mdbFile, table.tableName));
                        xml.Append(GetDatasFromTable(table.tableName));
                        xml.Append("\r\n</table>");
                    }
                    else if (table.tableType.ToUpper() == "VIEW")
                    {
                        xml.Append("\r\n<view name='");
                        xml.Append(table.tableName);
                        xml.Append("'>");
                        xml.Append(GetDatasFromTable(table.tableName));
                        xml.Append("\r\n</view>");
                    }
                }
            }
            return xml.ToString();
        }

        private string GetTestInfo()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<test>");

            DataTable dtSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, null);
            foreach (DataRow rowField in dtSchema.Rows)
            {
                foreach (DataColumn fieldProperty in dtSchema.Columns)
                {
                    xml.Append(fieldProperty.ColumnName);
                    xml.Append(":");
                    xml.Append(rowField[fieldProperty.ColumnName].ToString());
                    xml.Append("  ");
                }
                xml.Append("\r\n");
            }

            xml.Append("</test>");

            return xml.ToString();
        }


        /// <summary>
        /// 读取表名
        /// </summary>
        /// <returns></returns>
        private List<zxTabel> GetTableNameList()
        {
            List<zxTabel> List = new List<zxTabel>();

            try
            {
                // Four null restrictions mean no filtering on catalog, schema, name or type, so
                // every row the provider reports is returned.
                DataTable dtSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, null });
                foreach (DataRow rowField in dtSchema.Rows)
                {
                    zxTabel tb = new zxTabel(rowField["TABLE_TYPE"].ToString(), rowField["TABLE_NAME"].ToString());
                    List.Add(tb);
                }

                return List;
            }
            catch (Exception oo)
            {
                WriteLog(oo.Message);
                return null;
            }

        }

        /// <summary>
        /// 读取外键
        /// </summary>
        /// <returns></returns>
        private string GetForeignKey()
        {
            StringBuilder xml = new StringBuilder();
            // The provider returns one row per column pair in a relationship, so a two-column
            // foreign key gives two elements that differ in fkcol, pkcol and ordinal.
            DataTable dtSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, null);
            foreach (DataRow rowField in dtSchema.Rows)
            {
              
                xml.Append("\r\n<foreign_key");

                xml.Append(" pkeyname='");
                xml.Append(rowField["PK_NAME"].ToString());
             
                xml.Append("' pktbl='");
                xml.Append(rowField["PK_TABLE_NAME"].ToString());

                xml.Append("' pkcol='");
                xml.Append(rowField["PK_COLUMN_NAME"].ToString());

                xml.Append("' fkeyname='");
                xml.Append(rowField["FK_NAME"].ToString());

                xml.Append("' fktbl='");
                xml.Append(rowField["FK_TABLE_NAME"].ToString());

                xml.Append("' fkcol='");
                xml.Append(rowField["FK_COLUMN_NAME"].ToString());

                xml.Append("' ordinal='");
                xml.Append(rowField["ORDINAL"].ToString());

                xml.Append("' uprule='");
                xml.Append(rowField["UPDATE_RULE"].ToString());

                xml.Append("' delrule='");
                xml.Append(rowField["DELETE_RULE"].ToString());

                xml.Append("'/>");

            }
            return xml.ToString();
        }

        /// <summary>
        /// 获取表头
        /// </summary>
        /// <param name="mdbFile">access文件路径</param>
        /// <param name="TableName">表名</param>
        /// <returns></returns>
        private string GetTableFieldNameList(string mdbFile,string TableName)
        {
            // The third restriction slot is the table name, so only this table's columns come
            // back.
            DataTable dtSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, TableName, null });
           
            // id counts rows in the order the schema returns them and is kept apart from position,
            // which is the column's ORDINAL_POSITION, so the two can differ.
            int fieldIndex = 0;
            StringBuilder xml = new StringBuilder();

            xml.Append("\r\n<fields>");
            foreach (DataRow rowField in dtSchema.Rows)
            {
                xml.Append("\r\n<field id='");
                xml.Append(fieldIndex);
                xml.Append("' name='");
                xml.Append(rowField["COLUMN_NAME"].ToString());
                xml.Append("' datatype0='");
                xml.Append(rowField["DATA_TYPE"].ToString());

                xml.Append("' datatype='");
                // DATA_TYPE holds an OLE DB type code, and OleDbType uses the same numbers, which
                // lets the cast work; for example a Currency column is written as decimal, and any
                // code not listed falls to string.
                int dt = int.Parse(rowField["DATA_TYPE"].ToString());

                switch ((OleDbType)dt)
                {
                    case OleDbType.SmallInt: xml.Append("int"); break;
                    case OleDbType.Integer: xml.Append("int"); break;
                    case OleDbType.Single: xml.Append("Single"); break;
                    case OleDbType.Double: xml.Append("double"); break;
                    case OleDbType.Currency: xml.Append("decimal"); break;
                    case OleDbType.Date: xml.Append("DateTime"); break;
                    case OleDbType.Boolean: xml.Append("bool"); break;
                    case OleDbType.UnsignedTinyInt: xml.Append("byte"); break;
                    case OleDbType.Guid: xml.Append("string"); break;
                    case OleDbType.WChar: xml.Append("string"); break; //字符串
                    case OleDbType.Numeric: xml.Append("decimal"); break;
                    case OleDbType.Binary: xml.Append("string"); break;
                    default:xml.Append("string"); break;
                }

                xml.Append("' position='");
                xml.Append(rowField["ORDINAL_POSITION"].ToString());

                xml.Append("' isnull='");
                xml.Append(rowField["IS_NULLABLE"].ToString());

                xml.Append("' length='");
                xml.Append(rowField["CHARACTER_MAXIMUM_LENGTH"].ToString());
            

                xml.Append("' numpre='");
                xml.Append(rowField["NUMERIC_PRECISION"].ToString());

                xml.Append("' default='");
                xml.Append(rowField["COLUMN_DEFAULT"].ToString());

                xml.Append("' description='");
                xml.Append(str2simple(rowField["DESCRIPTION"].ToString()));

                // The returned text begins with a quote that closes description and leaves its
                // last value open, which the "' />" below closes; with a caption it reads
                // description='x' ZCAP='Name' ZMSK='…' and so on. If DAO fails it is empty, and
                // description closes directly.
                string cap = ReadAccessFieldProperties(mdbFile,TableName,rowField["COLUMN_NAME"].ToString());
                xml.Append(cap);

                xml.Append("' />");
                fieldIndex += 1;
            }
            xml.Append("\r\n</fields>");


            //索引、主键
            DataTable indexs = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Indexes, null);
            
            // Indexes are fetched for every table and filtered by name below; each row is one
            // index column, so a two-column index gives two key elements with the same name.
            xml.Append("\r\n<keys>");
            foreach (DataRow rowField in indexs.Rows)
            {
                if (TableName == rowField["TABLE_NAME"].ToString())
                {
                    xml.Append("\r\n<key name='");
                    xml.Append(rowField["INDEX_NAME"].ToString());

                    xml.Append("' primary='");
                    xml.Append(rowField["PRIMARY_KEY"].ToString());

                    xml.Append("' unique='");
                    xml.Append(rowField["UNIQUE"].ToString());

                    xml.Append("' nulls='");
                    xml.Append(rowField["NULLS"].ToString());

                    xml.Append("' clustered='");//簇
                    xml.Append(rowField["CLUSTERED"].ToString());

                    xml.Append("' type='");
                    xml.Append(rowField["TYPE"].ToString());

                    xml.Append("' column='");
                    xml.Append(rowField["COLUMN_NAME"].ToString());

                    xml.Append("' sort='");
                    xml.Append(rowField["COLLATION"].ToString());

                    xml.Append("'/>");
                }
            }

            xml.Append("\r\n</keys>");
            return xml.ToString();
        }

        /// <summary>
        /// 读取ACCESS表中的字段属性：Caption标题,InputMask输入掩码,验证规则,格式
        /// </summary>
        /// <param name="dbPath">access文件路径</param>
        /// <param name="tableName">表名</param>
        /// <param name="fieldName">字段名</param>
        /// <returns>返回标题 输入掩码 验证规则 格式</returns>
        public string ReadAccessFieldProperties(string dbPath, string tableName, string fieldName)
        {
           StringBuilder xml = new StringBuilder();

            try
            {
                // Each call opens the database again through DAO. Any failure, including a table
                // name missing from TableDefs, is swallowed and whatever was already appended is
                // returned, possibly nothing.
                DAO.DBEngine engine = new DAO.DBEngineClass();
                DAO.Database DB = engine.OpenDatabase(dbPath, Type.Missing, Type.Missing, Type.Missing);

                DAO.TableDef table = DB.TableDefs[tableName];

                foreach (DAO.Field fd in table.Fields)
                {
                    // Names are compared after trimming spaces at both ends, so a field matches
                    // even if one side has leading or trailing blanks.
                    if (fieldName.Trim() == fd.Name.Trim())
                    {
                        xml.Append(GetPropertyValue(fd, "Caption", "ZCAP"));
                        xml.Append(GetPropertyValue(fd, "InputMask", "ZMSK"));
                        xml.Append(GetPropertyValue(fd, "ValidationRule", "ZRUL"));
                        xml.Append(GetPropertyValue(fd, "Format", "ZFMT"));
                    }
                }

                DB.Close();
            }
            catch
            {
            }
            return xml.ToString();
        }

        private string GetPropertyValue(DAO.Field field, string propName, string nameJc)
        {
            // This value is always replaced: by the property's value, or by the exception message
            // when reading fails, for example when the field has no such property, so the message
            // ends up as the attribute's value.
            string propValue = "不存在";
            try
            {
                propValue = ((object)field.Properties[propName].Value)?.ToString();
            }
            catch (Exception oo)
            {
                propValue = oo.Message;
            }
            // The leading quote closes the previous attribute and the value is left without its
            // closing quote for the next fragment to supply; a null value becomes an empty string.
            return "' " + nameJc + "='" + str2simple(propValue ?? "");
        }

        /// <summary>
        /// 表数据
        /// </summary>
        /// <param name="TableName"></param>
        private string GetDatasFromTable(string TableName)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("\r\n<datas>");

            // Square brackets let table names with spaces or reserved words be queried.
            string commandStr = "select * from [" + TableName + "]";
            OleDbDataAdapter adp = new OleDbDataAdapter(commandStr, conn);
            DataSet ds = new DataSet();
            // Fill loads the whole table into ds.Tables[0] in memory before any XML is built.
            adp.Fill(ds);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // rowno starts at zero and follows the order the select returned the rows in.
                xml.Append("\r\n<data rowno='");
                xml.Append(i);
                xml.Append("' ");
                for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                {
                    string columnName = ds.Tables[0].Columns[k].ColumnName;
                    // The column name is the XML attribute name; characters invalid there, such as a
                    // space or a leading digit, are encoded as _xHHHH_ (XmlConvert.DecodeName undoes it).
                    xml.Append(System.Xml.XmlConvert.EncodeLocalName(columnName));
                    xml.Append("='");

                    // A DBNull value converts to an empty string, so a null cell and an empty one
                    // are written the same way.
                    string rowStr = ds.Tables[0].Rows[i][columnName].ToString();
                    xml.Append(str2simple(rowStr));

                    xml.Append("' ");
                }
                xml.Append("/>");
            }
            xml.Append("\r\n</datas>");

            ds.Reset();


            return xml.ToString();
        }

        /// <summary>
        /// 读取视图和存储过程
        /// </summary>
        /// <returns></returns>
        private string GetQueryDefinition()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("\r\n<querys>");

            //视图
            DataTable dtView = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Views, null );
            foreach (DataRow rowField in dtView.Rows)
            {
                xml.Append("\r\n<query name='");
                xml.Append(rowField["TABLE_NAME"].ToString());

                // Views carry -1 in type, while procedures below carry the provider's
                // PROCEDURE_TYPE value, so a reader can tell the two apart in the shared querys
                // element.
                xml.Append("' type='-1' def='"); //视图写-1
                xml.Append(str2simple(rowField["VIEW_DEFINITION"].ToString()));
                xml.Append("'/>");
            }

            DataTable dtSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, null);
            foreach (DataRow rowField in dtSchema.Rows)
            {
                xml.Append("\r\n<query name='");
                xml.Append(rowField["PROCEDURE_NAME"].ToString());

                xml.Append("' type='");
                xml.Append(rowField["PROCEDURE_TYPE"].ToString());

                xml.Append("' def='");
                xml.Append(str2simple(rowField["PROCEDURE_DEFINITION"].ToString()));

                xml.Append("'/>");
            }
            xml.Append("\r\n</querys>");
            return xml.ToString();
        }

         /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileTxt"></param>
        /// <param name="enCoding"></param>
        private void WriteFile(string fileName, string fileTxt, string enCoding = "GB2312")
        {
            // This collapses doubled backslashes after the first character, so the leading \\ of a
            // network path stays; the second pass catches runs of three or more.
            fileName = fileName.Substring(0, 1) + fileName.Substring(1).Replace("\\\\", "\\");
            fileName = fileName.Substring(0, 1) + fileName.Substring(1).Replace("\\\\", "\\");

            FileInfo fi = new FileInfo(fileName);
            // For a bare file name this resolves to the current directory, which already exists.
            string dirName = fi.DirectoryName;
            try
            {
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                // The encoding name comes from the caller; AccToXml passes GB2312 to match the
                // declaration at the top of the XML.
                Encoding code = Encoding.GetEncoding(enCoding);
                File.WriteAllText(fileName, fileTxt, code);

            }
            catch (Exception oo)
            {
                // An invalid path, unknown encoding or I/O failure is only logged, so AccToXml
                // still returns normally.
                WriteLog(oo.Message);
            }
        }

		/// <summary>
		/// 将文本中的'和"改为~，回车、换行改为空格
		/// </summary>
		/// <param name="str">文本</param>
		/// <returns>去掉了回车、换行、'和"的文本</returns>
		private static string str2simple(string str)
		{
            // Quotes are replaced, not escaped, so the text can sit inside a single-quoted
            // attribute; both quote kinds end up as ~ and the original cannot be restored.
            return str.Replace("&", "&amp;").Replace("<", "&lt;").Replace("'", "~").Replace("\"", "~").Replace("\r", " ").Replace("\n", " ");
		}

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="log"></param>
        private static void WriteLog(string log)
        {
            // Append mode creates the file on first use and adds one timestamped line per call;
            // the path is relative to the process's working directory.
            FileStream fs = new FileStream("acclog.rar", FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(DateTime.Now.ToString() + " " + log);
            sw.Close();
            fs.Close();
        }

        private static void WriteTest(string log)
        {
            FileStream fs = new FileStream("test.txt", FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(DateTime.Now.ToString() + " " + log);
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// One row of the table schema: its TABLE_TYPE and TABLE_NAME, as read in GetTableNameList.
        /// </summary>
        private class zxTabel
        {
            public string tableType { get; set; }
            public string tableName { get; set; }

            public zxTabel(string type, string name)
            {
                this.tableType = type;
                this.tableName = name;
            }
        }
    }
}

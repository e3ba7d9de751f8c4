/*
 * End-to-end tests of the Access-to-XML export: each converts a sample database to a temporary XML
 * file with Acc2Xml, loads its root and checks the tables, fields, keys, relations, queries and
 * rows it holds, or the error it records. The assembly attribute turns off parallel runs for every
 * test here, including the drag form's tests, which each rewrite the same ini files in the startup
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuameLia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class QuameLiaTests
    {
        // The sample databases lie in ../shared/data beside the project's checkout.
        static readonly string Data = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "..", "shared", "data"));

        static XElement Export(string mdbFile)
        {
            string xmlFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            new Acc2Xml().AccToXml(mdbFile, xmlFile);
            try
            {
                // The finally removes the temporary XML even when loading it fails.
                return XDocument.Load(xmlFile).Root;
            }
            finally
            {
                File.Delete(xmlFile);
            }
        }

        [Fact]
        public void ExportsRelationsQueriesFieldsKeysAndRowsOfNwind()
        {
            XElement root = Export(Path.Combine(Data, "nwind.mdb"));

            Assert.Contains(root.Elements("foreign_key"), k => (string)k.Attribute("fkeyname") == "CategoriesProducts"
                && (string)k.Attribute("pktbl") == "Categories" && (string)k.Attribute("fktbl") == "Products");
            Assert.Contains(root.Element("querys").Elements("query"), q => (string)q.Attribute("name") == "Invoices"
                && (string)q.Attribute("type") == "-1" && ((string)q.Attribute("def")).Contains("[FirstName] & ~ ~ & [LastName]"));
            XElement shippers = root.Elements("table").Single(t => (string)t.Attribute("name") == "Shippers");
            XElement company = shippers.Element("fields").Elements("field").Single(f => (string)f.Attribute("name") == "CompanyName");
            Assert.Equal("string", (string)company.Attribute("datatype"));
            Assert.Equal("40", (string)company.Attribute("length"));
            Assert.Equal("False", (string)company.Attribute("isnull"));
            Assert.Equal("Company Name", (string)company.Attribute("ZCAP"));
            // CompanyName has no InputMask saved, so asking DAO for it throws, and the exporter
            // writes the exception's message into ZMSK.
            Assert.Equal("Property not found.", (string)company.Attribute("ZMSK"));
            Assert.Contains(shippers.Element("keys").Elements("key"), k => (string)k.Attribute("name") == "PrimaryKey"
                && (string)k.Attribute("column") == "ShipperID" && (string)k.Attribute("primary") == "True");
            // Rows are counted to show the data of the table comes through, not just its schema.
            Assert.Equal(3, shippers.Element("datas").Elements("data").Count());
            Assert.Equal(9, root.Elements("table").Count());
            // Order rows hold "&", which must come through as text.
            Assert.Contains(root.Elements("table").Single(t => (string)t.Attribute("name") == "Orders").Element("datas").Elements("data"),
                d => ((string)d.Attribute("ShipName")).Contains("&"));
        }

        [Fact]
        public void ExportsTheOneTableOfAJet4DatabaseWithTextWhole()
        {
            // A folder name with "&" must come through in <conn> as text.
            string mdbFile = Path.Combine(Path.GetTempPath(), "R&D " + Path.GetRandomFileName() + ".mdb");
            File.Copy(Path.Combine(Data, "DateTestDatabase.mdb"), mdbFile);
            XElement root = Export(mdbFile);
            // The copy can go once the XML is loaded, since every assertion reads the loaded
            // elements.
            File.Delete(mdbFile);
            XElement table = root.Elements("table").Single();

            Assert.Equal(mdbFile, (string)root.Element("conn"));
            Assert.Equal("DateTest", (string)table.Attribute("name"));
            XElement[] rows = table.Element("datas").Elements("data").ToArray();
            Assert.Equal(6, rows.Length);
            // Dates are expected in the "yyyy-MM-dd HH:mm:ss" form that the export of rows asks
            // mdb-export for.
            Assert.Equal("2021-12-02 00:00:00", (string)rows[0].Attribute("DateTimeCol"));
            Assert.Equal("New line  in field", (string)rows[5].Attribute("LongTextCol"));
        }

        [Fact]
        public void WritesTheErrorWhenTheFileIsNoDatabase()
        {
            string notADatabase = Path.GetTempFileName();
            File.WriteAllText(notADatabase, "not a database");
            try
            {
                // The export must not throw here: the error text goes to errconn, and no conn or
                // table elements are written.
                XElement root = Export(notADatabase);
                Assert.Contains("unable to open", (string)root.Element("errconn"));
                Assert.Null(root.Element("conn"));
                Assert.Empty(root.Elements("table"));
            }
            finally
            {
                File.Delete(notADatabase);
            }
        }
    }
}

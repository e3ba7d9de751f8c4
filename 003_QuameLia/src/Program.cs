/*
 * Runs the export with the .mdb path and XML output path from the first two arguments.
 */
using System.Data.OleDb;
using System.Data.Odbc;

namespace QuameLia
{
    class Program
    {
        static void Main(string[] args)
        {
            string mdb = args[0];
            string xml= args[1];

            Acc2Xml ax = new Acc2Xml();
            ax.AccToXml(mdb, xml);
        }
    }
}

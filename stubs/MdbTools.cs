// Part of the stand-ins for the Jet OLE DB provider and DAO (see OleDb.cs and DAO.cs): runs Debian's
// mdbtools commands, which read .mdb files, and reads what they print.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    internal static class MdbTools
    {
        /// <summary>Runs one mdbtools command and gives what it prints; throws with its error text when it fails.</summary>
        internal static string Run(string command, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(command, string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (Process process = Process.Start(info))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    string message = error.Result.Trim();
                    throw new InvalidOperationException(message != "" ? message : command + " failed on " + string.Join(" ", args));
                }
                return output;
            }
        }

        internal static List<string> Lines(string text)
        {
            return text.Split('\n').Where(line => line != "").ToList();
        }

        /// <summary>The rows of a table, as text, with a column for each column of the table; binary columns are left empty.</summary>
        internal static DataTable Export(string file, string table)
        {
            // Unit and record separators as delimiters, and no quoting: text with commas, quotes and
            // line breaks comes through whole.
            string[] rows = Run("mdb-export", "-Q", "-b", "strip", "-T", "%Y-%m-%d %H:%M:%S", "-d", "\x1f", "-R", "\x1e", file, table).Split('\x1e');
            DataTable data = new DataTable(table);
            foreach (string column in rows[0].Split('\x1f'))
            {
                data.Columns.Add(column);
            }
            // The last row delimiter ends the last row, so the piece after it is not a row.
            for (int i = 1; i < rows.Length - 1; i++)
            {
                data.Rows.Add(rows[i].Split('\x1f'));
            }
            return data;
        }

        /// <summary>
        /// The saved properties of a table, by the name of what they belong to: "(none)" for the table
        /// itself, else the field's name. Empty when the table has none.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, string>> Properties(string file, string table)
        {
            Dictionary<string, Dictionary<string, string>> owners = new Dictionary<string, Dictionary<string, string>>();
            string text;
            try
            {
                text = Run("mdb-prop", file, table);
            }
            catch (InvalidOperationException)
            {
                return owners;
            }
            Dictionary<string, string> properties = null;
            foreach (string line in Lines(text))
            {
                int colon = line.IndexOf(": ");
                if (line.StartsWith("name: "))
                {
                    properties = owners[line.Substring(6)] = new Dictionary<string, string>();
                }
                else if (line.StartsWith("\t") && colon > 0 && properties != null)
                {
                    properties[line.Substring(1, colon - 1)] = line.Substring(colon + 2);
                }
            }
            return owners;
        }

        private static string Quote(string arg)
        {
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}

/*
 * Static helpers that read and write text files in a given encoding, GB2312 by default, and
 * swallow every exception, so callers get an empty string, an empty list or no effect instead of
 * an error.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// 文件读写
    /// </summary>
    public class FileSystemOperation
    {
        /// <summary>
        /// 读取文件第一行
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="enCoding">编码gb2312</param>
        /// <returns>第一行，文件不存在或读取失败时为空串</returns>
        public static string ReadSingleFile(string fileName, string enCoding = "GB2312")
        {
            // Any failure, such as a missing file or an unknown encoding name, ends in the catch
            // below, so the caller cannot tell a failed read from an empty first line.
            try
            {
                using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(enCoding)))
                {
                    // ReadLine gives null for an empty file; the ?? turns that into "" as well.
                    return sr.ReadLine() ?? "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 按顺序每行读到list中，空行不读
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="enCoding">编码gb2312</param>
        /// <returns>list</returns>
        public static List<string> ReadMultiFileToList(string fileName, string enCoding = "GB2312")
        {
            List<string> lines = new List<string>();
            if (!File.Exists(fileName))
            {
                return lines;
            }
            try
            {
                foreach (string line in File.ReadAllLines(fileName, Encoding.GetEncoding(enCoding)))
                {
                    // Lines of only whitespace are dropped, but kept lines are not trimmed: "  a "
                    // is added as it stands.
                    if (line.Trim() != "") lines.Add(line);
                }
            }
            catch
            {
            }
            // ReadAllLines reads the whole file before the loop starts, so a failing read leaves
            // the list empty rather than partly filled.
            return lines;
        }

        /// <summary>
        /// 写入文件，目录不存在时创建
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="fileTxt">文本</param>
        /// <param name="enCoding">编码gb2312</param>
        public static void WriteFile(string fileName, string fileTxt, string enCoding = "GB2312")
        {
            try
            {
                // FileInfo resolves a bare name such as "out.txt" against the current directory,
                // so that directory is the one checked.
                string dirName = new FileInfo(fileName).DirectoryName;
                if (!Directory.Exists(dirName))
                {
                    // CreateDirectory also makes any missing parent folders.
                    Directory.CreateDirectory(dirName);
                }
                // An existing file is overwritten whole; a failure here is swallowed like every
                // other in this method.
                File.WriteAllText(fileName, fileTxt, Encoding.GetEncoding(enCoding));
            }
            catch
            {
            }
        }
    }
}

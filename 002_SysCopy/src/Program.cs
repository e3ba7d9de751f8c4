/*
 * Refreshes the program folder from two source folders, but only after the new teacher executable
 * is authenticated and found to be no older than the installed one. The system and sysdll
 * subfolders of the working directory are first merged into a sysbak staging folder. Two keys are
 * then read from the staged softvers.ini, and the staged zxrdexam.exe is hashed and checked
 * against them. If either key matches and the staged version is not lower, the whole staging tree
 * is copied over the working directory. Each step appends a timestamped line to a log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace SysCopy
{
    class Program
    {
        static void Main(string[] args)
        {
            copySys();
        }

        /// <summary>
        /// 拷贝当前目录下system目录和sysdll目录到当前目录下sysbak目录，
        /// 验证通过后再将sysbak目录拷贝到当前目录
        /// </summary>
        static void copySys()
        {
            //处理初始化时系统文件夹环境
            string sysSourcePath = Directory.GetCurrentDirectory() + "\\system";
            // sysbak is the staging folder for both copies; sysdll is copied second, so its files
            // overwrite any same-named files that came from system.
            string sysDestPath = Directory.GetCurrentDirectory()+ "\\sysbak";
            WriteLog("startsystem...");
            CopyFolder(sysSourcePath, sysDestPath);
            //处理软件升级的dll文件
            sysSourcePath= Directory.GetCurrentDirectory() + "\\sysdll";
            WriteLog("startsysdll...");
            CopyFolder(sysSourcePath, sysDestPath);

            //如果当前为教师
            string teatchersoft = sysDestPath + "\\softvers.ini";
            // Blank lines are dropped while reading, so the indices below count non-blank lines
            // only; a missing ini file gives an empty list and the method stops here.
            List<string> listSoft = ReadMultiFileToList(teatchersoft, "GB2312");
            if (listSoft.Count<5)
                return;
            // The fourth and fifth non-blank lines are two alternative keys, and a match against
            // either one lets the update continue.
            string zxrdkey = listSoft[3];
            string zxrdkeyt = listSoft[4];
            //是否存在老师端
            string fNametech = sysDestPath + "\\zxrdexam.exe";
            // A missing or unreadable executable yields a string starting with "ERROR", which the
            // validator rejects with -98.
            string code = GetMD5FromFile(fNametech);
            //是否是真正的老师端软件
            int retVal = IsRightGallaroCode(code, zxrdkey,0);
            int retValt = IsRightGallaroCode(code, zxrdkeyt, 0);
            if (retVal < 0&&retValt < 0)
                return;
            //比较文件版本
            sysSourcePath = sysDestPath;
            sysDestPath = Directory.GetCurrentDirectory();

            FileVersionInfo vInfo = FileVersionInfo.GetVersionInfo(fNametech);
            string fVTech = vInfo.ProductVersion.Trim();
            //比较文件版本高于学生机则可以
            string fNameOrg = sysDestPath + "\\zxrdexam.exe";
            vInfo = FileVersionInfo.GetVersionInfo(fNameOrg);
            string fVOrg = vInfo.ProductVersion.Trim();
            Version vTech, vOrg;
            // When both strings parse as versions, components are compared numerically, e.g.
            // staged "2.10.0" against installed "2.9.1" gives a positive result and the copy goes
            // ahead. Otherwise a plain string comparison is used, under which "2.10" would sort
            // before "2.9".
            int retCodeCom = Version.TryParse(fVTech, out vTech) && Version.TryParse(fVOrg, out vOrg) ? vTech.CompareTo(vOrg) : String.Compare(fVTech , fVOrg);
            if (retCodeCom < 0)
                return;
           
            
            
            //执行拷贝
            WriteLog("startsys_all...");
            // The staged tree overwrites same-named files in the working directory, and the staged
            // executable is also copied under a second name.
            CopyFolder(sysSourcePath, sysDestPath);
            fNameOrg = sysDestPath + "\\GallaroTeacher.exe";
            FileCopy(fNametech, fNameOrg, true);
            WriteLog("endcopy...");
        }
        /// <summary>
        /// 拷贝文件夹
        /// </summary>
        /// <param name="sourcePath">复制路径</param>
        /// <param name="destPath">目标路径</param>
        static void CopyFolder(string sourcePath, string destPath)
        {
            //主调程序不拷贝
            string selfName = Process.GetCurrentProcess().MainModule.FileName;
            // Only the file name is kept, so a file in any source folder with the same name as the
            // running executable is skipped.
            selfName = Path.GetFileName(selfName);
            //判断复制文件夹时，目标文件夹是否存在
            if (Directory.Exists(sourcePath))
            {
                if(!Directory.Exists(destPath))
                {
                    try
                    {
                        Directory.CreateDirectory(destPath);
                    }
                    catch (Exception e0)
                    {
                        WriteLog(e0.Message);
                    }
                        
                }
                try
                {
                    //遍历文件
                    List<string> files = new List<string>(Directory.GetFiles(sourcePath));
                 
                    foreach (string f in files)
                    {
                        WriteLog(Path.GetFileName(f));
                        try
                        {
                            FileInfo fileInfo = new FileInfo(f);
                            long fsize = fileInfo.Length;
                            // Files smaller than 20 bytes are skipped as well, and that case is
                            // logged with the same marker as the self-skip.
                            if (Path.GetFileName(f) != selfName&&fsize>=20)
                            {
                                File.Copy(f, destPath + "\\" + Path.GetFileName(f),true);
                            }
                            else
                            {
                                WriteLog(selfName + "_");
                            }
                        }
                        catch (Exception e1)
                        {
                            WriteLog(e1.Message);
                            // A failure on one file is logged and does not stop the remaining
                            // files or the subfolder recursion.
                            continue;
                        }                       
                    }
                    //遍历文件夹，主要是为了递归
                    List<string> folders = new List<string>(Directory.GetDirectories(sourcePath));
              
                    foreach (string folder in folders)
                    {
                        //构建目标路径
                        CopyFolder(folder, destPath + "\\" + Path.GetFileName(folder));
                    }
                }
                catch (Exception ee)
                {
                    WriteLog(ee.Message);
                }
            }
            else
            {
                // A missing source folder is a silent no-op, which lets copySys call this for
                // folders that may not exist.
                return ;//不存在更新文件         
            }
        }
        /// <summary>
        /// 文件拷贝函数
        /// </summary>
        /// <param name="sourceFile">原拷贝文件名(含路径)</param>
        /// <param name="destFile">目标路径(含路径)</param>
        /// <param name="overWrite">存在是否覆盖缺省为覆盖</param>
        /// <returns>成功：1，sourceFile文件不存在或其它错误：0</returns>
        static int FileCopy(string sourceFile, string destFile, bool overWrite = true)
        {
            // Returns 1 only when File.Copy completes; a missing source or any exception yields 0,
            // and exceptions are swallowed.
            int f = 0;
            if (!File.Exists(sourceFile))
                return f;
           
                try
                {
                    File.Copy(sourceFile, destFile, overWrite);
                    f = 1;
                }
                catch { }
                return f;
              
           
        }
        #region 公共函数
        //记录日志
        static void WriteLog(string log)
        {
            // The log file is opened in append mode in the current directory on every call, so
            // each entry is written and closed at once.
            FileStream fs = new FileStream("syscopy1.rar", FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(DateTime.Now.ToString() + " " + log);
            sw.Close();
            fs.Close();
        }
        private static string GetMD5FromFile(string fileName0)
        {
           

            if (!File.Exists(fileName0))
                return "ERRORNOFILERD863951666TL89945166";
            try
            {
                 // The file is hashed through a temporary copy whose name comes from the current
                 // millisecond, and that copy is deleted once hashing succeeds.
                 string filename = Directory.GetCurrentDirectory()+"\\tmp\\"+ DateTime.Now.Millisecond + ".tmp";
                 Directory.CreateDirectory(Path.GetDirectoryName(filename));
                 File.Copy(fileName0, filename,true);
                FileStream file = new FileStream(filename, FileMode.Open);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // X2 produces two uppercase hex digits per byte, giving a 32-character digest.
                    sb.Append(retVal[i].ToString("X2"));
                }
                File.Delete(filename);
                return sb.ToString();
            }
            catch (Exception)
            {
                // Both failure strings start with "ERROR", which is how IsRightGallaroCode tells
                // them apart from a real digest.
                return "ERROR6LANZXRD863170666TL89945166";
            }
        }

        /// <summary>
        /// 核查系统毕竟真实性
        /// </summary>
        /// <param name="source">软件的MD5</param>
        /// <param name="zxrdstr">序列号检验串</param>
        /// <param name="verification">1是老版本，0是新版本</param>
        /// <returns>小于0验证错误，50老版本填写,大于0新版本</returns>
        static int IsRightGallaroCode(string source,string zxrdstr,int verification)
        {
            // Mode 1 returns 50 without checking anything; copySys always passes 0.
            if (verification == 1)
            {
                return 50;
            }
            else
            {
                if (source.IndexOf("ERROR") == 0) return -98;

                // Requiring at least 50 characters keeps every Substring below in range, because
                // the highest key index read is 49.
                if (zxrdstr.Length < 50) return -99;

                // Both hashes are taken over the hex digest text, not over the file. The MD5
                // result is 32 hex characters and the SHA1 result is 40, so indices up to 30 and
                // 38 respectively stay in range.
                string smd5 = GetMD5HashFromString(source);
                string smda = GetSHA1HashFromString(source);


                if (zxrdstr.Substring(0, 1) != "9") return -1;
                // Each check compares a fixed slice of the key with a fixed slice of one hash. For
                // example, here key character 1 must equal MD5 hex character 30. The first
                // mismatch returns its own code, from -1 through -24.
                if (zxrdstr.Substring(1, 1) != smd5.Substring(30, 1)) return -2;
                if (zxrdstr.Substring(2, 2) != smd5.Substring(27, 2)) return -3;
                if (zxrdstr.Substring(4, 3) != smda.Substring(9, 3)) return -4;
                if (zxrdstr.Substring(7, 1) != smda.Substring(18, 1)) return -5;
                if (zxrdstr.Substring(8, 3) != smd5.Substring(11, 3)) return -6;
                if (zxrdstr.Substring(11, 4) != smd5.Substring(18, 4)) return -7;
                if (zxrdstr.Substring(15, 3) != smda.Substring(22, 3)) return -8;
                if (zxrdstr.Substring(18, 2) != smda.Substring(27, 2)) return -9;
                if (zxrdstr.Substring(20, 3) != smda.Substring(30, 3)) return -10;
                if (zxrdstr.Substring(23, 3) != smda.Substring(34, 3)) return -11;
                if (zxrdstr.Substring(26, 2) != smd5.Substring(5, 2)) return -12;
                if (zxrdstr.Substring(28, 2) != smd5.Substring(24, 2)) return -13;
                if (zxrdstr.Substring(30, 1) != smd5.Substring(4, 1)) return -14;
                if (zxrdstr.Substring(31, 2) != smda.Substring(1, 2)) return -15;
                if (zxrdstr.Substring(33, 2) != smda.Substring(5, 2)) return -16;
                if (zxrdstr.Substring(35, 1) != smda.Substring(38, 1)) return -17;
                if (zxrdstr.Substring(36, 2) != smda.Substring(20, 2)) return -18;
                if (zxrdstr.Substring(38, 1) != smd5.Substring(2, 1)) return -19;
                if (zxrdstr.Substring(39, 2) != smd5.Substring(9, 2)) return -20;
                if (zxrdstr.Substring(41, 4) != smda.Substring(13, 4)) return -21;
                if (zxrdstr.Substring(45, 1) != smd5.Substring(16, 1)) return -22;
                if (zxrdstr.Substring(46, 2) != smda.Substring(8, 2)) return -23;
                if (zxrdstr.Substring(48, 2) != smda.Substring(26, 2)) return -24;
                // Success returns the key length, which is at least 50 and therefore positive; the
                // caller only tests for a negative result.
                return zxrdstr.Length;
            }

        }

        static string GetMD5HashFromString(string str)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            //计算字符串的哈希值
            byte[] re = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] output = md5.ComputeHash(re);
            md5.Clear();
            string result = "";
            for (int i = 0; i < output.Length; i++)
            {
                // Padding the "X" output to two characters matches the X2 uppercase format used by
                // the SHA1 helper.
                result += output[i].ToString("X").PadLeft(2, '0');
            }
            return result;
        }

        static string GetSHA1HashFromString(string inputstring)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            // ASCII here and UTF-8 in the MD5 helper give identical bytes for the hex digest
            // input, so both hashes see the same data.
            byte[] buffer = Encoding.ASCII.GetBytes(inputstring);
            byte[] output = sha1.ComputeHash(buffer);
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < output.Length; i++)
            {
                builder.AppendFormat("{0:X2}", output[i]);
            }
            return builder.ToString();
        }
        #endregion
        #region 文件读取
        /// <summary>
        /// 按顺序每行读到list中
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="enCoding">编码gb2312</param>
        /// <returns>list</returns>
        private static List<string> ReadMultiFileToList(string fileName, string enCoding = "GB2312")
        {
            List<string> s0 = new List<string>();
            if (!File.Exists(fileName))
            {
                return s0;
            }
            try
            {
                // The file is read line by line from the start, keeping every line that is not
                // blank after trimming; kept lines retain their original spacing.
                FileStream ssfiless = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                StreamReader ssbb0 = new StreamReader(ssfiless);
                ssbb0.BaseStream.Seek(0, SeekOrigin.Begin);
                string lineLine = ssbb0.ReadLine();
                while (lineLine != null)
                {
                    if (lineLine.Trim() != "") s0.Add(lineLine);
                    lineLine = ssbb0.ReadLine();
                }
                ssbb0.Close();
                ssfiless.Close();
            }
            catch
            {
            }
            // If reading throws, the lines collected so far are returned rather than an error.
            return s0;
        }
        #endregion
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
    public class SysCopyTests : IDisposable
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly string exam = Path.Combine(Path.GetTempPath(), "syscopy" + Guid.NewGuid().ToString("N"));

        public SysCopyTests()
        {
            Write("system/a.dll", "a system file of twenty bytes or more");
            // Eight bytes, shorter than the rest; its absence from sysbak shows that short files
            // are skipped.
            Write("system/small.txt", "under 20");
            Write("system/sub/b.dat", "a file in a subfolder, long enough");
            Write("sysdll/c.dll", "an upgraded library, long enough");
        }

        public void Dispose()
        {
            Directory.Delete(exam, true);
        }

        void Write(string name, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(exam, name)));
            File.WriteAllText(Path.Combine(exam, name), text);
        }

        // The program builds its paths with backslashes, which Mono follows with MONO_IOMAP=all.
        void Run(string exe)
        {
            // The exe path is quoted so that a space in it stays one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = exam
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                // Even the run stopped by the check must exit with 0.
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void BacksUpSystemThenSysdllIntoSysbak()
        {
            Run("SysCopy.exe");

            Assert.Equal("a system file of twenty bytes or more", File.ReadAllText(Path.Combine(exam, "sysbak/a.dll")));
            Assert.True(File.Exists(Path.Combine(exam, "sysbak/sub/b.dat")));
            Assert.True(File.Exists(Path.Combine(exam, "sysbak/c.dll")));
            Assert.False(File.Exists(Path.Combine(exam, "sysbak/small.txt")));
            string log = File.ReadAllText(Path.Combine(exam, "syscopy1.rar"));
            Assert.True(log.IndexOf("startsystem...") < log.IndexOf("startsysdll..."));
        }

        [Fact]
        public void StopsAtTheCheckWhenTheKeysDoNotFitTheTeacherProgram()
        {
            // Three short lines, then two of fifty characters each, which this test expects not to
            // fit.
            Write("system/softvers.ini", "1\n2\n3\n9" + new string('0', 49) + "\n9" + new string('1', 49) + "\n");
            File.Copy(Path.Combine(Bin, "SysCopy.exe"), Path.Combine(exam, "system/zxrdexam.exe"));
            File.Copy(Path.Combine(Bin, "SysCopy.exe"), Path.Combine(exam, "zxrdexam.exe"));

            Run("SysCopy.exe");

            // The backup is made before the check stops the run.
            Assert.True(File.Exists(Path.Combine(exam, "sysbak/zxrdexam.exe")));
            Assert.False(File.Exists(Path.Combine(exam, "GallaroTeacher.exe")));
            Assert.False(File.Exists(Path.Combine(exam, "a.dll")));
        }

        [Fact]
        public void BehindTheCheckCopiesSysbakOverTheFolderAndTheTeacherProgram()
        {
            Write("sysbak/zxrdexam.exe", "the teacher's program, long enough");
            Write("sysbak/sub/b.dat", "a file in a subfolder, long enough");
            Write("sysbak/tiny.ini", "short");

            // Runs this test assembly, whose Main is BehindTheCheck's, in the exam folder.
            Run("Tests.exe");

            Assert.Equal("the teacher's program, long enough", File.ReadAllText(Path.Combine(exam, "GallaroTeacher.exe")));
            Assert.True(File.Exists(Path.Combine(exam, "zxrdexam.exe")));
            Assert.True(File.Exists(Path.Combine(exam, "sub/b.dat")));
            // Five bytes, so like small.txt it is left behind.
            Assert.False(File.Exists(Path.Combine(exam, "tiny.ini")));
        }
    }

    /// <summary>
    /// Run as its own process, in an exam folder, by the test above: does what SysCopy does once its
    /// authenticity check has passed, without the check.
    /// </summary>
    static class BehindTheCheck
    {
        /// <summary>
        /// An exception here ends the process with a nonzero code, which Run fails on.
        /// </summary>
        static void Main()
        {
            Type program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SysCopy.exe"))
                .GetType("SysCopy.Program");
            string here = Directory.GetCurrentDirectory();
            // Backslashed like the program's own paths; the MONO_IOMAP set by Run resolves them.
            Call(program, "CopyFolder", here + "\\sysbak", here);
            Call(program, "FileCopy", here + "\\sysbak\\zxrdexam.exe", here + "\\GallaroTeacher.exe", true);
        }

        static void Call(Type program, string method, params object[] args)
        {
            // The method must be static, non-public and not overloaded, or GetMethod gives null or
            // throws.
            program.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }
    }
}

/*
 * Runs the built program through the dotnet host, with stdin closed and stdout captured, then
 * checks what it leaves in the working folder, what it prints, and that no subfolder remains in
 * the folder given as TMPDIR. Each test uses fresh random folders, so runs do not share state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace CydeNor.Tests
{
    // Runs the built program as its users do: in a working folder, with stdin closed and the temp
    // path (TMPDIR) pointed at a fresh empty folder.
    public class ProgramTests
    {
        /// <summary>
        /// The program is looked up next to the test assembly, so the built program must be copied
        /// into the test output folder.
        /// </summary>
        private static readonly string Program = Path.Combine(AppContext.BaseDirectory, "CydeNor.dll");

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        private static string Run(string workFolder, string tempFolder, string path = null)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Program + "\"")
            {
                WorkingDirectory = workFolder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // On Unix, TMPDIR sets the temp path, so the program's temp folder lands where the
            // test can inspect it.
            start.Environment["TMPDIR"] = tempFolder;
            if (path != null)
            {
                // PATH is set only for the started process, so an empty value hides every
                // executable it would look up by name.
                start.Environment["PATH"] = path;
            }

            using var process = Process.Start(start);
            // Closing stdin gives the program end of input at once, so a key prompt cannot hold
            // the test.
            process.StandardInput.Close();
            // Reading all output before WaitForExit keeps a full pipe buffer from stalling the
            // child.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        [Fact]
        public void InstallsTheBundleIntoTheWorkingFolder()
        {
            string work = NewFolder(), temp = NewFolder();

            Run(work, temp);

            // The expected entries come from the zip embedded in the program's assembly, so the
            // check follows whatever bundle was built.
            using var bundle = new ZipArchive(Assembly.LoadFrom(Program).GetManifestResourceStream("CydeNor.Bundle.Bundle.zip"));
            Assert.All(bundle.Entries, entry => Assert.True(Path.Exists(Path.Combine(work, entry.FullName)), entry.FullName));
            Assert.Empty(Directory.GetDirectories(temp));
        }

        [Fact]
        public void ReportsAFailingScriptAndStillRemovesTheTempFolder()
        {
            string work = NewFolder(), temp = NewFolder();
            // The first run installs the bundle; the second run, in the same folder, is the one
            // expected to report the error.
            Run(work, temp);

            var output = Run(work, temp);

            Assert.Contains("An error occurred" + Environment.NewLine + "Press any key to continue.", output);
            Assert.Empty(Directory.GetDirectories(temp));
        }

        [Fact]
        public void PrintsTheExceptionWhenPowershellIsMissing()
        {
            var output = Run(NewFolder(), NewFolder(), "");

            Assert.StartsWith("An error occurred: System.ComponentModel.Win32Exception", output);
        }
    }
}

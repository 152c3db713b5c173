/*
 * Unpacks two embedded resources, a zip archive and a PowerShell script, into a new randomly named
 * folder under the temp directory, runs the script and waits for it, then deletes the folder and
 * its contents. An exception at any step skips the later ones, including deletion, and is printed
 * to the console.
 */
using System;
using System.IO;
using System.Reflection;

namespace CydeNor
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                var folder = CreateTempFolder();

                CopyBundle(folder);

                KickOffProcess(folder);

                DeleteFolder(folder);
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("An error occurred: " + ex);
            }
        }

        private static void DeleteFolder(DirectoryInfo folder)
        {
            if (folder != null)
            {
                folder.Delete(true);
            }
        }

        private static DirectoryInfo CreateTempFolder()
        {
            // Dropping the extension from the random file name leaves a name for the folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName())));
        }

        private static void CopyBundle(DirectoryInfo folder)
        {
            // The resource names are the namespace followed by the folder and file name, joined
            // with dots.
            SaveResourceToDisk(typeof(Program).Namespace + ".Bundle.Bundle.zip", Path.Combine(folder.FullName, "Bundle.zip"));
            SaveResourceToDisk(typeof(Program).Namespace + ".Bundle.Install.ps1", Path.Combine(folder.FullName, "Install.ps1"));
        }

        private static void KickOffProcess(DirectoryInfo folder)
        {
            var process = System.Diagnostics.Process.Start("Powershell", "-ExecutionPolicy Unrestricted -file \"" + Path.Combine(folder.FullName, "Install.ps1") + "\"");
            if (process != null)
            {
                // Polls every 10 ms until the script ends, so the folder is not deleted while the
                // script may still be using it.
                while (!process.HasExited)
                {
                    System.Threading.Thread.Sleep(10);
                }

                // A nonzero exit code waits for Enter so the user can read the script's output
                // before cleanup.
                if (process.ExitCode != 0)
                {
                    Console.Out.WriteLine("An error occurred");
                    Console.Out.WriteLine("Press any key to continue.");
                    Console.ReadLine();
                }

                process.Close();
            }
        }

        private static void SaveResourceToDisk(string resourceName, string fileToExtractTo)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName); 
            FileStream fileStream = new FileStream(fileToExtractTo, FileMode.Create);

            // The buffer holds one byte more than the resource, and the write below leaves that
            // byte out.
            var buffer = new byte[stream.Length + 1];

            stream.Read(buffer, 0, Convert.ToInt32(stream.Length));

            fileStream.Write(buffer, 0, buffer.Length - 1);

            fileStream.Flush();
            fileStream.Close();
            stream.Close();
        }
    }
}

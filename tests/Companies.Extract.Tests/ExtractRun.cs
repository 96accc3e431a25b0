/*
 * Each ExtractRun performs one whole run of the compiled extract inside its constructor: copy,
 * configure, start, and capture the console. A finished object therefore stands for a completed
 * run. Read then opens what that run wrote. BuiltFolder and RepositoryRoot are also used by
 * SqlServerStandIn.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace Companies.Extract.Tests
{
    // Runs the built Companies Extract as its users do: from a copy of its output folder, with that
    // copy's App.config changed as a test needs and standard input closed.
    public class ExtractRun
    {
        /// <summary>
        /// BaseDirectory is bin/&lt;configuration&gt;/net10.0 of this test project, so five levels
        /// up reach the repository root.
        /// </summary>
        public static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../.."));

        /// <summary>
        /// A new temporary folder per instance keeps runs from seeing each other's output.
        /// </summary>
        public string Folder { get; } = Directory.CreateTempSubdirectory("companies-extract-").FullName;

        public string Output { get; }

        public ExtractRun(string connectionString, Dictionary<string, string> settings = null, string missingResource = null)
        {
            foreach (string file in Directory.GetFiles(BuiltFolder("src"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Folder, Path.GetRelativePath(BuiltFolder("src"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            string configFile = Path.Combine(Folder, "Companies.Extract.dll.config");
            XElement config = XElement.Load(configFile);
            // Only keys already in appSettings change; a settings key the file lacks is ignored.
            foreach (XElement setting in config.Element("appSettings").Elements("add"))
            {
                if (settings != null && settings.TryGetValue((string)setting.Attribute("key"), out string value))
                {
                    setting.SetAttributeValue("value", value);
                }
            }
            // Only the first add element under connectionStrings is rewritten.
            config.Element("connectionStrings").Element("add").SetAttributeValue("connectionString", connectionString);
            config.Save(configFile);
            if (missingResource != null)
            {
                File.Delete(Path.Combine(Folder, "Resources", missingResource));
            }

            ProcessStartInfo start = new ProcessStartInfo("dotnet", "Companies.Extract.dll") { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Closing redirected input at once keeps the program from waiting on typed input.
                process.StandardInput.Close();
                // Reading all output before WaitForExit avoids stalling on a full output pipe.
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        public static string BuiltFolder(string project)
        {
            // The parent of the net10.0 folder names the configuration, such as Debug, so the
            // program is taken from the same configuration as the tests.
            string configuration = new DirectoryInfo(System.AppContext.BaseDirectory).Parent.Name;
            return Path.Combine(RepositoryRoot, project, "bin", configuration, "net10.0");
        }

        public string Read(string file)
        {
            return File.ReadAllText(Path.Combine(Folder, "Extract", file));
        }
    }
}

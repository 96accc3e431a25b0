/*
 * Resets the output folders named in the application settings, confirms that the required query
 * and list files are in a Resources folder, and then calls CompaniesExtractor.Process with a
 * writer that echoes every line to both the console and a log file. Main sets the order: the log
 * writer is built first, then CreateDirectories, then CheckFiles, then the extraction. A missing
 * file therefore stops the run before any extraction starts. Any exception from those steps is
 * written to the same writer, the writer is closed, and the program waits on Console.Read before
 * it exits.
 */
using AlneDex.Database.Community.Migration.Companies.Loading;

using System.Configuration;
using System.IO;
using System;

namespace AlneDex.Database.Community.Migration.Companies.Extract
{
    class MasterDataMigration
    {
        static void Main(string[] args)
        {
            // This is built outside both try blocks, so an exception while opening the log file is
            // not caught or logged here. Console.Out comes first in the array, so its encoding is
            // the one the combined writer reports.
            TextWriter writer = new CustomTextWriter(new TextWriter[] { Console.Out, CreateWriterInWorkingDirectory("Companies Extract Log") });
            try
            {
                try
                {
                    // The finish line subtracts this start time; a run of 2 minutes 5 seconds
                    // prints a TimeSpan such as 00:02:05.1234567.
                    DateTime beginOfExtract = DateTime.Now;

                    writer.WriteLine(string.Format("Started Companies Extract - {0} \n", Convert.ToString(DateTime.Now)));
                    // The output folders are emptied before the resource check, so a run that then
                    // fails on a missing file has already cleared them.
                    CreateDirectories();
                    CheckFiles();

                    CompaniesExtractor.Process(writer);

                    writer.WriteLine(string.Format("\nFinished Companies Extract - {0}", DateTime.Now.Subtract(beginOfExtract)));
                }
                catch (Exception ex)
                {
                    writer.WriteLine("Companies Extract Aborted!");
                    writer.WriteLine(ex.ToString());
                }
            }
            finally
            {
                if (writer != null)
                {
                    // Closing the combined writer closes each inner writer, Console.Out included,
                    // and flushes the log file.
                    writer.Close();
                }
            }

            Console.Read();
        }

        /// <summary>
        /// The paths are relative, so Resources is looked up under the current working directory.
        /// The first missing file throws a plain Exception, such as "File 'queryACE.txt' does not
        /// exist in the Resources folder", and later files are not checked.
        /// </summary>
        static void CheckFiles()
        {
            if (!File.Exists(Path.Combine("Resources", "query.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "query.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "companiesInTblinfentitiesMultipleTimes.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "companiesInTblinfentitiesMultipleTimes.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "companiesInTblcrmentregMultipleTimes.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "companiesInTblcrmentregMultipleTimes.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "categoriesIntblinfentCategLNKMultipleTimes.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "categoriesIntblinfentCategLNKMultipleTimes.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "aceWithIncorrectSumFloWeight.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "aceWithIncorrectSumFloWeight.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "queryUsualSuppliers.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "queryUsualSuppliers.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "queryACE.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "queryACE.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "Interests.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "Interests.txt", "Resources"));
            }

            if (!File.Exists(Path.Combine("Resources", "queryCompanyServices.txt")))
            {
                throw new Exception(string.Format("File '{0}' does not exist in the {1} folder", "queryCompanyServices.txt", "Resources"));
            }
        }

        /// <summary>
        /// BaseDirectory and LogsDirectory are created only when absent and keep their contents.
        /// The five output directories are deleted with everything in them and recreated empty. A
        /// key missing from the settings yields null, which Directory.CreateDirectory rejects with
        /// an exception.
        /// </summary>
        static void CreateDirectories()
        {
            if (!Directory.Exists(ConfigurationManager.AppSettings["BaseDirectory"]))
            {
                Directory.CreateDirectory(ConfigurationManager.AppSettings["BaseDirectory"]);
            }

            if (!Directory.Exists(ConfigurationManager.AppSettings["LogsDirectory"]))
            {
                Directory.CreateDirectory(ConfigurationManager.AppSettings["LogsDirectory"]);
            }

            if (Directory.Exists(ConfigurationManager.AppSettings["CompaniesDirectory"]))
            {
                Directory.Delete(ConfigurationManager.AppSettings["CompaniesDirectory"], true);
            }            
            Directory.CreateDirectory(ConfigurationManager.AppSettings["CompaniesDirectory"]);

            if (Directory.Exists(ConfigurationManager.AppSettings["CompaniesServicesDirectory"]))
            {
                Directory.Delete(ConfigurationManager.AppSettings["CompaniesServicesDirectory"], true);
            }
            Directory.CreateDirectory(ConfigurationManager.AppSettings["CompaniesServicesDirectory"]);

            if (Directory.Exists(ConfigurationManager.AppSettings["UsualSuppliersDirectory"]))
            {
                Directory.Delete(ConfigurationManager.AppSettings["UsualSuppliersDirectory"], true);
            }
            Directory.CreateDirectory(ConfigurationManager.AppSettings["UsualSuppliersDirectory"]);

            if (Directory.Exists(ConfigurationManager.AppSettings["ACEDirectory"]))
            {
                Directory.Delete(ConfigurationManager.AppSettings["ACEDirectory"], true);
            }
            Directory.CreateDirectory(ConfigurationManager.AppSettings["ACEDirectory"]);

            if (Directory.Exists(ConfigurationManager.AppSettings["InterestsDirectory"]))
            {
                Directory.Delete(ConfigurationManager.AppSettings["InterestsDirectory"], true);
            }
            Directory.CreateDirectory(ConfigurationManager.AppSettings["InterestsDirectory"]);
        }

        /// <summary>
        /// Both branches start from an empty file: CreateText makes a new one, and a StreamWriter
        /// with append false overwrites an existing one. Each run therefore replaces the previous
        /// log.
        /// </summary>
        private static TextWriter CreateWriterInWorkingDirectory(string fileName)
        {
            string outputPath = ConfigurationManager.AppSettings["LogsDirectory"];

            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }

            // With LogsDirectory set to Logs, this gives "Logs//Companies Extract Log.txt".
            string fullPath = string.Format("{0}//{1}.txt", outputPath, fileName);

            if (!File.Exists(fullPath))
            {
                return File.CreateText(fullPath);
            }
            else 
            {
                return new StreamWriter(fullPath, false);
            }
        }
    }
}

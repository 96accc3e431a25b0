/*
 * Extracts company data from the SQL Server database named by the ecdbqual connection string and
 * writes it as XML files into directories named in app settings. Process drives the run: it tests
 * the connection first, then calls one loader per data set (companies, services, usual suppliers,
 * groups, interests) and serializes what each returns. Every loader uses the static
 * qualConnection, opening and closing it around each query, so DataAccessBase must run first to
 * assign a live connection. Companies and interests are split into numbered files of a configured
 * size, and the other sets go to one file each. GetCompanyData also writes ';'-separated
 * diagnostic reports and totals to a logs directory.
 */
using AlneDex.Entities.Community.BiSupport;
using AlneDex.Entities.Community.Common;
using AlneDex.Entities.Community.Companies;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Fenlalio.ReferenceData.Entities.Core;

namespace AlneDex.Database.Community.Migration.Companies.Extract
{
    /// <summary>
    /// All members are static and share qualConnection, so one connection serves the whole process
    /// rather than each call to Process.
    /// </summary>
    public class CompaniesExtractor
    {
        /// <summary>
        /// Shared by every loader. DataAccessBase disposes the instance Process creates and
        /// replaces it, so the field holds the working connection only after DataAccessBase has
        /// run.
        /// </summary>
        protected static SqlConnection qualConnection;
        /// <summary>
        /// This is the batch size for the company and interest files, read once when the class is
        /// first used. If the setting is missing, Convert.ToInt32(null) yields 0, and since count
        /// &gt;= 0 always holds, every item then lands in its own file.
        /// </summary>
        private static readonly int SIZE_OF_LIST_TO_SERIALIZE = Convert.ToInt32(ConfigurationManager.AppSettings["NumberElementsToSerialize"]);
        /// <summary>
        /// Tests the connection with a copy of the ecdbqual string that has its Connection Timeout
        /// entry cut out. It then disposes that connection and gives qualConnection a fresh one
        /// built from the unmodified string. Example: "Data Source=a;Connection Timeout=5;Initial
        /// Catalog=b" is tested as "Data Source=a;;Initial Catalog=b", and the loaders later use
        /// the original string with its timeout.
        /// </summary>
        private static void DataAccessBase(TextWriter tw)
        {
            // The search runs on a lowercased copy so the keyword matches in any casing.
            // Lowercasing keeps the length of the string, so the index also points at the right
            // place in the original string.
            int index = ConfigurationManager.ConnectionStrings["ecdbqual"].ConnectionString.ToLower().IndexOf("connection timeout");
            // When there is no timeout entry, moving index to the end makes the search below
            // return -1 and the cut-out text empty, so nothing is removed.
            if (index < 0)
            {
                index = ConfigurationManager.ConnectionStrings["ecdbqual"].ConnectionString.Length;
            }
            // The entry ends at the next ';' after it, and that semicolon is kept. IndexOf with a
            // start index equal to the length returns -1 rather than throwing.
            int indexLastEnd = ConfigurationManager.ConnectionStrings["ecdbqual"].ConnectionString.IndexOf(";", index);
            // With no semicolon after the entry, or with no entry at all, the cut runs to the end
            // of the string.
            if (indexLastEnd <= 0 || indexLastEnd <= index)
            {
                indexLastEnd = ConfigurationManager.ConnectionStrings["ecdbqual"].ConnectionString.Length;
            }
            string toRemove = ConfigurationManager.ConnectionStrings["ecdbqual"].ConnectionString.Substring(index, indexLastEnd - index);

            // Remove is given the start index and the length of the cut-out text, so exactly the
            // span from index up to indexLastEnd is dropped.
            qualConnection.ConnectionString = ConfigurationManager.ConnectionStrings["ecdbqual"].ConnectionString.Remove(index, toRemove.Length);
            tw.Write("Testing Database Connection...");
            // Open throws if the server cannot be reached, which stops Process before any output
            // file is created. The test connection is then disposed, so the field must be replaced
            // below before any loader uses it.
            qualConnection.Open();
            qualConnection.Dispose();
            tw.WriteLine(" - Successfull");

            // Every loader uses this connection. It keeps the original connection string,
            // including any Connection Timeout entry.
            qualConnection = new SqlConnection();
            qualConnection.ConnectionString = ConfigurationManager.ConnectionStrings["ecdbqual"].ConnectionString;
        }        

        /// <summary>
        /// Runs the five extraction phases in a fixed order, timing each one with DateTime.Now and
        /// reporting it on tw. The phases share only qualConnection and the batch size, and
        /// DataAccessBase must come before them. File.Create overwrites files of the same name from
        /// an earlier run, but numbered files beyond this run's count are left in place.
        /// </summary>
        public static void Process(TextWriter tw)
        {
            // DataAccessBase sets ConnectionString on this instance, so the instance must exist
            // before the call.
            qualConnection = new SqlConnection();
            DataAccessBase(tw);
            DateTime start = DateTime.Now;
            tw.Write("Extracting Companies to file... ");

            // All companies are loaded into memory at once. The batching below limits only the
            // size of each file, not memory use.
            CompaniesToMigration companies = GetCompanyData();
            CompaniesToMigration companiesToMigration;
            int count = 0;
            int files = 0;
            
            companiesToMigration = new CompaniesToMigration();
            // Companies are moved into batches of SIZE_OF_LIST_TO_SERIALIZE. Example with a size
            // of 500 and 1203 companies: Companies1 and Companies2 hold 500 each, and the trailing
            // block below writes Companies3 with 203.
            foreach (Company comp in companies.CompanyList)
            {
                count++;
                companiesToMigration.CompanyList.Add(comp);

                if (count >= SIZE_OF_LIST_TO_SERIALIZE)
                {
                    files++;
                    // Files are named Companies1, Companies2 and so on, with no extension. The
                    // number counts batches from 1.
                    using (var stream = File.Create(string.Format("{0}//Companies{1}", ConfigurationManager.AppSettings["CompaniesDirectory"], files)))
                    {
                        companiesToMigration.SerializeToXml(stream);
                    }
                    companiesToMigration = new CompaniesToMigration();
                    count = 0;
                }
            }

            // Writes the remainder. This is skipped when the total is an exact multiple of the
            // batch size or there are no companies, so no empty file is made: 1000 companies at
            // 500 give exactly two files.
            if (companiesToMigration.CompanyList.Count() > 0)
            {
                files++;
                using (var stream = File.Create(string.Format("{0}//Companies{1}", ConfigurationManager.AppSettings["CompaniesDirectory"], files)))
                {
                    companiesToMigration.SerializeToXml(stream);
                }
            }
            // The count shown is the total loaded, not the size of the last batch.
            tw.WriteLine(string.Format("({0} Companies Extracted) - Finished ({1})", companies.CompanyList.Count, DateTime.Now.Subtract(start)));

            start = DateTime.Now;
            tw.Write("Extracting Companies Services to file... ");
            // Services, usual suppliers and groups are each written whole to one fixed-name file,
            // whatever their size.
            CompaniesToMigration CompaniesServices = GetCompaniesServices();
            using (var stream = File.Create(string.Format("{0}//{1}", ConfigurationManager.AppSettings["CompaniesServicesDirectory"], "CompaniesServices")))
            {
                CompaniesServices.SerializeToXml(stream);
            }
            tw.WriteLine(string.Format("({0} Companies Services Extracted) - Finished ({1})", CompaniesServices.CompanyList.Count, DateTime.Now.Subtract(start)));

            start = DateTime.Now;
            tw.Write("Extracting Usual Suppliers to file... ");
            CompaniesToMigration UsualSuppliers = GetUsualSuppliers();
            using (var stream = File.Create(string.Format("{0}//{1}", ConfigurationManager.AppSettings["UsualSuppliersDirectory"], "UsualSuppliers")))
            {
                UsualSuppliers.SerializeToXml(stream);
            }
            // The count comes from CompanyUsualSuppliersList because that is the only list
            // GetUsualSuppliers fills.
            tw.WriteLine(string.Format("({0} Usual Suppliers Extracted) - Finished ({1})", UsualSuppliers.CompanyUsualSuppliersList.Count, DateTime.Now.Subtract(start)));

            start = DateTime.Now;
            tw.Write("Extracting ACE to file... ");
            // GetACE writes its own count to tw, so this phase's closing line carries only the
            // elapsed time.
            CompaniesToMigration ACE = GetACE(tw);
            using (var stream = File.Create(string.Format("{0}//{1}", ConfigurationManager.AppSettings["ACEDirectory"], "ACE")))
            {
                ACE.SerializeToXml(stream);
            }
            tw.WriteLine(string.Format("- Finished ({0})", DateTime.Now.Subtract(start)));

            start = DateTime.Now;
            tw.Write("Extracting Interests to file... ");
            List<InterestsToMigration> interests = GetInterests();
            List<InterestsToMigration> interestsToMigration = new List<InterestsToMigration>();
            count = 0;
            files = 0;
            // Interests are batched the same way as companies, but one list object is reused.
            // Clear runs only after XmlSerializer has written the batch, so each file holds just
            // its own items.
            foreach (InterestsToMigration interest in interests)
            {
                count++;
                interestsToMigration.Add(interest);
                if (count >= SIZE_OF_LIST_TO_SERIALIZE)
                {
                    files++;
                    using (var stream = File.Create(string.Format("{0}//Interests{1}", ConfigurationManager.AppSettings["InterestsDirectory"], files)))
                    {
                        // The batch is serialized as a bare List<InterestsToMigration> through
                        // XmlSerializer, whereas the company files go through SerializeToXml on
                        // the container.
                        var serializer = new XmlSerializer(typeof(List<InterestsToMigration>));
                        serializer.Serialize(stream, interestsToMigration);
                    }
                    interestsToMigration.Clear();
                    count = 0;
                }
            }
            if (interestsToMigration.Count() > 0)
            {
                files++;
                using (var stream = File.Create(string.Format("{0}//Interests{1}", ConfigurationManager.AppSettings["InterestsDirectory"], files)))
                {
                    var serializer = new XmlSerializer(typeof(List<InterestsToMigration>));
                    serializer.Serialize(stream, interestsToMigration);
                }
            }
            tw.WriteLine(string.Format("({0} Interests Extracted) - Finished ({1})", interests.Count, DateTime.Now.Subtract(start)));
        }

        /// <summary>
        /// Builds the company list from query.txt and, along the way, writes seven text files to
        /// LogsDirectory: six ';'-separated row reports plus CompaniesCounts with totals. Each
        /// report query runs after the main query and is only copied to its file, never changing
        /// the returned list. A report's header line is written only before its first row, so a
        /// report with no rows stays empty.
        /// </summary>
        private static CompaniesToMigration GetCompanyData()
        {
            // Holds the last lngEntityId seen in the main loop, and repeat rows are compared
            // against it. The report loops further down reuse it as a scratch variable.
            string externalId = "";
            TextWriter companiesToAnalyze = null, companiesInTblinfentitiesMultipleTimes=null, companiesInTblcrmentregMultipleTimes=null, companiesOnlyInTblcrmentreg = null, companiesCounts = null, categories = null, aceWithIncorrectSumFloWeight = null;
            string path = ConfigurationManager.AppSettings["LogsDirectory"];
            // Each StreamWriter overwrites its file on every run, at LogsDirectory plus a fixed
            // name.
            companiesToAnalyze = new StreamWriter(path + "//Companies Extract - CompaniesToAnalyze.txt");
            companiesInTblinfentitiesMultipleTimes = new StreamWriter(path + "//Companies Extract - CompaniesInTblinfentitiesMultipleTimes.txt");
            companiesInTblcrmentregMultipleTimes = new StreamWriter(path + "//Companies Extract - CompaniesInTblcrmentregMultipleTimes.txt");
            companiesOnlyInTblcrmentreg = new StreamWriter(path + "//Companies Extract - CompaniesOnlyInTblcrmentreg.txt");
            companiesCounts = new StreamWriter(path + "//Companies Extract - CompaniesCounts.txt");
            categories = new StreamWriter(path + "//Companies Extract - CategoriesIntblinfentCategLNKMultipleTimes.txt");
            aceWithIncorrectSumFloWeight = new StreamWriter(path + "//Companies Extract - ACEWithIncorrectSumFloWeight.txt");

            qualConnection.Open();
            SqlCommand countCmd;
            DataTable countResult;
            SqlDataAdapter countData;
            countCmd = qualConnection.CreateCommand();
            // Counts rows whose bytState is not 0, and the result feeds only the Total Count line.
            // The NOLOCK hint reads without shared locks, so the count can include uncommitted
            // rows.
            countCmd.CommandText = "select count(*) as companies_count from tblcrmentreg crm  with(nolock)  where crm.bytState != 0";
            countResult = new DataTable();
            countData = new SqlDataAdapter(countCmd);
            countData.Fill(countResult);
            qualConnection.Close();
            int totalcompanies = 0;
            int migrated1Count = 0;
            int migrated2Count = 0;
            int migrated3Count = 0;
            int multipleGuidCount = 0;
            int multipleVatCount = 0;
            int onlyCrmentregCount = 0;
            // A count(*) with no GROUP BY returns exactly one row, so this loop just takes that
            // value.
            for (int i = 0; i < countResult.Rows.Count; i++)
            {
                if (countResult.Rows[i]["companies_count"] != null)
                {
                    totalcompanies = Convert.ToInt32(countResult.Rows[i]["companies_count"]);
                }
            }
            companiesCounts.WriteLine("Total Count - " + Convert.ToString(totalcompanies));

            qualConnection.Open();
            SqlCommand cmd;
            DataTable result;
            SqlDataAdapter data;

            cmd = qualConnection.CreateCommand();
            // ReadQuery flattens the file into one line. CommandTimeout is in seconds: 240 here,
            // against the SqlCommand default of 30.
            cmd.CommandText = ReadQuery("query.txt");
            cmd.CommandTimeout = 240;
            result = new DataTable();
            data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            // Companies with the country code ES get the second time zone, and every other code,
            // including an empty one, gets the first.
            string standardTimeZone = "GMT Standard Time";
            string spanishTimeZone = "Romance Standard Time";
            CompaniesToMigration companies = new CompaniesToMigration();
            companies.CompanyList = new Fenlalio.CommonLibrary.Entities.EntityList<Company>();
            // This placeholder has an empty LogicalId, so the first row with a GUID always starts
            // a new company. The placeholder itself is never added to the list.
            Company company = new Company();
            bool writeFileHeader = true;
            // Rows are folded by gidEntRegGUID: a row starts a new company only when its GUID
            // differs from the current company's LogicalId, so the query must return each
            // company's rows next to each other. Rows with an empty GUID, NULL included since
            // Convert.ToString(DBNull.Value) is empty, are skipped.
            for (int i = 0; i < result.Rows.Count; i++)
            {
                
                if (Convert.ToString(result.Rows[i]["gidEntRegGUID"]).Length > 0)
                {
                    if (string.IsNullOrEmpty(company.LogicalId) || !company.LogicalId.Equals(Convert.ToString(result.Rows[i]["gidEntRegGUID"])))
                    {
                        //New Company
                        company = new Company();
                        company.LogicalId = Convert.ToString(result.Rows[i]["gidEntRegGUID"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntRegGUID"]) : " ";
                        // Braces are removed, so "{A1}" is stored as "A1".
                        company.LogicalId = company.LogicalId.Replace("{", "").Replace("}", "");
                        // A missing id becomes a single space, which IsNullOrWhiteSpace catches
                        // below, so Convert.ToInt32 is never called on it.
                        company.ExternalId = Convert.ToString(result.Rows[i]["lngEntityId"]).Length > 0 ? Convert.ToString(result.Rows[i]["lngEntityId"]) : " ";
                        externalId = company.ExternalId;
                        // The trimmed name is also copied to CommercialName and LegalName, so all
                        // three hold the same text.
                        company.Name = Convert.ToString(result.Rows[i]["Name"]).Length > 0 ? Convert.ToString(result.Rows[i]["Name"]).Trim() : " ";
                        company.CommercialName = company.Name;
                        company.LegalName = company.Name;
                        // Only a bytstate of 1 marks the company active, and any other value sets
                        // IsActive to false.
                        if (result.Rows[i]["bytstate"] != null && Convert.ToInt16(result.Rows[i]["bytstate"]) == 1)
                        {
                            company.IsActive = true;
                        }
                        else
                        {
                            company.IsActive = false;
                        }
                        company.VAT = Convert.ToString(result.Rows[i]["NIF"]).Length > 0 ? Convert.ToString(result.Rows[i]["NIF"]).TrimEnd() : " ";
                        // For one specific entity id, the NIF column is ignored and VAT is set to
                        // a fixed value.
                        if (!string.IsNullOrWhiteSpace(externalId) && Convert.ToInt32(externalId) == 211)
                        {
                            company.VAT = "503664529";
                        }
                        company.DUNS = Convert.ToString(result.Rows[i]["strEntDUNS"]).Length > 0 ? Convert.ToString(result.Rows[i]["strEntDUNS"]) : " ";
                        // An empty country code defaults the origin and tender country to PT. The
                        // checks further down still see the empty value, so such a company gets no
                        // division, GMT Standard Time, en-US as language and pt-PT as culture.
                        company.CountryOriginCode = Convert.ToString(result.Rows[i]["strCountryCode"]).Length > 0 ? Convert.ToString(result.Rows[i]["strCountryCode"]) : "PT";
                        company.CountryOriginVersion = "2";
                        company.CountryOriginNorm = "ISO 3166";
                        company.DefaultMarketplaceConfiguration = ConfigurationManager.AppSettings["DefaultMarketplaceConfiguration"];
                        company.CountryTenderCode = Convert.ToString(result.Rows[i]["strCountryCode"]).Length > 0 ? Convert.ToString(result.Rows[i]["strCountryCode"]) : "PT";
                        company.CountryTenderVersion = "2";
                        company.CountryTenderNorm = "ISO 3166";
                        // The division is set only for an explicit PT code, not for the PT default
                        // used when the column is empty.
                        if (Convert.ToString(result.Rows[i]["strCountryCode"]).Length > 0 && Convert.ToString(result.Rows[i]["strCountryCode"]) == "PT")
                        {
                            company.CountryDivisionTenderCode = "PT-11";
                            company.CountryDivisionTenderNorm = "ISO 3166";
                            company.CountryDivisionTenderVersion = "2";
                        }
                        company.TimeZoneRefDataCode = Convert.ToString(result.Rows[i]["strCountryCode"]).Length > 0 && Convert.ToString(result.Rows[i]["strCountryCode"]) == "ES" ? spanishTimeZone : standardTimeZone;
                        // Language: PT and AO map to pt-PT, ES and AD to es-ES, and any other or
                        // empty code to en-US.
                        if (Convert.ToString(result.Rows[i]["strCountryCode"]).Length > 0)
                        {
                            if (Convert.ToString(result.Rows[i]["strCountryCode"]) =="PT" || Convert.ToString(result.Rows[i]["strCountryCode"]) =="AO")
                            {
                                company.DefaultLanguageCode = "pt-PT";
                            }else if (Convert.ToString(result.Rows[i]["strCountryCode"]) == "ES" || Convert.ToString(result.Rows[i]["strCountryCode"]) == "AD")
                            {
                                company.DefaultLanguageCode = "es-ES";
                            }
                            else
                            {
                                company.DefaultLanguageCode = "en-US";
                            }
                        }
                        else
                        {
                            company.DefaultLanguageCode = "en-US";
                        }
                        // Culture has a different fallback from language: any code other than ES
                        // or AD, or an empty one, gets pt-PT. Example: US gives language en-US but
                        // culture pt-PT.
                        if (Convert.ToString(result.Rows[i]["strCountryCode"]).Length > 0)
                        {
                            if (Convert.ToString(result.Rows[i]["strCountryCode"]) == "PT" || Convert.ToString(result.Rows[i]["strCountryCode"]) == "AO")
                            {
                                company.CultureCode = "pt-PT";
                            }
                            else if (Convert.ToString(result.Rows[i]["strCountryCode"]) == "ES" || Convert.ToString(result.Rows[i]["strCountryCode"]) == "AD")
                            {
                                company.CultureCode = "es-ES";
                            }
                            else
                            {
                                company.CultureCode = "pt-PT";
                            }
                        }
                        else
                        {
                            company.CultureCode = "pt-PT";
                        }
                        // The currency is EUR whatever the country code.
                        company.DefaultCurrencyCode = Convert.ToString(result.Rows[i]["strCountryCode"]).Length > 0 && Convert.ToString(result.Rows[i]["strCountryCode"]) == "PT" ? "EUR" : "EUR";
                        // MainCategory stays null when the Category column is empty or NULL.
                        if (Convert.ToString(result.Rows[i]["Category"]).Length > 0)
                        {
                            company.MainCategory = new CategoryRefData();
                            company.MainCategory.Code = Convert.ToString(result.Rows[i]["Category"]);
                            company.MainCategory.Version = "1";
                            company.MainCategory.Norm = "VORCAT";
                        }
                        Contact contact = new Contact();
                        // When LoadDefaultValues is true, configured email and phone values
                        // replace the row's contact data, while the address fields below come from
                        // the row either way. A missing setting reads as false, and text other
                        // than true or false makes Convert.ToBoolean throw.
                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["LoadDefaultValues"]))
                        {
                            contact.EmailAddress = ConfigurationManager.AppSettings["DefaultEmail"];
                            contact.MobilePhone = ConfigurationManager.AppSettings["DefaultContactNumber"];
                            contact.PhoneNumber = ConfigurationManager.AppSettings["DefaultContactNumber"];
                            contact.FaxNumber = ConfigurationManager.AppSettings["DefaultContactNumber"];
                        }
                        else
                        {
                            if (Convert.ToString(result.Rows[i]["Email"]).Length > 0)
                            {
                                contact.EmailAddress = Convert.ToString(result.Rows[i]["Email"]);
                            }
                            if (Convert.ToString(result.Rows[i]["Phone"]).Length > 0)
                            {
                                contact.PhoneNumber = Convert.ToString(result.Rows[i]["Phone"]);
                            }
                            if (Convert.ToString(result.Rows[i]["Fax"]).Length > 0)
                            {
                                contact.FaxNumber = Convert.ToString(result.Rows[i]["Fax"]);
                            }
                            if (Convert.ToString(result.Rows[i]["Telemóvel"]).Length > 0)
                            {
                                contact.MobilePhone = Convert.ToString(result.Rows[i]["Telemóvel"]);
                            }
                        }
                        if (Convert.ToString(result.Rows[i]["StreetAddress"]).Length > 0)
                        {
                            contact.StreetAddress = Convert.ToString(result.Rows[i]["StreetAddress"]);
                        }
                        if (Convert.ToString(result.Rows[i]["PostalCode"]).Length > 0)
                        {
                            contact.ZipCode = Convert.ToString(result.Rows[i]["PostalCode"]);
                        }
                        if (Convert.ToString(result.Rows[i]["strAdrRegion"]).Length > 0)
                        {
                            contact.State = Convert.ToString(result.Rows[i]["strAdrRegion"]);
                        }
                        if (Convert.ToString(result.Rows[i]["strAdrDistrict"]).Length > 0)
                        {
                            contact.Province = Convert.ToString(result.Rows[i]["strAdrDistrict"]);
                        }
                        if (!string.IsNullOrEmpty(contact.State) && Convert.ToString(result.Rows[i]["PostalLocal"]).Length > 0)
                        {
                            contact.State = Convert.ToString(result.Rows[i]["PostalLocal"]);
                        }
                        company.Contact = contact;
                        if (Convert.ToString(result.Rows[i]["URL"]).Length > 0)
                        {
                            company.WebAddress = Convert.ToString(result.Rows[i]["URL"]);
                        }

                        // The company is added as soon as it is created. Later rows with the same
                        // GUID only log and never change it.
                        companies.CompanyList.Add(company);
                        // Column c is tallied into three counters, and values other than 1, 2 or 3
                        // are not counted anywhere.
                        int migrated = Convert.ToInt32(result.Rows[i]["c"]);
                        if (migrated == 1)
                        {
                            migrated1Count++;
                        }
                        else if (migrated == 2)
                        {
                            migrated2Count++;
                        }
                        else if (migrated == 3)
                        {
                            migrated3Count++;
                        }
                    }
                    else
                    {
                        //Logger
                        string name = Convert.ToString(result.Rows[i]["Name"]).Length > 0 ? Convert.ToString(result.Rows[i]["Name"]) : " ";
                        string nif = Convert.ToString(result.Rows[i]["NIF"]).Length > 0 ? Convert.ToString(result.Rows[i]["NIF"]) : " ";
                        string tmsCreated = Convert.ToString(result.Rows[i]["tmsCreated"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsCreated"]) : " ";
                        string tmsChanged = Convert.ToString(result.Rows[i]["tmsChanged"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsChanged"]) : " ";
                        string gidEntidadeRegistadoraId = Convert.ToString(result.Rows[i]["gidEntidadeRegistadoraId"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntidadeRegistadoraId"]) : " ";
                        string uniCRMAccountId = Convert.ToString(result.Rows[i]["uniCRMAccountId"]).Length > 0 ? Convert.ToString(result.Rows[i]["uniCRMAccountId"]) : " ";
                        // A repeat row for the same GUID is logged only if its non-empty
                        // lngEntityId differs from externalId or its non-empty NIF differs from
                        // the company's VAT. externalId then moves to the row's id: after a first
                        // row with id 5, two repeats with id 7 and the same NIF produce one log
                        // line, not two.
                        if ((Convert.ToString(result.Rows[i]["lngEntityId"]).Length > 0 && !externalId.Equals(Convert.ToString(result.Rows[i]["lngEntityId"]))) ||
                            (Convert.ToString(result.Rows[i]["NIF"]).Length > 0 && !company.VAT.Equals(Convert.ToString(result.Rows[i]["NIF"])))
                            )
                        {
                            externalId = Convert.ToString(result.Rows[i]["lngEntityId"]);
                            // The header goes out once, before the first logged row, and is shared
                            // by all companies.
                            if (writeFileHeader)
                            {
                                writeFileHeader = false;
                                companiesToAnalyze.WriteLine("LogicalId;externalId;name;vat;tmsCreated;tmsChanged;gidEntidadeRegistadoraId;uniCRMAccountId;");
                            }
                            // Each line pairs the kept company's LogicalId with the repeat row's
                            // own values.
                            companiesToAnalyze.WriteLine(company.LogicalId + ";" + externalId + ";" + name + ";" + nif + ";" + tmsCreated + ";" + tmsChanged + ";" + gidEntidadeRegistadoraId + ";" + uniCRMAccountId + ";");
                        }
                    }

                }
            }
            // Only the three tallied values of c are reported. Rows counted in the total but
            // carrying other values of c have no line of their own.
            companiesCounts.WriteLine("Companies Migrated1 - " + Convert.ToString(migrated1Count));
            companiesCounts.WriteLine("Companies Migrated2 - " + Convert.ToString(migrated2Count));
            companiesCounts.WriteLine("Companies Migrated3 - " + Convert.ToString(migrated3Count));
            //CompaniesInTblinfentitiesMultipleTimes
            writeFileHeader = true;
            // Each report below opens the shared connection for one query, closes it before
            // reading the rows, and writes one ';'-terminated line per row without quoting fields.
            // These commands keep the default 30-second timeout.
            qualConnection.Open();
            cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("companiesInTblinfentitiesMultipleTimes.txt");

            result = new DataTable();
            data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                string name = Convert.ToString(result.Rows[i]["Name"]).Length > 0 ? Convert.ToString(result.Rows[i]["Name"]) : " ";
                string nif = Convert.ToString(result.Rows[i]["NIF"]).Length > 0 ? Convert.ToString(result.Rows[i]["NIF"]) : " ";
                string tmsCreated = Convert.ToString(result.Rows[i]["tmsCreated"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsCreated"]) : " ";
                string tmsChanged = Convert.ToString(result.Rows[i]["tmsChanged"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsChanged"]) : " ";
                string gidEntidadeRegistadoraId = Convert.ToString(result.Rows[i]["gidEntidadeRegistadoraId"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntidadeRegistadoraId"]) : " ";
                string uniCRMAccountId = Convert.ToString(result.Rows[i]["uniCRMAccountId"]).Length > 0 ? Convert.ToString(result.Rows[i]["uniCRMAccountId"]) : " ";
                string gidEntRegGUID = Convert.ToString(result.Rows[i]["gidEntRegGUID"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntRegGUID"]) : " ";
                // Braces are stripped so the GUID matches the LogicalId format used in the main
                // extraction.
                gidEntRegGUID = gidEntRegGUID.Replace("{", "").Replace("}", "");
                externalId = Convert.ToString(result.Rows[i]["lngEntityId"]).Length > 0 ? Convert.ToString(result.Rows[i]["lngEntityId"]) : " ";
                if (writeFileHeader)
                {
                    writeFileHeader = false;
                    companiesInTblinfentitiesMultipleTimes.WriteLine("LogicalId;externalId;name;vat;tmsCreated;tmsChanged;gidEntidadeRegistadoraId;uniCRMAccountId;");
                }
                companiesInTblinfentitiesMultipleTimes.WriteLine(gidEntRegGUID + ";" + externalId + ";" + name + ";" + nif + ";" + tmsCreated + ";" + tmsChanged + ";" + gidEntidadeRegistadoraId + ";" + uniCRMAccountId + ";");
                // The counter counts report rows, not distinct companies.
                multipleGuidCount++;
            }
            companiesCounts.WriteLine("Companies in Infentities Multiple Times (GUID) - " + Convert.ToString(multipleGuidCount));

            //CompaniesInTblcrmentregMultipleTimes
            writeFileHeader = true;
            qualConnection.Open();
            cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("companiesInTblcrmentregMultipleTimes.txt");

            result = new DataTable();
            data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                string name = Convert.ToString(result.Rows[i]["Name"]).Length > 0 ? Convert.ToString(result.Rows[i]["Name"]) : " ";
                string nif = Convert.ToString(result.Rows[i]["NIF"]).Length > 0 ? Convert.ToString(result.Rows[i]["NIF"]) : " ";
                string tmsCreated = Convert.ToString(result.Rows[i]["tmsCreated"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsCreated"]) : " ";
                string tmsChanged = Convert.ToString(result.Rows[i]["tmsChanged"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsChanged"]) : " ";
                string gidEntidadeRegistadoraId = Convert.ToString(result.Rows[i]["gidEntidadeRegistadoraId"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntidadeRegistadoraId"]) : " ";
                string uniCRMAccountId = Convert.ToString(result.Rows[i]["uniCRMAccountId"]).Length > 0 ? Convert.ToString(result.Rows[i]["uniCRMAccountId"]) : " ";
                string gidEntRegGUID = Convert.ToString(result.Rows[i]["gidEntRegGUID"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntRegGUID"]) : " ";
                gidEntRegGUID = gidEntRegGUID.Replace("{", "").Replace("}", "");
                externalId = Convert.ToString(result.Rows[i]["lngEntityId"]).Length > 0 ? Convert.ToString(result.Rows[i]["lngEntityId"]) : " ";
                if (writeFileHeader)
                {
                    writeFileHeader = false;
                    companiesInTblcrmentregMultipleTimes.WriteLine("LogicalId;externalId;name;vat;tmsCreated;tmsChanged;gidEntidadeRegistadoraId;uniCRMAccountId;");
                }
                companiesInTblcrmentregMultipleTimes.WriteLine(gidEntRegGUID + ";" + externalId + ";" + name + ";" + nif + ";" + tmsCreated + ";" + tmsChanged + ";" + gidEntidadeRegistadoraId + ";" + uniCRMAccountId + ";");
                // As above, this counts rows, so a company appearing three times adds three.
                multipleVatCount++;
            }
            companiesCounts.WriteLine("Companies in tblcrmentreg Multiple Times (VAT) - " + Convert.ToString(multipleVatCount));

            //OnlyInTblcrmentreg
            writeFileHeader = true;
            qualConnection.Open();
            cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("companiesOnlyInTblcrmentreg.txt");

            result = new DataTable();
            data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                string name = Convert.ToString(result.Rows[i]["Name"]).Length > 0 ? Convert.ToString(result.Rows[i]["Name"]) : " ";
                string nif = Convert.ToString(result.Rows[i]["NIF"]).Length > 0 ? Convert.ToString(result.Rows[i]["NIF"]) : " ";
                string tmsCreated = Convert.ToString(result.Rows[i]["tmsCreated"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsCreated"]) : " ";
                string tmsChanged = Convert.ToString(result.Rows[i]["tmsChanged"]).Length > 0 ? Convert.ToString(result.Rows[i]["tmsChanged"]) : " ";
                string gidEntRegGUID = Convert.ToString(result.Rows[i]["gidEntRegGUID"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntRegGUID"]) : " ";
                gidEntRegGUID = gidEntRegGUID.Replace("{", "").Replace("}", "");
                externalId = Convert.ToString(result.Rows[i]["lngEntityId"]).Length > 0 ? Convert.ToString(result.Rows[i]["lngEntityId"]) : " ";
                if (writeFileHeader)
                {
                    writeFileHeader = false;
                    // This report orders its columns differently from the two above, with
                    // externalId last.
                    companiesOnlyInTblcrmentreg.WriteLine("LogicalId;name;vat;tmsCreated;tmsChanged;externalId;");
                }
                companiesOnlyInTblcrmentreg.WriteLine(gidEntRegGUID + ";" + name + ";" + nif + ";" + tmsCreated + ";" + tmsChanged + ";" + externalId + ";");
                onlyCrmentregCount++;
            }
            companiesCounts.WriteLine("Companies Only tblcrmentreg - " + Convert.ToString(onlyCrmentregCount));

            //CategoriesInTblinfentCategLNKMultipleTimes

            writeFileHeader = true;
            qualConnection.Open();
            cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("categoriesIntblinfentCategLNKMultipleTimes.txt");

            result = new DataTable();
            data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            // The category report and the one after it write no counter line to CompaniesCounts.
            for (int i = 0; i < result.Rows.Count; i++)
            {
                externalId = Convert.ToString(result.Rows[i]["lngEntityId"]).Length > 0 ? Convert.ToString(result.Rows[i]["lngEntityId"]) : " ";
                string strCategoryId = Convert.ToString(result.Rows[i]["strCategoryId"]).Length > 0 ? Convert.ToString(result.Rows[i]["strCategoryId"]) : " ";
                string stampmodif = Convert.ToString(result.Rows[i]["stampmodif"]).Length > 0 ? Convert.ToString(result.Rows[i]["stampmodif"]) : " ";

                if (writeFileHeader)
                {
                    writeFileHeader = false;
                    categories.WriteLine("lngEntityId;strCategoryId;stampmodif;");
                }
                categories.WriteLine(externalId + ";" + strCategoryId + ";" + stampmodif + ";");
            }

            //ACEWithIncorrectSumFloWeight

            writeFileHeader = true;
            qualConnection.Open();
            cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("aceWithIncorrectSumFloWeight.txt");

            result = new DataTable();
            data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                externalId = Convert.ToString(result.Rows[i]["lngEntityId"]).Length > 0 ? Convert.ToString(result.Rows[i]["lngEntityId"]) : " ";
                string ExternalIdMember = Convert.ToString(result.Rows[i]["gidEntAderenteId"]).Length > 0 ? Convert.ToString(result.Rows[i]["gidEntAderenteId"]) : " ";
                string name = Convert.ToString(result.Rows[i]["strEntName"]).Length > 0 ? Convert.ToString(result.Rows[i]["strEntName"]) : " ";
                string nif = Convert.ToString(result.Rows[i]["strEntNIF"]).Length > 0 ? Convert.ToString(result.Rows[i]["strEntNIF"]) : " ";
                string floWeightSum = Convert.ToString(result.Rows[i]["floWeightSum"]).Length > 0 ? Convert.ToString(result.Rows[i]["floWeightSum"]) : " ";
                if (writeFileHeader)
                {
                    writeFileHeader = false;
                    aceWithIncorrectSumFloWeight.WriteLine("lngEntityId;gidEntAderenteId;strEntName;strEntNIF;floWeightSum");
                }
                // Each line gets a trailing ';' that the header line lacks.
                aceWithIncorrectSumFloWeight.WriteLine(externalId + ";" + ExternalIdMember + ";" + name + ";" + nif+ ";" + floWeightSum + ";");
            }

            // The finish stamp uses UTC time, whereas the phase timings in Process use local
            // DateTime.Now.
            companiesCounts.WriteLine("Finished - " + Convert.ToString(DateTime.UtcNow));


            // Closing flushes the buffered lines, so the report files may be incomplete until this
            // point.
            companiesToAnalyze.Close();
            companiesInTblinfentitiesMultipleTimes.Close();
            companiesInTblcrmentregMultipleTimes.Close();
            companiesOnlyInTblcrmentreg.Close();
            companiesCounts.Close();
            categories.Close();
            aceWithIncorrectSumFloWeight.Close();

            return companies;
        }

        /// <summary>
        /// Groups service descriptions per company, keyed by gidEntRegGUID stored in ExternalId
        /// without the brace stripping done in GetCompanyData. It relies on each company's rows
        /// being adjacent. A company whose rows all have an empty strProdDesc is still emitted,
        /// with an empty list.
        /// </summary>
        private static CompaniesToMigration GetCompaniesServices()
        {
            qualConnection.Open();
            SqlCommand cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("queryCompanyServices.txt");

            DataTable result = new DataTable();
            SqlDataAdapter data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();
            CompaniesToMigration companies = new CompaniesToMigration();
            companies.CompanyList = new Fenlalio.CommonLibrary.Entities.EntityList<Company>();
            Company company = new Company();
            for (int i = 0; i < result.Rows.Count; i++)
            {
                // An empty ExternalId counts as no current company, so each row with an empty GUID
                // starts a company of its own.
                if (string.IsNullOrEmpty(company.ExternalId) || !company.ExternalId.Equals(Convert.ToString(result.Rows[i]["gidEntRegGUID"])))
                {
                    //New Company
                    company = new Company();
                    company.ExternalId = Convert.ToString(result.Rows[i]["gidEntRegGUID"]);
                    company.ListToMigration = new Fenlalio.CommonLibrary.Entities.EntityList<ListToMigration>();
                    companies.CompanyList.Add(company);
                }
                if (!string.IsNullOrEmpty(Convert.ToString(result.Rows[i]["strProdDesc"])))
                {
                    ListToMigration lst = new ListToMigration();
                    lst.Service = Convert.ToString(result.Rows[i]["strProdDesc"]);
                    // A new company is appended the moment it is created, so the last list entry
                    // is always the current company.
                    companies.CompanyList[companies.CompanyList.Count-1].ListToMigration.Add(lst);
                }
                
            }

            return companies;
        }

        /// <summary>
        /// Produces one buyer/supplier pair per row with no grouping. DataRow values go through
        /// ToString, so NULL becomes an empty string.
        /// </summary>
        private static CompaniesToMigration GetUsualSuppliers()
        {
            qualConnection.Open();
            SqlCommand cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("queryUsualSuppliers.txt");
            cmd.CommandTimeout = 120;
            DataTable result = new DataTable();
            SqlDataAdapter data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            CompaniesToMigration companies = new CompaniesToMigration();
            companies.CompanyUsualSuppliersList = new Fenlalio.CommonLibrary.Entities.EntityList<CompanyUsualSuppliersList>();
            for (int i = 0; i < result.Rows.Count; i++)
            {
                CompanyUsualSuppliersList cUsualSuppliers = new CompanyUsualSuppliersList();
                cUsualSuppliers.CompanyBuyer = result.Rows[i]["buyer"].ToString();
                cUsualSuppliers.CompanyUsualSupplier = result.Rows[i]["usualSupplier"].ToString();
                companies.CompanyUsualSuppliersList.Add(cUsualSuppliers);
            }
            return companies;
        }

        /// <summary>
        /// Groups rows by the buyer column into companies flagged IsGroup, with each row adding a
        /// GroupShare for the member lngEntityId. A buyer's rows must be adjacent, or the buyer
        /// appears more than once. The count written to tw is the number of rows, that is shares,
        /// not groups.
        /// </summary>
        private static CompaniesToMigration GetACE(TextWriter tw)
        {
            qualConnection.Open();
            SqlCommand cmd = qualConnection.CreateCommand();
            cmd.CommandText = ReadQuery("queryACE.txt");
            cmd.CommandTimeout = 120;
            DataTable result = new DataTable();
            SqlDataAdapter data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            CompaniesToMigration companies = new CompaniesToMigration();
            companies.CompanyList = new Fenlalio.CommonLibrary.Entities.EntityList<Company>();
            Company company = new Company();

            int count = 0;
            for (int i = 0; i < result.Rows.Count; i++)
            {
                if (string.IsNullOrEmpty(company.ExternalId) || !company.ExternalId.Equals(Convert.ToString(result.Rows[i]["buyer"])))
                {
                    //New Company
                    company = new Company();
                    company.ExternalId = Convert.ToString(result.Rows[i]["buyer"]);
                    company.IsGroup = true;
                    company.GroupCompanies = new Fenlalio.CommonLibrary.Entities.EntityList<GroupShare>();
                    companies.CompanyList.Add(company);
                }
                GroupShare groupShare = new GroupShare();
                // If floWeight comes back as a floating value, Convert.ToInt32 rounds it to the
                // nearest integer with halves going to even, so 32.5 gives 32 and 33.5 gives 34.
                groupShare.GroupQuota = Convert.ToInt32(result.Rows[i]["floWeight"]);
                groupShare.CompanyGroup = new Company();
                // The member's lngEntityId becomes the Id of both Company objects and the
                // ExternalId of the second. Convert.ToInt64 throws on NULL, so every row needs an
                // id.
                groupShare.CompanyGroup.Id = Convert.ToInt64(result.Rows[i]["lngEntityId"]);
                groupShare.CompanyGroupCompanies = new Company();
                groupShare.CompanyGroupCompanies.ExternalId = Convert.ToString(result.Rows[i]["lngEntityId"]);
                groupShare.CompanyGroupCompanies.Id = Convert.ToInt64(result.Rows[i]["lngEntityId"]);
                company.GroupCompanies.Add(groupShare);
                count++;
            }
            tw.Write("({0} ACE Extracted) ", count);
            return companies;
        }

        
        /// <summary>
        /// Collects areas and categories per ExternalID. The first row for an id creates the entry
        /// with that row's LogicalId, and later rows, adjacent or not, append to it. Rows with a
        /// NULL Identifier are dropped. IsRegion text "1" sends the pair to Areas, and anything
        /// else, NULL included, sends it to Categories.
        /// </summary>
        private static List<InterestsToMigration> GetInterests()
        {
            qualConnection.Open();
            SqlCommand cmd = qualConnection.CreateCommand();
            // 360 seconds, the longest timeout of any query here.
            cmd.CommandTimeout = 360;
            cmd.CommandText = ReadQuery("Interests.txt");
            DataTable result = new DataTable();
            SqlDataAdapter data = new SqlDataAdapter(cmd);
            data.Fill(result);
            qualConnection.Close();

            Dictionary<string, InterestsToMigration> allInterests = new Dictionary<string, InterestsToMigration>();

            for (int i = 0; i < result.Rows.Count; i++)
            {
                if (result.Rows[i]["Identifier"] != DBNull.Value)
                {
                    InterestsToMigration interest = new InterestsToMigration();
                    string value = Convert.ToString(result.Rows[i]["Identifier"]);
                    string externalId = Convert.ToString(result.Rows[i]["ExternalID"]);
                    string logicalId = Convert.ToString(result.Rows[i]["LogicalId"]);
                    string key = Convert.ToString(result.Rows[i]["IdentifierKey"]);
                    // Later rows for a known ExternalID keep the LogicalId from the first row and
                    // ignore their own.
                    if (!allInterests.ContainsKey(externalId))
                    {
                        interest.Areas = new Fenlalio.CommonLibrary.Entities.EntityList<Fenlalio.CommonLibrary.Entities.Common.StringValuePair>();
                        interest.Categories = new Fenlalio.CommonLibrary.Entities.EntityList<Fenlalio.CommonLibrary.Entities.Common.StringValuePair>();
                        interest.LogicalId = logicalId;
                        interest.ExternalId = externalId;
                        allInterests.Add(interest.ExternalId, interest);
                    }
                    else
                    {
                        interest = allInterests[externalId];
                    }

                    if (Convert.ToString(result.Rows[i]["IsRegion"]) == "1")
                    {
                        interest.Areas.Add(new Fenlalio.CommonLibrary.Entities.Common.StringValuePair { Key = key, Value = value });
                    }
                    else
                    {
                        interest.Categories.Add(new Fenlalio.CommonLibrary.Entities.Common.StringValuePair { Key = key, Value = value });
                    }
                }
            }
            return allInterests.Values.ToList();
        }


        /// <summary>
        /// Reads Resources/fileName relative to the current directory and joins its lines with
        /// single spaces. Because line breaks are lost, a "--" comment in a query file would
        /// comment out everything after it, while block comments still work. A missing file makes
        /// File.OpenText throw.
        /// </summary>
        private static string ReadQuery(string fileName)
        {
            string path = Path.Combine("Resources", fileName);
            string result = "";
            using (StreamReader sr = File.OpenText(path))
            {
                string s;
                while ((s = sr.ReadLine()) != null)
                {
                    // Every line, the last one included, is followed by a space, so adjacent lines
                    // never run together into one token.
                    result += string.Format("{0} ", s);
                }
            }
            return result;
        }
    }
}

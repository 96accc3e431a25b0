/*
 * ExtractFixture runs the extract once against a SqlServerStandIn loaded with the test data, and
 * xUnit shares that one run across every ExtractTests method. Each test parses the files or
 * console text that run left behind, so the tests never change state. Only
 * LoadDefaultValuesReplacesTheContactNumbersAndEmail makes a second run, with its own folder but
 * the same server. Sequence asserts compare in order, so they also pin the order in which the
 * extract writes records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Companies.Extract.Tests
{
    // One run of the program against the stand-in with the data of data.sql, three elements a file.
    public class ExtractFixture : IDisposable
    {
        /// <summary>
        /// The property initializer runs before the constructor body, so the connection string
        /// exists when Run is created.
        /// </summary>
        public SqlServerStandIn Server { get; } = new SqlServerStandIn();

        public ExtractRun Run { get; }

        public ExtractFixture()
        {
            // With 3 elements a file, the four extracted companies split 3 and 1 across Companies1
            // and Companies2.
            Run = new ExtractRun(Server.ConnectionString, new Dictionary<string, string> { { "NumberElementsToSerialize", "3" } });
        }

        public void Dispose()
        {
            // Only the server process is stopped; the run's temporary folder is left on disk.
            Server.Dispose();
        }
    }

    public class ExtractTests : IClassFixture<ExtractFixture>
    {
        private readonly ExtractFixture fixture;

        public ExtractTests(ExtractFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Single throws when the id is missing or written twice, so each lookup also checks that
        /// the company appears exactly once across both files.
        /// </summary>
        private XElement Company(string logicalId)
        {
            return new[] { "Companies/Companies1", "Companies/Companies2" }
                .SelectMany(file => XElement.Parse(fixture.Run.Read(file)).Descendants("Company"))
                .Single(company => (string)company.Element("LogicalId") == logicalId);
        }

        private static string[] Lines(string text)
        {
            // Empty entries are dropped, so a trailing newline or blank line does not add a line.
            return text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void CompaniesAreWrittenOneAGuidInFilesOfNumberElementsToSerialize()
        {
            Assert.Contains("Testing Database Connection... - Successfull", fixture.Run.Output);
            Assert.Contains("(4 Companies Extracted)", fixture.Run.Output);
            Assert.Contains("Finished Companies Extract", fixture.Run.Read("Logs/Companies Extract Log.txt"));
            Assert.Equal(3, XElement.Parse(fixture.Run.Read("Companies/Companies1")).Descendants("Company").Count());
            // The fourth company, d...4, is the only one left over for the second file.
            Assert.Equal("d0000000-0000-0000-0000-000000000004", XElement.Parse(fixture.Run.Read("Companies/Companies2")).Descendants("LogicalId").Single().Value);

            XElement alfa = Company("a0000000-0000-0000-0000-000000000001");
            Assert.Equal("101", alfa.Element("ExternalId").Value);
            // The analysis log lists 500000009 for this same company, while the Company element
            // carries 500000001.
            Assert.Equal("500000001", alfa.Element("VAT").Value);
            Assert.Equal("true", alfa.Element("IsActive").Value);
            Assert.Equal("CAT-1", alfa.Element("MainCategory").Element("Code").Value);
            XElement contact = alfa.Element("Contact");
            Assert.Equal("alfa@example.com", contact.Element("EmailAddress").Value);
            Assert.Equal("912345678", contact.Element("MobilePhone").Value);
            Assert.Equal("Rua da Alfândega 1", contact.Element("StreetAddress").Value);
            Assert.Equal("Lisboa Centro", contact.Element("State").Value);
            Assert.Equal("false", Company("b0000000-0000-0000-0000-000000000002").Element("IsActive").Value);
            // The missing element, not an empty one, is expected when a company has no email.
            Assert.Null(Company("c0000000-0000-0000-0000-000000000003").Element("Contact").Element("EmailAddress"));
        }

        [Fact]
        public void AnalysisLogsListWhatNeedsAnalysis()
        {
            // Take(7) pins only the first seven count lines, so further lines do not fail the
            // test. The total of 6 is higher than the 4 companies extracted.
            Assert.Equal(new[] { "Total Count - 6", "Companies Migrated1 - 2", "Companies Migrated2 - 1", "Companies Migrated3 - 1",
                "Companies in Infentities Multiple Times (GUID) - 2", "Companies in tblcrmentreg Multiple Times (VAT) - 2", "Companies Only tblcrmentreg - 1" },
                Lines(fixture.Run.Read("Logs/Companies Extract - CompaniesCounts.txt")).Take(7));

            string[] toAnalyze = Lines(fixture.Run.Read("Logs/Companies Extract - CompaniesToAnalyze.txt"));
            // Skip(1) on the other logs shows their first line is a header, so these four lines
            // are a header and three companies.
            Assert.Equal(4, toAnalyze.Length);
            Assert.StartsWith("a0000000-0000-0000-0000-000000000001;101;Empresa Alfa;500000009;", toAnalyze[1]);
            Assert.StartsWith("d0000000-0000-0000-0000-000000000004;105;Delta Lda;", toAnalyze[3]);

            Assert.Equal(new[] { "104", "105" }, Lines(fixture.Run.Read("Logs/Companies Extract - CompaniesInTblinfentitiesMultipleTimes.txt")).Skip(1).Select(line => line.Split(';')[1]));
            Assert.Equal(new[] { "CRM-A2", "CRM-E" }, Lines(fixture.Run.Read("Logs/Companies Extract - CompaniesInTblcrmentregMultipleTimes.txt")).Skip(1).Select(line => line.Split(';')[7]));
            // e...5 appears here but not among the four extracted companies.
            Assert.Equal("e0000000-0000-0000-0000-000000000005;Epsilon SA;500000009;2015-01-01;2020-01-01; ;", Lines(fixture.Run.Read("Logs/Companies Extract - CompaniesOnlyInTblcrmentreg.txt"))[1]);
            Assert.Equal(new[] { "101;CAT-1;2019-05-01;", "101;CAT-2;2019-06-01;" }, Lines(fixture.Run.Read("Logs/Companies Extract - CategoriesIntblinfentCategLNKMultipleTimes.txt")).Skip(1));
            // Both members of group 901 are listed, each ending in 80. Group 900, whose shares of
            // 60 and 40 add up to 100, does not appear.
            Assert.Equal(new[] { "901;b0000000-0000-0000-0000-000000000002;Empresa Beta;999999999;80;", "901;c0000000-0000-0000-0000-000000000003;Gamma Ltd;GB123;80;" },
                Lines(fixture.Run.Read("Logs/Companies Extract - ACEWithIncorrectSumFloWeight.txt")).Skip(1));
        }

        [Fact]
        public void CompaniesServicesAreWrittenWithEachCompany()
        {
            Assert.Contains("(2 Companies Services Extracted)", fixture.Run.Output);
            XElement[] companies = XElement.Parse(fixture.Run.Read("CompaniesServices/CompaniesServices")).Descendants("Company").ToArray();
            // Here ExternalId holds the logical GUID, not the numeric id used in the Companies
            // files.
            Assert.Equal(new[] { "a0000000-0000-0000-0000-000000000001", "b0000000-0000-0000-0000-000000000002" }, companies.Select(company => company.Element("ExternalId").Value));
            Assert.Equal(new[] { "Consultoria", "Formação" }, companies[0].Descendants("Service").Select(service => service.Value));
            Assert.Equal(new[] { "Transportes" }, companies[1].Descendants("Service").Select(service => service.Value));
        }

        [Fact]
        public void UsualSuppliersAreWrittenWithTheirBuyers()
        {
            Assert.Contains("(2 Usual Suppliers Extracted)", fixture.Run.Output);
            // Each pair is rendered buyer>supplier, so 101 buys from both 102 and 211.
            Assert.Equal(new[] { "101>102", "101>211" }, XElement.Parse(fixture.Run.Read("UsualSuppliers/UsualSuppliers")).Element("CompanyUsualSuppliersList").Elements()
                .Select(pair => pair.Element("CompanyBuyer").Value + ">" + pair.Element("CompanyUsualSupplier").Value));
        }

        [Fact]
        public void AceAreWrittenAsGroupsWithTheirShares()
        {
            Assert.Contains("(4 ACE Extracted)", fixture.Run.Output);
            // Two Company elements against a printed count of 4 shows that count is not of groups.
            XElement[] groups = XElement.Parse(fixture.Run.Read("ACE/ACE")).Element("CompanyList").Elements("Company").ToArray();
            Assert.Equal(new[] { "900", "901" }, groups.Select(group => group.Element("ExternalId").Value));
            Assert.All(groups, group => Assert.Equal("true", group.Element("IsGroup").Value));
            // Shares are listed as member external id and quota, in file order.
            Assert.Equal(new[] { "101:60", "211:40" }, groups[0].Descendants("GroupShare")
                .Select(share => share.Element("CompanyGroupCompanies").Element("ExternalId").Value + ":" + share.Element("GroupQuota").Value));
        }

        [Fact]
        public void InterestsAreWrittenAsAreasAndCategoriesInFilesOfNumberElementsToSerialize()
        {
            Assert.Contains("(4 Interests Extracted)", fixture.Run.Output);
            // Elements takes direct children only, and the same 3-and-1 split as the companies
            // applies.
            XElement[] interests = XElement.Parse(fixture.Run.Read("Interests/Interests1")).Elements("InterestsToMigration").ToArray();
            Assert.Equal(3, interests.Length);
            Assert.Single(XElement.Parse(fixture.Run.Read("Interests/Interests2")).Elements("InterestsToMigration"));
            Assert.Equal("a0000000-0000-0000-0000-000000000001", interests[0].Element("LogicalId").Value);
            // Each dictionary entry becomes Key=Value, so one pair per company is expected here.
            Assert.Equal("PT-11=Lisboa", string.Join(",", interests[0].Element("Areas").Elements().Select(pair => pair.Element("Key").Value + "=" + pair.Element("Value").Value)));
            Assert.Equal("CAT-1=Construção", string.Join(",", interests[0].Element("Categories").Elements().Select(pair => pair.Element("Key").Value + "=" + pair.Element("Value").Value)));
        }

        [Fact]
        public void CountryGivesLanguageCultureTimeZoneAndDivision()
        {
            string[] Rules(string logicalId)
            {
                XElement company = Company(logicalId);
                // The string cast gives null for a missing element, so a null in the expected
                // arrays means the element was not written.
                return new[] { "DefaultLanguageCode", "CultureCode", "TimeZoneRefDataCode", "CountryDivisionTenderCode" }.Select(name => (string)company.Element(name)).ToArray();
            }

            Assert.Equal(new[] { "pt-PT", "pt-PT", "GMT Standard Time", "PT-11" }, Rules("a0000000-0000-0000-0000-000000000001"));
            Assert.Equal(new[] { "es-ES", "es-ES", "Romance Standard Time", null }, Rules("b0000000-0000-0000-0000-000000000002"));
            // Language and culture differ for c...3 (en-US against pt-PT), so they do not come
            // from the same rule. Only a...1 gets a division code.
            Assert.Equal(new[] { "en-US", "pt-PT", "GMT Standard Time", null }, Rules("c0000000-0000-0000-0000-000000000003"));
            Assert.Equal(new[] { "pt-PT", "pt-PT", "GMT Standard Time", null }, Rules("d0000000-0000-0000-0000-000000000004"));
        }

        [Fact]
        public void EntityTwoHundredElevenGetsItsFixedVat()
        {
            // The analysis log shows 999999999 for this company, so the written VAT is a
            // replacement value.
            Assert.Equal("503664529", Company("b0000000-0000-0000-0000-000000000002").Element("VAT").Value);
        }

        [Fact]
        public void LoadDefaultValuesReplacesTheContactNumbersAndEmail()
        {
            // NumberElementsToSerialize keeps its config value in this run, so the test reads only
            // the first company.
            ExtractRun run = new ExtractRun(fixture.Server.ConnectionString, new Dictionary<string, string> { { "LoadDefaultValues", "true" } });

            XElement alfa = XElement.Parse(run.Read("Companies/Companies1")).Descendants("Company").First();
            XElement contact = alfa.Element("Contact");
            Assert.Equal("migration@example.com", contact.Element("EmailAddress").Value);
            Assert.All(new[] { "PhoneNumber", "MobilePhone", "FaxNumber" }, name => Assert.Equal("000000000", contact.Element(name).Value));
            // The unchanged street address confirms the first company is Alfa and that only
            // numbers and email are replaced.
            Assert.Equal("Rua da Alfândega 1", contact.Element("StreetAddress").Value);
        }
    }
}

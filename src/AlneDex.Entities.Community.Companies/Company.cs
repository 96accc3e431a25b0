/*
 * Plain data record for one company, with no behaviour of its own. It holds identifying and naming
 * strings, status flags, registration numbers, location and locale settings, and nested objects
 * for category, contact, services and group links. Instances are collected in
 * CompaniesToMigration.CompanyList and are written to XML along with it.
 */
using AlneDex.Entities.Community.Common;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.ReferenceData.Entities.Core;

namespace AlneDex.Entities.Community.Companies
{
    public class Company
    {
        public long Id { get; set; }

        public string LogicalId { get; set; }

        public string ExternalId { get; set; }

        public string Name { get; set; }

        public string CommercialName { get; set; }

        public string LegalName { get; set; }

        public bool IsActive { get; set; }

        public bool IsGroup { get; set; }

        public string VAT { get; set; }

        public string DUNS { get; set; }

        /// <summary>
        /// Each country reference is stored as three strings (code, version and norm), the same
        /// split that CategoryRefData uses for MainCategory.
        /// </summary>
        public string CountryOriginCode { get; set; }

        public string CountryOriginVersion { get; set; }

        public string CountryOriginNorm { get; set; }

        public string CountryTenderCode { get; set; }

        public string CountryTenderVersion { get; set; }

        public string CountryTenderNorm { get; set; }

        public string CountryDivisionTenderCode { get; set; }

        public string CountryDivisionTenderVersion { get; set; }

        public string CountryDivisionTenderNorm { get; set; }

        public string DefaultMarketplaceConfiguration { get; set; }

        public string TimeZoneRefDataCode { get; set; }

        public string DefaultLanguageCode { get; set; }

        public string CultureCode { get; set; }

        public string DefaultCurrencyCode { get; set; }

        public CategoryRefData MainCategory { get; set; }

        public Contact Contact { get; set; }

        public string WebAddress { get; set; }

        public EntityList<ListToMigration> ListToMigration { get; set; }

        /// <summary>
        /// Each entry links two Company objects with an integer quota.
        /// </summary>
        public EntityList<GroupShare> GroupCompanies { get; set; }
    }
}

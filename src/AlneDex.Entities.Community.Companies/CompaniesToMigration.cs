/*
 * Holds a batch of company records and buyer-supplier pairs, and writes the whole object to a
 * stream as XML.
 */
using Fenlalio.CommonLibrary.Entities;
using System.IO;
using System.Xml.Serialization;

namespace AlneDex.Entities.Community.Companies
{
    public class CompaniesToMigration
    {
        public CompaniesToMigration()
        {
            this.CompanyList = new EntityList<Company>();
        }

        public EntityList<Company> CompanyList { get; set; }

        /// <summary>
        /// The constructor leaves this null, unlike CompanyList, so it stays null until assigned.
        /// </summary>
        public EntityList<CompanyUsualSuppliersList> CompanyUsualSuppliersList { get; set; }

        public void SerializeToXml(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(CompaniesToMigration));
            serializer.Serialize(stream, this);
        }
    }
}

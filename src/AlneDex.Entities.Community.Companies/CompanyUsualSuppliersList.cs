/*
 * Links two company strings, a buyer and its usual supplier.
 */
namespace AlneDex.Entities.Community.Companies
{
    public class CompanyUsualSuppliersList
    {
        public string CompanyBuyer { get; set; }

        public string CompanyUsualSupplier { get; set; }
    }
}

/*
 * Links two Company objects with an integer quota, for Company.GroupCompanies.
 */
namespace AlneDex.Entities.Community.Companies
{
    public class GroupShare
    {
        public int GroupQuota { get; set; }

        public Company CompanyGroup { get; set; }

        public Company CompanyGroupCompanies { get; set; }
    }
}

/*
 * Holds a single service string, listed under Company.ListToMigration.
 */
namespace AlneDex.Entities.Community.Companies
{
    public class ListToMigration
    {
        public string Service { get; set; }
    }
}

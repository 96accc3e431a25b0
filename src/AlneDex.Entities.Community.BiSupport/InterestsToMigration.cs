/*
 * Plain data holder that pairs an item's logical and external identifiers with key-value lists for
 * areas and categories.
 */
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Common;

namespace AlneDex.Entities.Community.BiSupport
{
    public class InterestsToMigration
    {
        public string LogicalId { get; set; }

        public string ExternalId { get; set; }

        public EntityList<StringValuePair> Areas { get; set; }

        public EntityList<StringValuePair> Categories { get; set; }
    }
}

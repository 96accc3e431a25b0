/*
 * Reference entry given as code, version and norm strings.
 */
namespace Fenlalio.ReferenceData.Entities.Core
{
    public class CategoryRefData
    {
        public string Code { get; set; }

        public string Version { get; set; }

        public string Norm { get; set; }
    }
}

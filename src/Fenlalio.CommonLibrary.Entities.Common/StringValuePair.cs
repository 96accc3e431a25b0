/*
 * A string key and a string value, used for areas and categories.
 */
namespace Fenlalio.CommonLibrary.Entities.Common
{
    public class StringValuePair
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}

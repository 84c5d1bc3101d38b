using System.Dynamic;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator
{
    public static class MigratorExtensions
    {
        public static ExpandoObject ToDynamicObject(this string json) => JsonConvert.DeserializeObject<ExpandoObject>(json);

        public static string ToInvariantString(this int value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static int DecodeKey(this string key) => int.Parse(key);
    }
}

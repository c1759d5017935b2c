using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    public class RaldaLorResourcesTests
    {
        // Every string the Designer reads must be in the embedded resx; a missing one comes back null
        // and shows an empty caption or message box.
        [Fact]
        public void EveryResourceStringIsFound()
        {
            var missing = typeof(RaldaLor.Properties.Resources)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
                .Select(p => p.Name)
                .ToList();

            Assert.Empty(missing);
        }
    }
}

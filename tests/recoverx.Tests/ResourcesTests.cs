using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace recoverx.Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// Every string the screens read through the Resources class is embedded with a text. The
        /// resources are read directly, since ResourceManager cannot load this assembly under Mono.
        /// </summary>
        [Fact]
        public void EveryExposedKeyHasAnEmbeddedText()
        {
            var texts = new Dictionary<string, string>();
            Assembly assembly = typeof(recoverx.Resources.Resources).Assembly;
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("recoverx.Resources.Resources.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    texts[(string)entry.Key] = entry.Value as string;
                }
            }

            var keys = typeof(recoverx.Resources.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToList();
            Assert.NotEmpty(keys);
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(texts.TryGetValue(key, out string text) ? text : null), key));
        }
    }
}

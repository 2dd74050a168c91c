using System.Linq;
using Xunit;

namespace RecoveRx.Tests
{
    public class RecoveryRulesTests
    {
        /// <summary>
        /// Nothing checked is no selection; a recovery starts from the defaults, every picture type
        /// and nothing else. The options, group after group, fill the 37-byte array that the recovery
        /// job hands the engine.
        /// </summary>
        [Fact]
        public void DefaultsSelectPicturesAndTheOptionsFillTheEngineArray()
        {
            RecoveryOption option = new RecoveryOption();
            Assert.False(option.CheckSelectItems());

            option.LoadDefault();
            Assert.True(option.CheckSelectItems());
            Assert.True(option.picture.All(item => item.IsChecked));
            Assert.DoesNotContain(option.all.Skip(1).SelectMany(group => group), item => item.IsChecked);

            Assert.True(option.all.SequenceEqual(new[] { option.picture, option.video, option.document, option.others }));
            Assert.Equal(37, option.all.Sum(group => group.Length));
        }

        /// <summary>
        /// Every text on the screens comes from Language, and the language chosen for this system
        /// sets each of them.
        /// </summary>
        [Fact]
        public void LanguageSetsEveryText()
        {
            Language language = new Language();

            Assert.All(typeof(Language).GetFields(), field => Assert.NotNull(field.GetValue(language)));
        }
    }
}

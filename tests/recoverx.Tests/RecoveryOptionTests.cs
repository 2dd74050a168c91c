using System.Linq;
using System.Runtime.Serialization;
using recoverx.Common;
using Xunit;

namespace recoverx.Tests
{
    public class RecoveryOptionTests
    {
        /// <summary>
        /// The defaults select every picture type and nothing else, and that counts as a selection.
        /// Clearing everything leaves no selection, while an Apple type alone is not scanned.
        /// </summary>
        [Fact]
        public void DefaultsSelectPicturesAndCheckSelectItemsScansFourGroups()
        {
            RecoveryOption option = RecoveryOption.getRecoveryOptionInstance();
            option.LoadDefault();

            Assert.True(option.picture.All(item => item.IsChecked));
            Assert.DoesNotContain(option.all.Skip(1).SelectMany(group => group), item => item.IsChecked);
            Assert.True(option.CheckSelectItems());

            for (int i = 0; i < option.picture.Length; i++)
            {
                option.picture[i].IsChecked = false;
            }
            Assert.False(option.CheckSelectItems());

            option.apple[0].IsChecked = true;
            Assert.False(option.CheckSelectItems());
            option.LoadDefault();
        }

        /// <summary>
        /// Starting a recovery packs one byte per option, group after group, into a 43-byte array.
        /// </summary>
        [Fact]
        public void AllOptionsFitTheEngineOptionArray()
        {
            RecoveryOption option = RecoveryOption.getRecoveryOptionInstance();

            Assert.True(option.all.SequenceEqual(new[] { option.picture, option.video, option.document, option.others, option.apple }));
            Assert.True(option.all.Sum(group => group.Length) <= 43);
        }

        /// <summary>
        /// A start that fails before the engine runs, here with no type selected, tells its caller
        /// so. The tracker is made without its constructor, which asks WMI and the registry; it
        /// sends nothing while it counts as offline.
        /// </summary>
        [Fact]
        public void RecoveryThatNeverStartsReportsFalse()
        {
            GlobalValues.GA4tracker = (GoogleTrackerGA4)FormatterServices.GetUninitializedObject(typeof(GoogleTrackerGA4));
            TestDisk.mOption = new byte[43];

            Assert.False(TestDisk.Recovery());
        }
    }
}

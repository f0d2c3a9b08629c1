/*
 * Checks text lookup and formatting. It covers Lang filling arguments into a key's text, a missing
 * key showing the key itself, FormatP falling back to a parent section, TimeSpan display and digit
 * grouping.
 */
using System;
using Unity.Localization;
using Xunit;

namespace BelriNex.Tests.Engine
{
    public class LocalizationTests
    {
        [Fact]
        public void TextTakesTheArguments()
        {
            Assert.Equal("Queue: 3/5", "Production.QueueLength".Lang(3, 5));
        }

        [Fact]
        public void MissingKeyShowsTheKey()
        {
            // A missing key is shown as the key followed by its arguments, separated by a space.
            Assert.Equal("No.Such.Key 7", "No.Such.Key".Lang(7));
            // The indexer joins its parts with a dot, and for a missing key returns that joined
            // key.
            Assert.Equal("No.Such", Lang.Instance["No", "Such"]);
        }

        [Fact]
        public void FormatPFallsBackToTheParentSection()
        {
            Assert.Equal("Requires headquarters level 4", Lang.Instance.FormatP("BuildingInfo.Gold", "NeedHQ", 4));
        }

        [Fact]
        public void TimeShowsTheTwoLargestUnits()
        {
            Assert.Equal("1d 2h", new TimeSpan(1, 2, 3, 4).ToUiString());
            Assert.Equal("5m", TimeSpan.FromMinutes(5).ToUiString());
            // A negative span is shown as zero seconds.
            Assert.Equal("0s", TimeSpan.FromSeconds(-3).ToUiString());
        }

        [Fact]
        public void NumbersAreGroupedByThrees()
        {
            Assert.Equal("1 234 567", 1234567.ToStringWithSpaces());
            // With true, positive numbers get a plus sign; negative numbers keep their minus
            // either way.
            Assert.Equal("+1 000", 1000.ToStringWithSpaces(true));
            Assert.Equal("-12 345", (-12345).ToStringWithSpaces(true));
        }
    }
}

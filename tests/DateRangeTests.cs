/*
 * Checks how DateRange places dates. The string constructor parses each end and leaves it open
 * when the string is blank or unreadable. The DateTime constructor treats MinValue and MaxValue as
 * open ends.
 */
using System;
using TalveBex.DNN.Modules.UserExport;
using Xunit;

namespace TalveBex.DNN.Tests
{
    public class DateRangeTests
    {
        [Fact]
        public void PlacesDatesBeforeInsideOrAfterARangeReadFromStrings()
        {
            var range = new DateRange("2026-03-01", "2026-03-31");
            // For March 1 to 31, February 28 gives -1 and April 1 gives 1, while March 15 counts
            // as inside.
            Assert.Equal(-1, range.CompareTo(new DateTime(2026, 2, 28)));
            Assert.True(range.InRange(new DateTime(2026, 3, 15)));
            Assert.Equal(1, range.CompareTo(new DateTime(2026, 4, 1)));

            // Both " " and "no date" fail to parse, so both ends are open and any date, early or
            // late, is in range.
            var open = new DateRange(" ", "no date");
            Assert.True(open.StartDateIsNull && open.EndDateIsNull);
            Assert.True(open.InRange(new DateTime(1900, 1, 1)) && open.InRange(new DateTime(2999, 1, 1)));
            // An open start does not open the end: April 1 still lies after March 31 and gives 1.
            Assert.Equal(1, new DateRange("", "2026-03-31").CompareTo(new DateTime(2026, 4, 1)));
        }

        [Fact]
        public void MinAndMaxValueLeaveTheEndsOpen()
        {
            var day = new DateTime(2026, 3, 1);
            var range = new DateRange(DateTime.MinValue, day);
            Assert.True(range.StartDateIsNull);
            // HasValue is false as soon as one end is open, and true once both ends are set, even
            // to the same day.
            Assert.False(range.HasValue);
            Assert.True(new DateRange(day, DateTime.MaxValue).EndDateIsNull);
            Assert.True(new DateRange(day, day).HasValue);
        }
    }
}

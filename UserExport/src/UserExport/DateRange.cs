/*
 * Represents a date interval whose missing bounds are stored as null but read back as
 * DateTime.MinValue or DateTime.MaxValue, so an open end admits every date on that side. The
 * setters and string parsing turn those extreme values back into null. CompareTo and InRange test
 * a date against the inclusive bounds.
 */
using System;

namespace TalveBex.DNN.Modules.UserExport
{
    public class DateRange : IComparable<DateTime>
    {
        private DateTime? _StartDate;
        private DateTime? _EndDate;

        public DateRange()
        {
        }

        public DateRange(DateTime? startDate, DateTime? endDate)
        {
            _StartDate = startDate;
            _EndDate = endDate;
        }

        /// <summary>
        /// Assigns through the setters, so passing MinValue or MaxValue leaves that bound open. The
        /// nullable constructor stores its values exactly as given.
        /// </summary>
        public DateRange(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateRange(string startDate, string endDate)
        {
            _StartDate = Parse(startDate);
            _EndDate = Parse(endDate);
        }

        public DateTime StartDate
        {
            get
            {
                return StartDateIsNull ? DateTime.MinValue : _StartDate.Value;
            }
            set
            {
                if (value == DateTime.MinValue)
                    _StartDate = null;
                else
                    _StartDate = value;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return EndDateIsNull ? DateTime.MaxValue : _EndDate.Value;
            }
            set
            {
                if (value == DateTime.MaxValue)
                    _EndDate = null;
                else
                    _EndDate = value;
            }
        }

        public bool StartDateIsNull
        {
            get
            {
                return !_StartDate.HasValue;
            }
        }

        public bool EndDateIsNull
        {
            get
            {
                return !_EndDate.HasValue;
            }
        }

        /// <summary>
        /// True only when both bounds are set; a range open at either end gives false.
        /// </summary>
        public bool HasValue
        {
            get { return _StartDate.HasValue && _EndDate.HasValue; }
        }

        public static DateRange Empty = new DateRange();

        /// <summary>
        /// Returns -1 before the start, 1 after the end, and otherwise 0, with both bounds
        /// inclusive. For example, a date equal to EndDate gives 0, and with no start set any date
        /// up to EndDate gives 0.
        /// </summary>
        public int CompareTo(DateTime other)
        {
            int result = 0;

            if (other < StartDate)
                result = -1;
            else if (other > EndDate)
                result = 1;

            return result;
        }

        public bool InRange(DateTime other)
        {
            return CompareTo(other) == 0;
        }

        private DateTime? Parse(string dateString)
        {
            dateString = dateString.Trim();
            DateTime result;

            // Blank text, unparseable text and the two extreme values all become null, so they
            // give an open bound rather than a stored extreme date.
            if (dateString != string.Empty &&
                DateTime.TryParse(dateString, out result) &&
                result > DateTime.MinValue && result < DateTime.MaxValue)
            {
                return result;
            }
            else
            {
                return null;
            }
        }
    }
}

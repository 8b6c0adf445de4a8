/*
 * Describes a time zone as plain data: an id, display, standard and daylight names, a base UTC
 * offset, a daylight-saving flag and an optional list of adjustment rules. Each rule holds a date
 * range, a daylight delta and a start and end transition time. Other code can build these objects
 * only through the internal constructors, and private setters keep most values fixed once built.
 * Disposing a zone disposes each of its rules, then empties and drops the list.
 */
using System;

namespace Norvano.VW.RT.Web.Core
{
    public class VWTimeZoneInfo : IDisposable
    {
        internal string Id;
        public string DisplayName { get; private set; }
        internal string StandardName { get; private set; }
        internal string DaylightName { get; private set; }
        public bool SupportsDaylightSavingTime { get; private set; }
        public TimeSpan BaseUTCOffset { get; private set; }
        /// <summary>
        /// Public mutable field rather than a property; it stays null when the six-argument
        /// constructor is used.
        /// </summary>
        public System.Collections.Generic.List<VWAdjustmentRule> AdjustmentRules;

        /// <summary>
        /// Hides the default constructor, so the internal constructors are the only way for other
        /// code to build one.
        /// </summary>
        private VWTimeZoneInfo() { }

        /// <summary>
        /// Leaves AdjustmentRules null; Dispose checks for that.
        /// </summary>
        internal VWTimeZoneInfo(string id, string displayName, string standardName, string daylightName, bool supportsDaylightSavingTime, TimeSpan baseUTCOffset)
        {
            this.Id = id;
            this.DisplayName = displayName;
            this.StandardName = standardName;
            this.DaylightName = daylightName;
            this.SupportsDaylightSavingTime = supportsDaylightSavingTime;
            this.BaseUTCOffset = baseUTCOffset;
        }

        /// <summary>
        /// Stores the caller's list object itself, so changes made through either reference are
        /// shared, and Dispose clears that same list.
        /// </summary>
        internal VWTimeZoneInfo(string id, string displayName, string standardName, string daylightName, bool supportsDaylightSavingTime, TimeSpan baseUTCOffset, System.Collections.Generic.List<VWAdjustmentRule> adjustmentRules)
        {
            this.Id = id;
            this.DisplayName = displayName;
            this.StandardName = standardName;
            this.DaylightName = daylightName;
            this.SupportsDaylightSavingTime = supportsDaylightSavingTime;
            this.BaseUTCOffset = baseUTCOffset;
            this.AdjustmentRules = adjustmentRules;
        }

        public void Dispose()
        {
            // Once the list has been set to null, any later call skips this block and does
            // nothing.
            if (this != null && this.AdjustmentRules != null)
            {
                foreach (VWAdjustmentRule item in this.AdjustmentRules)
                {
                    // A rule's Dispose only drops its two transition references; the rule object
                    // stays in use by anyone still holding it.
                    item.Dispose();
                }
                this.AdjustmentRules.Clear();
                this.AdjustmentRules = null;
            }
        }

        /// <summary>
        /// One period of daylight-saving behaviour: DateStart to DateEnd bound when it applies, and
        /// the two transition times mark when daylight time begins and ends.
        /// </summary>
        public class VWAdjustmentRule : IDisposable
        {
            internal string Id;
            public VWTransitionTime DaylightTransitionStart { get; private set; }
            public VWTransitionTime DaylightTransitionEnd { get; private set; }
            public DateTime DateStart { get; private set; }
            public DateTime DateEnd { get; private set; }
            public TimeSpan DaylightDelta { get; private set; }
            private VWAdjustmentRule() { }

            internal VWAdjustmentRule(string id, VWTransitionTime daylightTransitionStart, VWTransitionTime daylightTransitionEnd, DateTime dateStart, DateTime dateEnd, TimeSpan daylightDelta)
            {
                this.Id = id;
                this.DaylightTransitionStart = daylightTransitionStart;
                this.DaylightTransitionEnd = daylightTransitionEnd;
                this.DateStart = dateStart;
                this.DateEnd = dateEnd;
                this.DaylightDelta = daylightDelta;
            }

            public void Dispose()
            {
                // Only the transition times are released; the dates, delta and Id keep their
                // values.
                if (this != null)
                {
                    this.DaylightTransitionStart = null;
                    this.DaylightTransitionEnd = null;
                }
            }
        }

        /// <summary>
        /// A transition point given by time of day, day, day of week, week and month. It holds no
        /// resources, so it is not disposable.
        /// </summary>
        public class VWTransitionTime
        {
            internal DateTime TimeOfDay { get; private set; }
            internal int Day { get; private set; }
            internal DayOfWeek DayOfWeek { get; private set; }
            internal int Week { get; private set; }
            internal int Month { get; private set; }
            private VWTransitionTime() { }

            internal VWTransitionTime(DateTime timeOfDay, int day, DayOfWeek dayOfWeek, int week, int month)
            {
                this.TimeOfDay = timeOfDay;
                this.Day = day;
                this.DayOfWeek = dayOfWeek;
                this.Week = week;
                this.Month = month;
            }
        }
    }
}

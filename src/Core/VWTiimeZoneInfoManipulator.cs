/*
 * Keeps a per-instance dictionary from a string key to VWTimeZoneInfo and builds timezone objects,
 * adjustment rules and transition times, copying a system time zone's data into the module's own
 * types when asked. MapTimezoneInfo, GetTimezoneInfoForOu and RemoveTimezoneInfoForOu share the
 * map, which is created on the first insert and dropped by Dispose. The system-copy path looks up
 * a TimeZoneInfo by id, wraps its fields, then converts each framework adjustment rule through
 * CreateTransitionTime, CreateAdjustmentRule and AddAdjustmentRule. CalculateDateTime turns a
 * transition time into a concrete date. Most methods rethrow any exception unchanged with a bare
 * throw, which keeps the original stack trace.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Norvano.VW.RT.Web.Core
{
    [Serializable]
    internal sealed class VWTiimeZoneInfoManipulator : IVWTimeZoneManipulator, IDisposable
    {
        #region Data Members

        /// <summary>
        /// Null until the first MapTimezoneInfo call, and null again after Dispose; every reader
        /// checks for null before use.
        /// </summary>
        private Dictionary<string, VWTimeZoneInfo> _vwTimezoneInfoMap;

        #endregion

        #region IVWTimeZoneManipulator Members

        /// <summary>
        /// Upserts the entry: an existing key is overwritten and the old instance is not disposed.
        /// A null key makes the dictionary throw ArgumentNullException.
        /// </summary>
        public void MapTimezoneInfo(string ouInstance, VWTimeZoneInfo vwTimezoneInfo)
        {
            try
            {
                // Lazy creation means a manipulator that was disposed can still be used again and
                // starts with an empty map.
                _vwTimezoneInfoMap = _vwTimezoneInfoMap ?? new Dictionary<string, VWTimeZoneInfo>();
                if (_vwTimezoneInfoMap.ContainsKey(ouInstance))
                {
                    _vwTimezoneInfoMap[ouInstance] = vwTimezoneInfo;
                }
                else
                {
                    _vwTimezoneInfoMap.Add(ouInstance, vwTimezoneInfo);
                }
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null both when nothing was ever mapped and when the key is absent, so callers
        /// cannot tell the two apart.
        /// </summary>
        public VWTimeZoneInfo GetTimezoneInfoForOu(string ou)
        {
            try
            {
                if (_vwTimezoneInfoMap != null && _vwTimezoneInfoMap.ContainsKey(ou))
                {
                    return _vwTimezoneInfoMap[ou];
                }
                return null;
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        public void RemoveTimezoneInfoForOu(string ou)
        {
            try
            {
                if (_vwTimezoneInfoMap != null && _vwTimezoneInfoMap.ContainsKey(ou))
                {
                    // The stored instance is disposed before it is removed, so any caller still
                    // holding it from GetTimezoneInfoForOu now has a disposed object.
                    ClearTimezoneInfo(_vwTimezoneInfoMap[ou]);
                    _vwTimezoneInfoMap.Remove(ou);
                }
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        public VWTimeZoneInfo CreateTimezoneInfo(string id, string displayName, string standardName, string daylightName, bool supportsDaylightSavingTime, TimeSpan baseUTCOffset)
        {
            try
            {
                return new VWTimeZoneInfo(id, displayName, standardName, daylightName, supportsDaylightSavingTime, baseUTCOffset);
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        public VWTimeZoneInfo CreateTimezoneInfo(string id, string displayName, string standardName, string daylightName, bool supportsDaylightSavingTime, TimeSpan baseUTCOffset, List<VWTimeZoneInfo.VWAdjustmentRule> adjustmentRules)
        {
            try
            {
                return new VWTimeZoneInfo(id, displayName, standardName, daylightName, supportsDaylightSavingTime, baseUTCOffset, adjustmentRules);
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        public VWTimeZoneInfo.VWAdjustmentRule CreateAdjustmentRule(string id, VWTimeZoneInfo.VWTransitionTime daylightTransitionStart, VWTimeZoneInfo.VWTransitionTime daylightTransitionEnd, DateTime dateStart, DateTime dateEnd, TimeSpan daylightDelta)
        {
            try
            {
                return new VWTimeZoneInfo.VWAdjustmentRule(id, daylightTransitionStart, daylightTransitionEnd, dateStart, dateEnd, daylightDelta);
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        public VWTimeZoneInfo.VWTransitionTime CreateTransitionTime(DateTime timeOfDay, int day, DayOfWeek dayOfWeek, int week, int month)
        {
            try
            {
                return new VWTimeZoneInfo.VWTransitionTime(timeOfDay, day, dayOfWeek, week, month);
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing when vwTimezoneInfo is null. Duplicates are judged by an exact,
        /// case-sensitive Id match, unlike AddAdjustmentRules.
        /// </summary>
        public void AddAdjustmentRule(VWTimeZoneInfo vwTimezoneInfo, VWTimeZoneInfo.VWAdjustmentRule adjustmentRule)
        {
            try
            {
                if (vwTimezoneInfo != null)
                {
                    vwTimezoneInfo.AdjustmentRules = vwTimezoneInfo.AdjustmentRules ?? new List<VWTimeZoneInfo.VWAdjustmentRule>();
                    if (vwTimezoneInfo.AdjustmentRules.Where(rule => rule.Id == adjustmentRule.Id).Count() == 0)
                    {
                        vwTimezoneInfo.AdjustmentRules.Add(adjustmentRule);
                    }
                }
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        /// <summary>
        /// When the target list is null, every given rule is added with no Id check. Otherwise each
        /// rule is added only if no existing rule has the same Id, ignoring case. A null
        /// adjustmentRules throws.
        /// </summary>
        public void AddAdjustmentRules(VWTimeZoneInfo vwTimezoneInfo, List<VWTimeZoneInfo.VWAdjustmentRule> adjustmentRules)
        {
            try
            {
                if (vwTimezoneInfo != null)
                {
                    if (vwTimezoneInfo.AdjustmentRules == null)
                    {
                        vwTimezoneInfo.AdjustmentRules = new List<VWTimeZoneInfo.VWAdjustmentRule>();
                        vwTimezoneInfo.AdjustmentRules.AddRange(adjustmentRules);
                    }
                    else
                    {
                        foreach (var adjustmentRule in adjustmentRules)
                        {
                            if (vwTimezoneInfo.AdjustmentRules.Where(rule => string.Compare(rule.Id, adjustmentRule.Id, StringComparison.OrdinalIgnoreCase) == 0).Count() == 0)
                            {
                                vwTimezoneInfo.AdjustmentRules.Add(adjustmentRule);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null when no system zone matches the id, ignoring case. SingleOrDefault throws
        /// InvalidOperationException if more than one zone matches.
        /// </summary>
        public VWTimeZoneInfo GetFWTimezoneInfoAndUpdateVWTimeZoneInfo(string id)
        {
            var fwTzInfo = TimeZoneInfo.GetSystemTimeZones().SingleOrDefault(tzInfo => string.Compare(tzInfo.Id, id, StringComparison.OrdinalIgnoreCase) == 0);
            VWTimeZoneInfo vwTzInfo = null;

            if (fwTzInfo != null)
            {
                vwTzInfo = CreateTimezoneInfo(fwTzInfo.Id, fwTzInfo.DisplayName, fwTzInfo.StandardName, fwTzInfo.DaylightName, fwTzInfo.SupportsDaylightSavingTime, fwTzInfo.BaseUtcOffset);
                GetFWAdjustableRulesAndUpdateVWAdjustmentRules(vwTzInfo, fwTzInfo);
            }
            return vwTzInfo;
        }

        /// <summary>
        /// Rule ids are built from the zone id and a running count from 1 in framework order, for
        /// example "X_rule_1" and "X_rule_2". Because AddAdjustmentRule skips ids it already has,
        /// running this twice on the same object adds nothing new.
        /// </summary>
        public void GetFWAdjustableRulesAndUpdateVWAdjustmentRules(VWTimeZoneInfo vwTimeZoneInfo, TimeZoneInfo timeZoneInfo)
        {
            if (timeZoneInfo != null)
            {
                var count = 0;
                foreach (var fwAdjustmentRule in timeZoneInfo.GetAdjustmentRules())
                {
                    var daylightTransitionStart = CreateTransitionTime(fwAdjustmentRule.DaylightTransitionStart.TimeOfDay, fwAdjustmentRule.DaylightTransitionStart.Day, fwAdjustmentRule.DaylightTransitionStart.DayOfWeek, fwAdjustmentRule.DaylightTransitionStart.Week, fwAdjustmentRule.DaylightTransitionStart.Month);
                    var daylightTransitionEnd = CreateTransitionTime(fwAdjustmentRule.DaylightTransitionEnd.TimeOfDay, fwAdjustmentRule.DaylightTransitionEnd.Day, fwAdjustmentRule.DaylightTransitionEnd.DayOfWeek, fwAdjustmentRule.DaylightTransitionEnd.Week, fwAdjustmentRule.DaylightTransitionEnd.Month);
                    count++;
                    AddAdjustmentRule(vwTimeZoneInfo, CreateAdjustmentRule(timeZoneInfo.Id + "_rule_" + count.ToString(), daylightTransitionStart, daylightTransitionEnd, fwAdjustmentRule.DateStart, fwAdjustmentRule.DateEnd, fwAdjustmentRule.DaylightDelta));
                }
            }
        }

        public void GetFWAdjustableRulesAndUpdateVWAdjustmentRules(VWTimeZoneInfo vwTimeZoneInfo)
        {
            try
            {
                // Single throws when no system zone, or more than one, matches the Id. A null
                // vwTimeZoneInfo fails inside the lambda.
                TimeZoneInfo timeZoneInfo = TimeZoneInfo.GetSystemTimeZones().Single(tzInfo => string.Compare(tzInfo.Id, vwTimeZoneInfo.Id, StringComparison.OrdinalIgnoreCase) == 0);
                GetFWAdjustableRulesAndUpdateVWAdjustmentRules(vwTimeZoneInfo, timeZoneInfo);
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        public DateTime CalculateDateTime(VWTimeZoneInfo.VWTransitionTime vwTransitionTime)
        {
            try
            {
                // Year, hour, minute and second come from TimeOfDay, and month and day come from
                // the transition itself. With Day 1 (or less) and Week 1-5 the rule floats: the
                // Week-th DayOfWeek of the month, week 5 being the last (as the framework's rules).
                VWTimeZoneInfo.VWTransitionTime t = vwTransitionTime;
                // A Day above 1 or a Week below 1 means a fixed date: the value of Day is used
                // directly as the day of the month.
                if (t.Day > 1 || t.Week < 1)
                    return CalculateDateTime(t.TimeOfDay.Year, t.Month, t.Week, t.Day, t.TimeOfDay.Hour, t.TimeOfDay.Minute, t.TimeOfDay.Second);
                // The time is built on the 1st of the month, so the offset below counts from that
                // day.
                DateTime first = CalculateDateTime(t.TimeOfDay.Year, t.Month, t.Week, 1, t.TimeOfDay.Hour, t.TimeOfDay.Minute, t.TimeOfDay.Second);
                // Moves forward to the first wanted weekday, then adds whole weeks. For example,
                // March 2024 begins on Friday (5) and the wanted day is Sunday (0): (0-5+7)%7 = 2
                // gives March 3, and Week 2 adds 7 to give March 10.
                DateTime date = first.AddDays(((int)t.DayOfWeek - (int)first.DayOfWeek + 7) % 7 + 7 * (t.Week - 1));
                // If the weeks run past the month, go back one week. For April 2024 (begins
                // Monday), Sunday week 5 gives April 7 + 28 = May 5, so April 28 is returned.
                return date.Month == t.Month ? date : date.AddDays(-7);
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The date is built from year, month, day, hour, minute and second only. An impossible
        /// combination, such as day 31 in April, makes DateTime throw ArgumentOutOfRangeException,
        /// which is rethrown.
        /// </summary>
        public DateTime CalculateDateTime(int year, int month, int week, int day, int hour, int minute, int second)
        {
            try
            {
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch (ArgumentOutOfRangeException rangeException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Disposes the given instance. Setting the parameter to null only clears this local copy,
        /// so callers still have to remove the entry from the map.
        /// </summary>
        private void ClearTimezoneInfo(VWTimeZoneInfo vwTimezoneInfo)
        {
            if (vwTimezoneInfo != null)
            {
                vwTimezoneInfo.Dispose();
                vwTimezoneInfo = null;
            }
        }

        /// <summary>
        /// Runs only when disposing is true: every mapped instance is disposed, then the map is
        /// emptied and released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && _vwTimezoneInfoMap != null)
            {
                foreach (var vwTimezoneInfo in _vwTimezoneInfoMap.Values)
                {
                    ClearTimezoneInfo(vwTimezoneInfo);
                }
                _vwTimezoneInfoMap.Clear();
                _vwTimezoneInfoMap = null;
            }
        }

        #endregion
    }
}

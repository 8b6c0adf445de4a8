using System;
using System.Collections.Generic;

namespace Norvano.VW.RT.Web.Core
{
       /// <summary>
       /// Keeps a time zone for each organisational unit and builds daylight-saving rules.
       /// </summary>
       public interface IVWTimeZoneManipulator : IDisposable
        {
            /// <summary>
            /// Maps an organisational unit to a time zone, used later by GetTimezoneInfoForOu.
            /// </summary>
            void MapTimezoneInfo(string ouInstance, VWTimeZoneInfo vwTimezoneInfo);
            VWTimeZoneInfo GetTimezoneInfoForOu(string ou);
            void RemoveTimezoneInfoForOu(string ou);

            #region Create VW TimezoneInfo Methods

            VWTimeZoneInfo CreateTimezoneInfo(string id, string displayName, string standardName,
                string daylightName, bool supportsDaylightSavingTime, TimeSpan baseUTCOffset);

            /// <summary>
            ///  Create VWTimeZoneInfo object for the given dates
            /// </summary>
            /// <returns>VWTimeZoneInfo object</returns>
            VWTimeZoneInfo CreateTimezoneInfo(string id, string displayName, string standardName,
                string daylightName, bool supportsDaylightSavingTime, TimeSpan baseUTCOffset,
                List<VWTimeZoneInfo.VWAdjustmentRule> adjustmentRules);

            VWTimeZoneInfo.VWAdjustmentRule CreateAdjustmentRule(string id,
            VWTimeZoneInfo.VWTransitionTime daylightTransitionStart,
            VWTimeZoneInfo.VWTransitionTime daylightTransitionEnd,
            DateTime dateStart,
            DateTime dateEnd,
            TimeSpan daylightDelta);

            /// <summary>
            /// A transition is given as a month, a week and a weekday at a time of day, with day as
            /// the fixed date.
            /// </summary>
            VWTimeZoneInfo.VWTransitionTime CreateTransitionTime(DateTime timeOfDay, int day,
                DayOfWeek dayOfWeek, int week, int month);

            #endregion

            #region AdjustmentRule and ADList related Methods
            
            void AddAdjustmentRule(VWTimeZoneInfo vwTimezoneInfo, VWTimeZoneInfo.VWAdjustmentRule adjustmentRule);

            void AddAdjustmentRules(VWTimeZoneInfo vwTimezoneInfo,
                List<VWTimeZoneInfo.VWAdjustmentRule> adjustmentRules);


            #endregion

        /// <summary>
        /// Builds the local time zone from the framework zone with the given id.
        /// </summary>
        VWTimeZoneInfo GetFWTimezoneInfoAndUpdateVWTimeZoneInfo(string id);

        /// <summary>
        /// Copies the framework adjustment rules into the local zone; the single-argument form
        /// gives no source zone.
        /// </summary>
        void GetFWAdjustableRulesAndUpdateVWAdjustmentRules(VWTimeZoneInfo vwTimeZoneInfo,
            TimeZoneInfo timeZoneInfo);

        void GetFWAdjustableRulesAndUpdateVWAdjustmentRules(VWTimeZoneInfo vwTimeZoneInfo);

        /// <summary>
        /// If the year in the Transition time is not specified,
        /// this method will calculate the given date falls from Daylight to Standard time
        /// or Standard to Daylight time.
        /// </summary>
        DateTime CalculateDateTime(VWTimeZoneInfo.VWTransitionTime vwTransitionTime);

        /// <summary>
        /// In the strings, there are no perfect formats for converting a week into date.
        /// In this function I'm passing week as an datepart.
        /// </summary>
        DateTime CalculateDateTime(int year, int month, int week, int day,
            int hour, int minute, int second);
        }

}

/*
 * Turns a past time into a localized phrase relative to the local clock, choosing by whole elapsed
 * days and, within a day, by elapsed seconds.
 */
using System;
using static PlantsGame.Configs;

namespace PlantsGame.Localization
{
    public static class DateUtils
    {
        public static string PrintRelativeDateLocalized(this DateTime d)
        {
            var diff = DateTime.Now.Subtract(d);
            // The casts truncate toward zero, so 23 hours gives 0 days, and only a gap of a full
            // day or more ahead counts as future.
            var days = (int)diff.TotalDays;
            var seconds = (int)diff.TotalSeconds;

            if (days < 0)
            {
                return Strings.TimeInTheFuture.GetLocalizedString();
            }
            
            if (days == 0)
            {
                if (seconds < 60)
                {
                    return Strings.TimeJustNow.GetLocalizedString();
                }

                if (seconds < 120)
                {
                    return Strings.TimeOneMinuteAgo.GetLocalizedString();
                }
                
                if (seconds < 3600)
                {
                    return Strings.TimeMinutesAgo.GetLocalizedString(Math.Floor(((float)seconds / 60)));
                }
                
                if (seconds < 7200)
                {
                    return Strings.TimeOneHourAgo.GetLocalizedString();
                }
                
                if (seconds < 86400)
                {
                    // Seconds are divided as integers before the cast, e.g. 9000 seconds gives 2
                    // hours.
                    return Strings.TimeHoursAgo.GetLocalizedString(Math.Floor((float)(seconds / 3600)));
                }
            }
            
            // Any gap from 24 hours to just under 48 hours reads as yesterday.
            if (days == 1)
            {
                return Strings.TimeYesterday.GetLocalizedString();
            }
            
            if (days < 7)
            {
                return Strings.TimeDaysAgo.GetLocalizedString(days);
            }

            // Weeks round up, e.g. 10 days gives 1.43, shown as 2 weeks.
            return Strings.TimeWeeksAgo.GetLocalizedString(Math.Ceiling(days / 7f));
        }
    }
}

/*
 * Chooses a Hebrew greeting from the local hour (before 12, before 17, or later) and appends the
 * adjective form that agrees with the chosen word.
 */
using System;

namespace CyraLio.utils
{
    public class TimeUtils
    {
        public static string GetDayPart()
        {
            if (DateTime.Now.Hour < 12) return "בוקר";
            else if (DateTime.Now.Hour < 17) return "צהריים";
            else return "ערב";
        }

        public static string GetDayWelcomePart()
        {
            string dayPart = GetDayPart();
            // The midday word takes the plural adjective, while the other two take the singular.
            if (dayPart == "צהריים") dayPart += " טובים";
            else dayPart += " טוב";
            return dayPart;
        }
    }
}

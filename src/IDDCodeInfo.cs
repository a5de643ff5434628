/*
 * Time-zone record for one dialling area code: the country name and text offsets from GMT for the
 * start and end of its range, each with a daylight-saving variant. GetTimeFriendlyText converts
 * the current UTC time by each offset and formats the result as "(start to end)", or as "(start)"
 * when there is no end, with a Today, Yesterday or Tomorrow label when the area's date differs
 * from or matches the device's date.
 */
using System;
using System.Globalization;


namespace CallingCardApp
{
    public class IDDCodeInfo
    {
        public string AreaCode;
        public string CountryName;
        public string StartGMTBase;
        public string EndGMTBase;
        public string StartDSTGMTBase;
        public string EndDSTGMTBase;

        /// <summary>
        /// Reads the sign from the first character, hours from characters 1–2 and minutes from
        /// characters 4–5. For example, "+05:30" gives 330 minutes and "-03:00" gives -180. An
        /// empty base yields empty text.
        /// </summary>
        private string _GetAreaCodeTime(DateTime utctime, string format, string GMTBase)
        {
            string timeText = "";

            if (!String.IsNullOrEmpty(GMTBase))
            {
                int hourOffSet = 0;
                int minOffSet = 0;
                // If the hour digits do not parse, the offset stays 0 and the area time equals
                // UTC.
                if (Int32.TryParse(GMTBase.Substring(1, 2), out hourOffSet))
                {
                    if (Int32.TryParse(GMTBase.Substring(4, 2), out minOffSet))
                    {
                        minOffSet = minOffSet + (hourOffSet * 60);
                    }
                    minOffSet = (GMTBase[0] == '-') ? minOffSet * -1 : minOffSet; 
                }
                var areatime = utctime.Add(new TimeSpan(0, minOffSet, 0));
                var currenttime = utctime.ToLocalTime();
                // The area date is compared with the device's local date. If the device is one day
                // ahead, the label is "Yesterday"; if it is one day behind, "Tomorrow".
                if (currenttime.Date == areatime.Date)
                {
                    timeText += "Today ";
                }
                else if (currenttime.Date == areatime.Date.AddDays(1))
                {
                    timeText += "Yesterday ";
                }
                else if (currenttime.Date == areatime.Date.AddDays(-1))
                {
                    timeText += "Tomorrow ";
                }
                timeText += areatime.ToString(format, CultureInfo.CurrentCulture);
            }
            return timeText;
        }

        private string _AdjustForDST(DateTime utctime, string tztime, string dstBase)
        {
            // Whether daylight saving applies is decided by the device's local time, not the
            // area's; a missing DST base keeps the standard-time text.
            if (utctime.ToLocalTime().IsDaylightSavingTime())
            {
                return (!String.IsNullOrEmpty(dstBase))? _GetAreaCodeTime(utctime, "t", dstBase) : tztime;
            } 
            return tztime;
        }

        public string GetTimeFriendlyText()
        {
            var utcTime = DateTime.UtcNow;

            string timeText = "";
            // Without a country name and a start offset the result is empty, and callers hide the
            // text.
            if (!String.IsNullOrEmpty(CountryName) && !String.IsNullOrEmpty(StartGMTBase))
            {
                var startTime = _GetAreaCodeTime(utcTime, "t", StartGMTBase);
                startTime = _AdjustForDST(utcTime, startTime, StartDSTGMTBase);
                var endTime = _GetAreaCodeTime(utcTime, "t", EndGMTBase);
                endTime = _AdjustForDST(utcTime, endTime, EndDSTGMTBase);
                timeText = "(" + startTime;
                // An empty end offset produces an empty end time, so only the start time is shown.
                if (!String.IsNullOrEmpty(endTime))
                {
                    timeText = timeText + " to " + endTime;
                }
                timeText = timeText + ")";
            }
            return timeText;
        }
    }
}

using System.Collections.Generic;
namespace UsbLogger.Model
{
    /// <summary>
    /// An entry of the whole-hour time-zone list: "-12" .. "-1", "UTC", "+1" .. "+12".
    /// </summary>
    public class TimeZone
    {
        public string TimeZoneName { get; set; }

        public static List<TimeZone> GetTimeZoneList()
        {
            var list = new List<TimeZone>();
            for (var hours = -12; hours <= 12; hours++)
            {
                var name = hours > 0 ? "+" + hours : hours.ToString();
                if (hours == 0)
                {
                    name = "UTC";
                }
                list.Add(new TimeZone() { TimeZoneName = name });
            }
            return list;
        }

        /// <summary>
        /// The index of the given hour offset in GetTimeZoneList.
        /// </summary>
        public static int GetIndex(int hours)
        {
            return hours + 12;
        }
    }
}

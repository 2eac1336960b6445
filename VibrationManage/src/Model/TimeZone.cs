/*
 * Offers a fixed list of whole-hour UTC offsets and looks up an entry's position in that list by
 * display name or by offset. The list runs from +12 down to -12, so a returned index is valid only
 * for the list that GetTimeZoneList builds.
 */
using System;
using System.Collections.Generic;

namespace VibrationManage.Model
{
    public class TimeZone
    {
        public double TimeZoneID { get; set; }
        public string TimeZoneName { get; set; }


        public static List<TimeZone> GetTimeZoneList()
        {
            // 25 entries in descending order: +12 is at index 0, UTC at 12 and -12 at 24. Each
            // call builds a new list.
            return new List<TimeZone> {
                new TimeZone(){TimeZoneID = 12, TimeZoneName = "+12"},
                new TimeZone(){TimeZoneID = 11, TimeZoneName = "+11"},
                new TimeZone(){TimeZoneID = 10, TimeZoneName = "+10"},
                new TimeZone(){TimeZoneID = 9, TimeZoneName = "+9"},
                new TimeZone(){TimeZoneID = 8, TimeZoneName = "+8"},
                new TimeZone(){TimeZoneID = 7, TimeZoneName = "+7"},
                new TimeZone(){TimeZoneID = 6, TimeZoneName = "+6"},
                new TimeZone(){TimeZoneID = 5, TimeZoneName = "+5"},
                new TimeZone(){TimeZoneID = 4, TimeZoneName = "+4"},
                new TimeZone(){TimeZoneID = 3, TimeZoneName = "+3"},
                new TimeZone(){TimeZoneID = 2, TimeZoneName = "+2"},
                new TimeZone(){TimeZoneID = 1, TimeZoneName = "+1"},
                new TimeZone(){TimeZoneID = 0, TimeZoneName = "UTC"},
                new TimeZone(){TimeZoneID = -1, TimeZoneName = "-1"},
                new TimeZone(){TimeZoneID = -2, TimeZoneName = "-2"},
                new TimeZone(){TimeZoneID = -3, TimeZoneName = "-3"},
                new TimeZone(){TimeZoneID = -4, TimeZoneName = "-4"},
                new TimeZone(){TimeZoneID = -5, TimeZoneName = "-5"},
                new TimeZone(){TimeZoneID = -6, TimeZoneName = "-6"},
                new TimeZone(){TimeZoneID = -7, TimeZoneName = "-7"},
                new TimeZone(){TimeZoneID = -8, TimeZoneName = "-8"},
                new TimeZone(){TimeZoneID = -9, TimeZoneName = "-9"},
                new TimeZone(){TimeZoneID = -10, TimeZoneName = "-10"},
                new TimeZone(){TimeZoneID = -11, TimeZoneName = "-11"},
                new TimeZone(){TimeZoneID = -12, TimeZoneName = "-12"},
            };
        }


        /// <summary>
        /// Matches the display name exactly: "+8" gives 4 and "UTC" gives 12, while "8" and "+0"
        /// give -1.
        /// </summary>
        public static int GetIndex(string val)
        {
            List<TimeZone> list = GetTimeZoneList();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].TimeZoneName == val)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses exact double equality: 8 gives 4 and -3 gives 15, while a half-hour offset such as
        /// 5.5 gives -1 because the list holds whole hours only.
        /// </summary>
        public static int GetIndex(double val)
        {
            List<TimeZone> list = GetTimeZoneList();

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].TimeZoneID == val)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

/*
 * Keeps the groups a calendar timeline assigns its events to, with one designated default group,
 * and maps event categories to those groups. GetGroup picks a group by the first category name and
 * falls back to the default, so SetDefaultGroup must be called before any lookup. Static helpers
 * turn a colour index into a packed RGB integer and derive such a colour from arbitrary text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        private Group defaultGroup;
        public Group DefaultGroup { get { return defaultGroup; } }

        /// <summary>
        /// Removes the previous default from the list, if present, and appends the new one, so
        /// replacing the default does not leave the old group behind.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(this.defaultGroup))
            {
                Remove(this.defaultGroup);
            }

            this.defaultGroup = defaultGroup;
            Add(this.defaultGroup);
        }

        /// <summary>
        /// Accepts indexes 0 to 25 only and throws for any other value; indexes 15 and 25 give the
        /// same colour.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0:
                    return MakeRgb(217, 217, 227);

                case 1:
                    return MakeRgb(234, 0, 0);

                case 2:
                    return MakeRgb(11, 105, 0);

                case 3:
                    return MakeRgb(204, 169, 0);

                case 4:
                    return MakeRgb(213, 86, 0);

                case 5:
                    return MakeRgb(61, 64, 143);

                case 6:
                    return MakeRgb(14, 96, 82);

                case 7:
                    return MakeRgb(32, 0, 234);

                case 8:
                    return MakeRgb(42, 42, 205);

                case 9:
                    return MakeRgb(105, 0, 203);

                case 10:
                    return MakeRgb(169, 0, 151);

                case 11:
                    return MakeRgb(169, 105, 0);

                case 12:
                    return MakeRgb(141, 6, 3);

                case 13:
                    return MakeRgb(12, 126, 0);

                case 14:
                    return MakeRgb(174, 16, 175);

                case 15:
                    return MakeRgb(219, 127, 1);

                case 16:
                    return MakeRgb(11, 59, 222);

                case 17:
                    return MakeRgb(14, 89, 115);

                case 18:
                    return MakeRgb(122, 32, 125);

                case 19:
                    return MakeRgb(129, 147, 1);

                case 20:
                    return MakeRgb(219, 150, 0);

                case 21:
                    return MakeRgb(169, 160, 2);

                case 22:
                    return MakeRgb(169, 75, 2);

                case 23:
                    return MakeRgb(0, 87, 157);

                case 24:
                    return MakeRgb(201, 0, 188);

                case 25:
                    return MakeRgb(219, 127, 1);
            }
            throw new Exception("Unknown color");
        }

        private static int MakeRgb(int red, int green, int blue)
        {
            // Packs each channel into its own byte, red highest, e.g. MakeRgb(234, 0, 0) gives
            // 0xEA0000, which is 15335424.
            return (red << 16) | (green << 8) | blue;
        }

        /// <summary>One of the category colours, always the same for the same text.</summary>
        public static int FromText(string text)
        {
            // The first six hex digits of the hash give a value from 0 to 16777215; modulo 25 plus
            // one maps it to index 1 to 25, so index 0 is never chosen.
            return MapOutlookColorToColor(1 + Convert.ToInt32(text.GetHashId().Substring(0, 6), 16) % 25);
        }

        public Group GetGroup(string categories)
        {
            if (defaultGroup == null)
            {
                throw new Exception("Default group needs to be set first");
            }
            if (String.IsNullOrEmpty(categories))
            {
                return defaultGroup;
            }

            // Only the first entry of a semicolon-separated list counts, trimmed, e.g. "Work;
            // Travel" selects "Work"; the name comparison is exact and case-sensitive.
            var name = categories.Split(';').First().Trim();
            var group = this.FirstOrDefault(g => g.Name == name);
            if (group == null)
            {
                return defaultGroup;
            }
            return group;
        }
    }
}

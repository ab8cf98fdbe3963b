// Stand-in for the form designer's shared library, which can't be had here: comparison and
// normalisation of partial dates.
using System;

using LanlaNex.Designer.Shared.Functions;

namespace LanlaNex.Designer.Shared.PrebuiltFunctions
{
    public static class PrebuiltFunctions
    {
        /// <summary>
        /// Compares year, month, day, hour, minute and second in that order while the part is known
        /// in both dates, skipping a part that neither date allows. At the first other part that one
        /// of them doesn't know, the dates are equal.
        /// </summary>
        public static int _CompareDates(PFDateTime a, PFDateTime b)
        {
            if (a == null)
            {
                return (b == null) ? 0 : -1;
            }
            if (b == null)
            {
                return 1;
            }
            int[] partsA = GetParts(a);
            int[] partsB = GetParts(b);
            bool[] knownA = GetKnownParts(a);
            bool[] knownB = GetKnownParts(b);
            bool[] allowedA = GetAllowedParts(a);
            bool[] allowedB = GetAllowedParts(b);
            for (int part = 0; part < partsA.Length; part++)
            {
                if (!allowedA[part] && !allowedB[part])
                {
                    continue;
                }
                if (!knownA[part] || !knownB[part])
                {
                    return 0;
                }
                if (partsA[part] != partsB[part])
                {
                    return partsA[part].CompareTo(partsB[part]);
                }
            }
            return 0;
        }

        public static PFDateTime _NormalizeDate(PFDateTime date, PFDateTime template)
        {
            return Normalize(date, GetParts(template));
        }

        public static PFDateTime _NormalizeDateToMax(PFDateTime date)
        {
            return Normalize(date, new int[] { 9999, 12, 31, 23, 59, 59 });
        }

        /// <summary>
        /// Known parts come from the date and the others from the fallback; the day is then cut to
        /// the length of the resulting month.
        /// </summary>
        private static PFDateTime Normalize(PFDateTime date, int[] fallback)
        {
            int[] parts = GetParts(date);
            bool[] known = GetKnownParts(date);
            for (int part = 0; part < parts.Length; part++)
            {
                if (!known[part])
                {
                    parts[part] = fallback[part];
                }
            }
            int day = Math.Min(parts[2], DateTime.DaysInMonth(parts[0], parts[1]));
            return new PFDateTime(new DateTime(parts[0], parts[1], day, parts[3], parts[4], parts[5]), PFDateTime.DateTimeComponentType.AllAvailable);
        }

        private static int[] GetParts(PFDateTime date)
        {
            return new int[] { date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second };
        }

        private static bool[] GetAllowedParts(PFDateTime date)
        {
            return new bool[] { true, date.MonthAllowed, date.DayAllowed, date.HourAllowed, date.MinuteAllowed, date.SecondAllowed };
        }

        private static bool[] GetKnownParts(PFDateTime date)
        {
            return new bool[]
            {
                !date.YearUnknown && !date.YearEmpty,
                date.MonthAllowed && !date.MonthUnknown && !date.MonthEmpty,
                date.DayAllowed && !date.DayUnknown && !date.DayEmpty,
                date.HourAllowed && !date.HourUnknown && !date.HourEmpty,
                date.MinuteAllowed && !date.MinuteUnknown && !date.MinuteEmpty,
                date.SecondAllowed && !date.SecondUnknown && !date.SecondEmpty
            };
        }
    }
}

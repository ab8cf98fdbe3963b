/*
 * xUnit tests that pin down how FunctionsLibrary treats rows of form item values, null and partial
 * dates, and subsets of row indices. Four helpers build PFDateTime values with different allowed
 * parts: a full date and time, a day, a month, and a time of day. The partial ones show where
 * comparison and normalisation stop or fill in. The first group calls each function as the
 * designer would. The second group covers operator errors, null arrays, length rules and boundary
 * cases. No state is shared, since each test builds its own arrays.
 */
using System;
using System.Linq;
using System.Reflection;

using LanlaNex.Designer.Shared.Functions;
using Xunit;

using Components = LanlaNex.Designer.Shared.Functions.PFDateTime.DateTimeComponentType;

namespace LanlaNex.TalmeRia.DesignerFunctions.Tests
{
    public class FunctionsLibraryTests
    {
        private static PFDateTime Day(int year, int month, int day)
        {
            // Time parts are not allowed, so they take no part in comparisons or equality.
            return new PFDateTime(new DateTime(year, month, day), Components.Year | Components.Month | Components.Day);
        }

        private static PFDateTime Full(int year, int month, int day, int hour, int minute, int second)
        {
            // All six parts are allowed and known, so the whole date and time decides a
            // comparison.
            return new PFDateTime(new DateTime(year, month, day, hour, minute, second), Components.AllAvailable);
        }

        private static PFDateTime Month(int year, int month)
        {
            // The stored day of 1 is not allowed, so it counts as unknown. Normalisation fills it
            // in, and a comparison with another date stops at the day.
            return new PFDateTime(new DateTime(year, month, 1), Components.Year | Components.Month);
        }

        private static PFDateTime Time(int hour, int minute)
        {
            // Every time item gets the same date, 2000-01-01. Month and day are not allowed, so
            // the year ties and the hour and minute decide.
            return new PFDateTime(new DateTime(2000, 1, 1, hour, minute, 0), Components.Hour | Components.Minute);
        }

        // Each function as the designer calls it

        [Fact]
        public void DesignerCatalogueLabelsEveryFunctionAndParameter()
        {
            // DeclaredOnly keeps the count to methods declared on FunctionsLibrary itself.
            // NormalizeDateArrayEnd is left out of the count and the label checks, and is called
            // directly in DateNormalisation instead.
            MethodInfo[] functions = typeof(FunctionsLibrary).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                                                             .Where(m => m.Name != "NormalizeDateArrayEnd").ToArray();
            // Overloads count separately, so adding or removing any public static method, overload
            // included, changes this number.
            Assert.Equal(50, functions.Length);
            foreach (MethodInfo function in functions)
            {
                Assert.NotNull(function.GetCustomAttribute<DesignerFunctionAttribute>());
                Assert.NotNull(function.GetCustomAttribute<DesignerFunctionClassificationAttribute>());
                Assert.All(function.GetParameters(), p => Assert.NotNull(p.GetCustomAttribute<DesignerParameterAttribute>()));
            }
            // Giving the exact parameter types picks one overload of Subset among several: the
            // text one restricted to a subset. Parameter 2 is the value compared with.
            MethodInfo textSubset = typeof(FunctionsLibrary).GetMethod("Subset", new Type[] { typeof(object[]), typeof(string), typeof(string), typeof(int[]) });
            Assert.Equal("Value to compare with", textSubset.GetParameters()[2].GetCustomAttribute<DesignerParameterAttribute>().Description);
        }

        [Fact]
        public void RegexSubsetMatchesAndNotMatches()
        {
            object[] values = new object[] { "a1", "b", null, "a2" };
            // "^a" matches rows 0 and 3. The null row 2 appears in neither result, so the match
            // and non-match results together do not cover every row.
            Assert.Equal(new int[] { 0, 3 }, FunctionsLibrary.SubsetRegexMatch(values, "^a"));
            Assert.Equal(new int[] { 1 }, FunctionsLibrary.SubsetRegexNotMatch(values, "^a"));
            // With a subset, only the listed rows are tested. Row 2 is null and row 1 does not
            // match, leaving [3].
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.SubsetRegexMatch(values, "^a", new int[] { 3, 1, 2 }));
            Assert.Equal(new int[] { 1 }, FunctionsLibrary.SubsetRegexNotMatch(values, "^a", new int[] { 3, 1, 2 }));
        }

        [Fact]
        public void MissingDataSubsetCountsNullAndEmptyArrays()
        {
            // Null and an empty string array count as missing. The empty string "" does not, so
            // row 2 lands in SubsetNotNull.
            object[] values = new object[] { null, new string[0], "", new string[] { "x" }, 5 };
            Assert.Equal(new int[] { 0, 1 }, FunctionsLibrary.SubsetNull(values));
            Assert.Equal(new int[] { 2, 3, 4 }, FunctionsLibrary.SubsetNotNull(values));
            Assert.Equal(new int[] { 1 }, FunctionsLibrary.SubsetNull(values, new int[] { 1, 2 }));
            Assert.Equal(new int[] { 2 }, FunctionsLibrary.SubsetNotNull(values, new int[] { 1, 2 }));
        }

        [Fact]
        public void TextSubsetComparesValues()
        {
            object[] names = new object[] { "Ann", "Bob", null, "Ann" };
            Assert.Equal(new int[] { 0, 3 }, FunctionsLibrary.Subset(names, "==", "Ann"));
            // "!=" still leaves out the null row 2, so only Bob's row 1 comes back.
            Assert.Equal(new int[] { 1 }, FunctionsLibrary.Subset(names, "!=", "Ann"));
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.Subset(names, "==", "Ann", new int[] { 1, 2, 3 }));
            // The multi forms test each row against a list. "==" keeps rows equal to any entry,
            // and "!=" keeps non-null rows equal to none.
            Assert.Equal(new int[] { 1 }, FunctionsLibrary.SubsetMultiString(names, "==", new string[] { "Bob", "Cy" }));
            Assert.Equal(new int[] { 0, 3 }, FunctionsLibrary.SubsetMultiString(names, "!=", new string[] { "Bob" }));
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.SubsetMultiString(names, "==", new string[] { "Ann" }, new int[] { 1, 3 }));
        }

        [Theory]
        [InlineData("==", new int[] { 2 })]
        [InlineData("!=", new int[] { 0, 3 })]
        [InlineData(">", new int[] { 3 })]
        [InlineData(">=", new int[] { 2, 3 })]
        [InlineData("<", new int[] { 0 })]
        [InlineData("<=", new int[] { 0, 2 })]
        public void IntegerSubsetAppliesEachOperator(string compOper, int[] expected)
        {
            object[] values = new object[] { 5, null, 10, 15 };
            Assert.Equal(expected, FunctionsLibrary.Subset(values, compOper, 10));
            // A subset naming every row must give the same result as no subset.
            Assert.Equal(expected, FunctionsLibrary.Subset(values, compOper, 10, new int[] { 0, 1, 2, 3 }));
        }

        [Fact]
        public void IntegerMultiSubsetComparesWithList()
        {
            object[] values = new object[] { 5, null, 10, 15 };
            // 5 and 10 are in the list, so rows 0 and 2 match. Within subset { 1, 2 }, only row 2
            // does.
            Assert.Equal(new int[] { 0, 2 }, FunctionsLibrary.SubsetMultiInt(values, "==", new int[] { 5, 10 }));
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.SubsetMultiInt(values, "!=", new int[] { 5, 10 }));
            Assert.Equal(new int[] { 2 }, FunctionsLibrary.SubsetMultiInt(values, "==", new int[] { 5, 10 }, new int[] { 1, 2 }));
        }

        [Theory]
        [InlineData("==", new int[] { 1 })]
        [InlineData("!=", new int[] { 0, 2 })]
        [InlineData(">", new int[] { 2 })]
        [InlineData(">=", new int[] { 1, 2 })]
        [InlineData("<", new int[] { 0 })]
        [InlineData("<=", new int[] { 0, 1 })]
        public void DateSubsetAppliesEachOperator(string compOper, int[] expected)
        {
            object[] dates = new object[] { Day(2024, 1, 1), Day(2024, 6, 1), Day(2024, 12, 31), null };
            Assert.Equal(expected, FunctionsLibrary.Subset(dates, compOper, Day(2024, 6, 1)));
            Assert.Equal(expected, FunctionsLibrary.Subset(dates, compOper, Day(2024, 6, 1), new int[] { 0, 1, 2, 3 }));
        }

        [Fact]
        public void MergeSubsetsKeepsFirstOrderWithoutDuplicates()
        {
            // The result is not sorted. Row 0 from the second array is already present, so only 5
            // is appended after { 2, 0 }.
            Assert.Equal(new int[] { 2, 0, 5 }, FunctionsLibrary.MergeSubsets(new object[] { new int[] { 2, 0 }, new int[] { 0, 5 } }));
        }

        [Fact]
        public void IntegerMaxMinSum()
        {
            int[] values = new int[] { 3, -1, 7 };
            Assert.Equal(7, FunctionsLibrary.MaxInt(values));
            Assert.Equal(-1, FunctionsLibrary.MinInt(values));
            // The int[] overloads take the values directly: 3 + (-1) + 7 = 9.
            Assert.Equal(9, FunctionsLibrary.SumInt(values));
            object[] items = new object[] { 3, null, 7, 100 };
            int[] subSet = new int[] { 0, 1, 2 };
            Assert.Equal(7, FunctionsLibrary.MaxInt(items, subSet));
            Assert.Equal(3, FunctionsLibrary.MinInt(items, subSet));
            // With subset { 0, 1, 2 }, row 3's 100 is outside and the null row 1 is skipped, so
            // the sum is 3 + 7 = 10.
            Assert.Equal(10, FunctionsLibrary.SumInt(items, subSet));
        }

        [Fact]
        public void FloatMaxMinSum()
        {
            double[] values = new double[] { 1.5, -2, 3 };
            Assert.Equal(3, FunctionsLibrary.MaxFloat(values));
            Assert.Equal(-2, FunctionsLibrary.MinFloat(values));
            // 1.5 + (-2) + 3 = 2.5. The subset form below adds rows 0 and 2, giving 1.5 + 3.0 =
            // 4.5.
            Assert.Equal(2.5, FunctionsLibrary.SumFloat(values));
            object[] items = new object[] { 1.5, null, 3.0, 9.0 };
            int[] subSet = new int[] { 0, 1, 2 };
            Assert.Equal(3, FunctionsLibrary.MaxFloat(items, subSet));
            Assert.Equal(1.5, FunctionsLibrary.MinFloat(items, subSet));
            Assert.Equal(4.5, FunctionsLibrary.SumFloat(items, subSet));
        }

        [Fact]
        public void DateMaxMin()
        {
            object[] dates = new object[] { Day(2024, 1, 1), null, Day(2024, 6, 1), Day(2024, 12, 31) };
            // Assert.Same requires the element itself to be returned, not a new date with the same
            // value.
            Assert.Same(dates[3], FunctionsLibrary.MaxDate(dates));
            Assert.Same(dates[0], FunctionsLibrary.MinDate(dates));
            Assert.Same(dates[2], FunctionsLibrary.MaxDate(dates, new int[] { 0, 1, 2 }));
            // Within rows 1 to 3, the null row 1 is skipped and the earliest is 1 June at row 2.
            Assert.Same(dates[2], FunctionsLibrary.MinDate(dates, new int[] { 1, 2, 3 }));
        }

        [Fact]
        public void MergeArraysFillsNullsAndLeavesFirstArray()
        {
            object[] first = new object[] { "a", null, null };
            // Row by row, the first non-null value across the arrays, taken in order, wins.
            object[] merged = FunctionsLibrary.MergeArrays(new object[] { first, new object[] { null, "b", null }, new object[] { null, null, "c" } });
            Assert.Equal(new object[] { "a", "b", "c" }, merged);
            // The first array is left as it was, so the merge writes into a new array.
            Assert.Equal(new object[] { "a", null, null }, first);
        }

        [Fact]
        public void StackArraysAppendsInOrder()
        {
            // Arrays are appended in argument order, with no removal of duplicates.
            Assert.Equal(new object[] { 1, 2, 3 }, FunctionsLibrary.StackArrays(new object[] { new object[] { 1, 2 }, new object[] { 3 } }));
        }

        [Fact]
        public void ReplaceNullFillsMissingDates()
        {
            PFDateTime replacement = Day(2000, 1, 1);
            object[] dates = new object[] { Day(2024, 1, 1), null };
            object[] replaced = FunctionsLibrary.ReplaceNull(dates, replacement);
            // Non-null rows keep their own instance, and null rows get the replacement instance
            // itself. The input array stays unchanged.
            Assert.Same(dates[0], replaced[0]);
            Assert.Same(replacement, replaced[1]);
            Assert.Null(dates[1]);
        }

        [Fact]
        public void TypeConversion()
        {
            // Null stays null instead of becoming a string, and true becomes "True" as
            // bool.ToString gives it.
            Assert.Equal(new object[] { "1", null, "True" }, FunctionsLibrary.ToString(new object[] { 1, null, true }));
            Assert.Equal(42, FunctionsLibrary.StringToInt(" 42", -1));
            Assert.Equal(-1, FunctionsLibrary.StringToInt("x", -1));
            Assert.Equal(new object[] { 7, 0, null }, FunctionsLibrary.StringToInt(new object[] { "7", "x", null }, 0));
            // Without a default, unparsable text and null give null. So does the text of
            // int.MinValue.
            Assert.Equal(new object[] { 8, null, null, null }, FunctionsLibrary.StringToInt(new object[] { "8", "x", null, "-2147483648" }));
        }

        [Fact]
        public void MergeDateTimeTakesDateAndTime()
        {
            // The date parts come from the first value and the time parts from the second:
            // 2024-05-06 plus 13:45:30.
            PFDateTime merged = FunctionsLibrary.MergeDateTime(Full(2024, 5, 6, 0, 0, 0), Full(2000, 1, 1, 13, 45, 30), false);
            Assert.Equal(new DateTime(2024, 5, 6, 13, 45, 30), (DateTime)merged);
            object[] mergedArray = FunctionsLibrary.MergeDateTime(new object[] { Full(2024, 5, 6, 0, 0, 0), null }, new object[] { Full(2000, 1, 1, 9, 0, 0), Full(2000, 1, 1, 9, 0, 0) }, true);
            Assert.Equal(new DateTime(2024, 5, 6, 9, 0, 0), (DateTime)(PFDateTime)mergedArray[0]);
            // A null date gives null for that row even though its time is present.
            Assert.Null(mergedArray[1]);
        }

        [Fact]
        public void OverlappingPeriodsOverAllRowsAndWithinSubset()
        {
            // The periods are 1 Jan–15 Feb, 1 Mar–31 May, 1 Jun–31 Jul and 1 Apr–30 Apr. Row 1
            // overlaps only row 3, and row 0 overlaps none.
            object[] started = new object[] { Day(2024, 1, 1), Day(2024, 3, 1), Day(2024, 6, 1), Day(2024, 4, 1) };
            object[] ended = new object[] { Day(2024, 2, 15), Day(2024, 5, 31), Day(2024, 7, 31), Day(2024, 4, 30) };
            Assert.False(FunctionsLibrary.OverlappingPeriods(0, started, ended));
            Assert.True(FunctionsLibrary.OverlappingPeriods(1, started, ended));
            // Restricted to rows 0 to 2, nothing overlaps row 1. Restricted to { 3 }, the April
            // period does.
            Assert.False(FunctionsLibrary.OverlappingPeriods(1, started, ended, new int[] { 0, 1, 2 }));
            Assert.True(FunctionsLibrary.OverlappingPeriods(1, started, ended, new int[] { 3 }));
        }

        [Fact]
        public void DateNormalisation()
        {
            PFDateTime dayUnknown = Full(2021, 2, 1, 0, 0, 0);
            dayUnknown.DayUnknown = true;
            // The template is 31 Jan 08:30:00. Row 0 has a known time, so it keeps 00:00:00, and
            // its unknown day 31 is cut to 28 because 2021 is not a leap year. Month(2021, 6)
            // knows no day or time, so it gets day 31 cut to 30 and 08:30:00.
            object[] normalized = FunctionsLibrary.NormalizeDate(new object[] { dayUnknown, Month(2021, 6), null }, Full(2000, 1, 31, 8, 30, 0));
            Assert.Equal(new DateTime(2021, 2, 28, 0, 0, 0), (DateTime)(PFDateTime)normalized[0]);
            Assert.Equal(new DateTime(2021, 6, 30, 8, 30, 0), (DateTime)(PFDateTime)normalized[1]);
            Assert.Null(normalized[2]);
            object[] toMax = FunctionsLibrary.NormalizeDateToMax(new object[] { Month(2024, 2) });
            // 2024 is a leap year, so the maximum day of February is 29, and the time becomes
            // 23:59:59.
            Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 59), (DateTime)(PFDateTime)toMax[0]);
            // The day is known, so only the time is raised to 23:59:59. Null stays null.
            PFDateTime[] arrayEnd = (PFDateTime[])FunctionsLibrary.NormalizeDateArrayEnd(new PFDateTime[] { Day(2024, 4, 2), null });
            Assert.Equal(new DateTime(2024, 4, 2, 23, 59, 59), (DateTime)arrayEnd[0]);
            Assert.Null(arrayEnd[1]);
        }

        [Fact]
        public void TextNormalisation()
        {
            // "ALL" takes out the comma, then trimming and compacting leave one space before the
            // text is upper-cased.
            Assert.Equal("HELLO WORLD", FunctionsLibrary.NormalizeString("  Hello,  World ", "U", true, true, "ALL"));
            Array values = new object[] { " a ", null };
            // The array form changes the given array in place and returns that same array. Null
            // rows stay null.
            Assert.Same(values, FunctionsLibrary.NormalizeString(values, "U", true, false, null));
            Assert.Equal(new object[] { "A", null }, values);
        }

        // Rules, branches and error paths

        [Fact]
        public void MultiSelectRowsFallBackToRowSearch()
        {
            // Each row holds the choices of a multi-select item. An empty array and null are both
            // left out of "==" and "!=".
            object[] texts = new object[] { new string[] { "a", "b" }, new string[0], null, new string[] { "c" } };
            Assert.Equal(new int[] { 0 }, FunctionsLibrary.Subset(texts, "==", "a"));
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.Subset(texts, "!=", "a"));
            Assert.Equal(new int[] { 0 }, FunctionsLibrary.Subset(texts, "==", "a", new int[] { 3, 1, 0 }));
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.Subset(texts, "!=", "a", new int[] { 3, 1, 0 }));
            object[] numbers = new object[] { new int[] { 1, 2 }, new int[0], null, new int[] { 3 } };
            Assert.Equal(new int[] { 0 }, FunctionsLibrary.Subset(numbers, "==", 1));
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.Subset(numbers, "!=", 1));
            Assert.Equal(new int[] { 1, 3 }, FunctionsLibrary.Subset(numbers, ">", 1));
            Assert.Equal(new int[] { 0 }, FunctionsLibrary.Subset(numbers, "==", 1, new int[] { 3, 1, 0 }));
            Assert.Equal(new int[] { 3 }, FunctionsLibrary.Subset(numbers, "!=", 1, new int[] { 3, 1, 0 }));
            // The expected { 3, 1 } keeps the order of the subset argument rather than sorting.
            Assert.Equal(new int[] { 3, 1 }, FunctionsLibrary.Subset(numbers, "<=", 1, new int[] { 3, 1, 0 }));
        }

        [Fact]
        public void UnsupportedOperatorThrows()
        {
            // Text accepts only "==" and "!=", integers need "==" rather than "=", the multi forms
            // reject ">", and dates need "<=" rather than "=<". Each wrong case throws
            // ArgumentException.
            object[] texts = new object[] { "a" };
            object[] numbers = new object[] { 1 };
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.Subset(texts, "<", "a"));
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.Subset(texts, "<", "a", new int[] { 0 }));
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.Subset(numbers, "=", 1));
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.Subset(numbers, "=", 1, new int[] { 0 }));
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.SubsetMultiString(texts, ">", new string[] { "a" }));
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.SubsetMultiInt(numbers, ">", new int[] { 1 }));
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.Subset(new object[] { Day(2024, 1, 1) }, "=<", Day(2024, 1, 1)));
        }

        [Fact]
        public void NullArrayGivesEmptySubset()
        {
            // A null value array gives an empty index array rather than throwing, with or without
            // a subset.
            Assert.Empty(FunctionsLibrary.SubsetRegexMatch(null, "a"));
            Assert.Empty(FunctionsLibrary.SubsetNull(null));
            Assert.Empty(FunctionsLibrary.SubsetNotNull(null, new int[] { 0 }));
            Assert.Empty(FunctionsLibrary.Subset(null, "==", "a"));
            Assert.Empty(FunctionsLibrary.SubsetMultiInt(null, "==", new int[] { 1 }));
            Assert.Empty(FunctionsLibrary.Subset(null, "==", Day(2024, 1, 1), new int[] { 0 }));
        }

        [Fact]
        public void PartialDateEqualsFullDateOfSameMonth()
        {
            PFDateTime dayUnknown = Full(2020, 6, 1, 0, 0, 0);
            dayUnknown.DayUnknown = true;
            PFDateTime dayEmpty = Full(2020, 6, 1, 0, 0, 0);
            dayEmpty.DayEmpty = true;
            object[] dates = new object[] { dayUnknown, dayEmpty, Month(2020, 6), null, Day(2020, 7, 1) };
            // An unknown day, an empty day and a day-less month all equal 15 June 12:00, because
            // comparison stops at the first part one side lacks. 1 July differs in the month, and
            // null is left out.
            Assert.Equal(new int[] { 0, 1, 2 }, FunctionsLibrary.Subset(dates, "==", Full(2020, 6, 15, 12, 0, 0)));
            // The first entry ties with 15 June, so the expected result is the earlier element in
            // the array.
            Assert.Same(dayUnknown, FunctionsLibrary.MaxDate(new object[] { dayUnknown, null, Day(2020, 6, 15) }));
            // Time items allow no month or day, so they are compared by their time.
            object[] times = new object[] { Time(9, 0), Time(11, 30) };
            // 11:30 is after 10:00 and 9:00 is not, so only row 1 is returned.
            Assert.Equal(new int[] { 1 }, FunctionsLibrary.Subset(times, ">", Time(10, 0)));
        }

        [Fact]
        public void MergeArraysLengthRules()
        {
            // An empty first array is accepted, and the result takes the other array's values.
            Assert.Equal(new object[] { "x", "y" }, FunctionsLibrary.MergeArrays(new object[] { new object[0], new object[] { "x", "y" } }));
            // Two non-empty arrays of different lengths, 1 and 2, throw ArgumentException.
            Assert.Throws<ArgumentException>(() => FunctionsLibrary.MergeArrays(new object[] { new object[] { "a" }, new object[] { "b", null } }));
        }

        [Fact]
        public void MergeDateTimeMarksMissingPartsEmpty()
        {
            PFDateTime date = new PFDateTime(new DateTime(2024, 5, 1), Components.Year | Components.Month);
            PFDateTime time = new PFDateTime(new DateTime(2000, 1, 1, 13, 45, 0), Components.Hour | Components.Minute);
            PFDateTime merged = FunctionsLibrary.MergeDateTime(date, time, false);
            // Neither input supplies the day or the second, so the merged value marks both empty.
            // Month, hour and minute come from the inputs.
            Assert.True(merged.DayEmpty && merged.SecondEmpty);
            Assert.False(merged.MonthEmpty || merged.HourEmpty || merged.MinuteEmpty);
            // With true, a missing time keeps the date at midnight and marks the time parts empty.
            // With false, the result is null.
            PFDateTime noTime = FunctionsLibrary.MergeDateTime(Day(2024, 5, 6), null, true);
            Assert.Equal(new DateTime(2024, 5, 6), (DateTime)noTime);
            Assert.True(noTime.HourEmpty && noTime.MinuteEmpty && noTime.SecondEmpty);
            Assert.Null(FunctionsLibrary.MergeDateTime(Day(2024, 5, 6), null, false));
        }

        [Fact]
        public void NormalizeStringRulesAndOrder()
        {
            // Removal runs before trim and compact, so the spaces it leaves are trimmed and compacted.
            Assert.Equal("a b", FunctionsLibrary.NormalizeString("! A _ B!", "l", true, true, "all"));
            // Case codes are read regardless of letter case. Here "u" upper-cases, and with no
            // trim, no compact and null removal the hyphen stays.
            Assert.Equal("A-B", FunctionsLibrary.NormalizeString("a-b", "u", false, false, null));
            // "x" is no case code, so the case is unchanged. The removal text [0-9] takes out the
            // digits.
            Assert.Equal("a b", FunctionsLibrary.NormalizeString("a1 b2", "x", false, false, "[0-9]"));
        }

        [Fact]
        public void OverlapBoundariesAndNullDates()
        {
            object[] started = new object[] { Day(2024, 1, 1), Day(2024, 3, 1), null, null };
            object[] ended = new object[] { Day(2024, 3, 1), Day(2024, 3, 31), null, Day(2024, 3, 10) };
            // Row 0 ends on 1 March and row 1 starts that day, so a shared boundary day counts as
            // overlap.
            Assert.True(FunctionsLibrary.OverlappingPeriods(0, started, ended, new int[] { 1 }));
            // Row 2 has neither start nor end, and no overlap is found over all rows.
            Assert.False(FunctionsLibrary.OverlappingPeriods(2, started, ended));
            // A row with no start but an end of 10 March is expected to overlap row 1, which runs
            // 1–31 March.
            Assert.True(FunctionsLibrary.OverlappingPeriods(3, started, ended, new int[] { 1 }));
        }
    }
}

/*
 * Gives form designers a library of array functions: filtering, aggregation, merging, type
 * conversion and date and text normalization over the object arrays that hold item values. Most
 * filters come in two overloads. One scans the whole array. The other visits only the positions
 * listed in a subSet index array. Every Subset-style filter returns element positions rather than
 * values, so one filter's result can be passed as the subSet of the next to narrow a search (AND),
 * or several results can be joined with MergeSubsets (OR). Date comparisons and date normalization
 * are delegated to PreBuiltFuncs. The only shared state is the static logger, which the null-array
 * guards and the period-overlap checks use for debug messages.
 */
using System;
using System.Collections.Generic;

using LanlaNex.Designer.Shared.Functions;

using PreBuiltFuncs = LanlaNex.Designer.Shared.PrebuiltFunctions.PrebuiltFunctions;
using System.Reflection;
using System.Security;

using LanlaNex.Designer.Shared.Functions.Log4Net;

namespace LanlaNex.TalmeRia.DesignerFunctions
{
    /// <summary>
    /// Stateless static class. Each public method takes its inputs as arrays or scalars and returns
    /// a new result, except the Array overload of NormalizeString, which writes back into the array
    /// it is given.
    /// </summary>
    [SecuritySafeCritical]
    public static class FunctionsLibrary
    {
        /// <summary>
        /// Attribute arguments must be compile-time constants, so the descriptions shown for
        /// functions and parameters are kept as const strings and passed to the DesignerFunction,
        /// DesignerParameter and DesignerFunctionClassification attributes below.
        /// </summary>
        private const string FuncDescrMergeDt = "Combine date from one date item with time from another date item";
        private const string FuncDescrMergeArrDt = "Combine date from one array of dates with time from another array of dates";
        private const string FuncParDate = "Date source";
        private const string FuncParTime = "Time source";
        private const string FuncParNullEmpty = "Treat null time as empty time";

        private const string FuncDescrMergeArrays = "Merge object arrays where element values are mutually exclusive as those that come from items where outer control is radio control.";
        private const string FuncDescrStackArrays = "Stack object arrays by length";
        private const string FuncDescrReplace = "Replace missing values";
        private const string FuncParArraysToMerge = "Object array of Object arrays to be merged";
        private const string FuncParArraysToStack = "Object array of Object arrays to be stacked on top of each other";
        private const string FuncParArrayToReplace = "Object array where to replace missing values";
        private const string FuncParReplacementValue = "Replacement value";

        private const string FuncDescrNull = "Get a subset where elements contain null references or empty arrays (missing data)";
        private const string FuncDescrNotNull = "Get a subset where elements are not null or not empty nested arrays (data present)";
        private const string FuncDescrSubset = "Get a subset where elements satisfy a given condition";
        private const string FuncDescrRegexMatch = "Get a subset where elements match a given regular expression";
        private const string FuncDescrRegexNotMatch = "Get a subset where elements do not match a given regular expression";

        private const string FuncParArray = "Array to search";
        /// <summary>
        /// The operator list uses XML entity escapes for the angle brackets; the operators the code
        /// accepts are the literal strings matched in the Subset switch statements.
        /// </summary>
        private const string FuncParOperAll = "Comparison Operator == != &gt; &gt;= &lt; &lt;=";
        private const string FuncParOperEqNe = "Comparison Operator == !=";
        private const string FuncParRegex = "Regular expression";
        private const string FuncParValue = "Value to compare with";
        private const string FuncParValues = "Array of values to compare with";
        /// <summary>
        /// Debug message shared by the guards that return an empty index array when the array to
        /// search is null.
        /// </summary>
        private const string ErrMsgNullObjArray = "Array to search is null, returning empty subset";

        /// <summary>
        /// Classification names group the functions; the same function description can appear under
        /// several classifications, such as Max under integer, float and date.
        /// </summary>
        private const string FuncClassTypeConv = "Type Conversion";
        private const string FuncDescrToString = "Convert object array of any type into object array of strings";
        private const string FuncDescrObjToInt = "Convert object array of strings into object array of integers";
        private const string FuncDescrStrToInt = "Convert string to integer value";
        private const string FuncParArrayObjConv = "Objects array to convert";
        private const string FuncParStrToInt = "String value convert to integer";
        private const string FuncParRepl = "Replacement value";

        private const string FuncClassGeneric = "Generic Array Functions";
        private const string FuncClassInt = "Integer Array Comparison Functions";
        private const string FuncClassDouble = "Float Array Comparison Functions";
        private const string FuncClassDate = "Date/Time Array Comparison Functions";
        private const string FuncClassText = "Text Array Comparison Functions";
        private const string FuncClassTextManip = "Text Manipulation Functions";
        private const string FuncClassDateManip = "Date Manipulation Functions";

        private const string FuncDescrMax = "Return maximum value in array";
        private const string FuncDescrMin = "Return minimum value in array";
        private const string FuncDescrSum = "Calculate the sum of array values";
        private const string FuncParArrayObjects = "Objects array to search";
        private const string FuncParArrayValues = "Values array";
        private const string FuncParSubset = "Array containing subset of elements over which to search";

        private const string FuncDescrOverlap = "Returns true if there are periods that overlap with current period";
        private const string FuncParCurIndex = "Index of current repeating object";
        private const string FuncParStartDates = "Object array of start dates";
        private const string FuncParEndDates = "Object array of end dates";

        private const string FuncDescrNormDate = "Normalizes object array of dates to provided template date";
        private const string FuncDescrNormDateToMax = "Normalizes object array of dates to maximum date components";
        private const string FuncParDateArray = "The array of dates to normalize";
        private const string FuncParTemplateDate = "The template date to use for normalization";

        private const string FuncDescrNormStr = "Perform case change, trim and remove special characters from a string";
        private const string FuncDescrNormStrArr = "Perform case change, trim and remove special characters from an array of strings";
        private const string FuncParStrToNorm = "String value to be normalized";
        private const string FuncParStrArrToNorm = "Array of string values to be normalized. Both Objects and Values are OK";
        private const string FuncParCase = "Change case: \"U\" for upper case, \"L\" for lower case.";
        private const string FuncParTrimSpaces = "Trim leading and trailing spaces";
        private const string FuncParRemSpaces = "Remove extra spaces if more than one in a row";
        /// <summary>
        /// The literal "ALL" is matched case-insensitively in NormalizeString and swapped for a
        /// fixed character class; any other value is used as the regex pattern itself.
        /// </summary>
        private const string FuncParRemRegex = "Regex pattern of characters to remove.  Pass \"ALL\" to remove all special characters including underscore";

        /// <summary>
        /// Returns the positions of the string elements that contain a match for the pattern
        /// anywhere in them, since Regex.IsMatch is not anchored; for example, with pattern "b",
        /// the array ["abc", null, "xyz"] gives [0].
        /// </summary>
        [DesignerFunction(FuncDescrRegexMatch)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] SubsetRegexMatch([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParRegex)] string regularExpression)
        {
            // A null array is logged and treated as having no elements, so callers get an empty
            // index array instead of an exception.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retValue = new List<int>();
            // Starts at -1 and is incremented before each element is tested, so it equals the
            // element's position inside the loop body.
            int index = -1;

            // The foreach casts every element to string, so a non-string element such as a nested
            // string[] throws InvalidCastException; unlike the Subset overloads, this method has
            // no jagged fallback.
            foreach (string str in arrayObjects)
            {
                index++;
                // Null elements are skipped rather than handed to Regex.IsMatch, which throws
                // ArgumentNullException for a null input; missing values are never reported as
                // matching.
                if (str != null)
                {
                    // An invalid pattern makes Regex.IsMatch throw ArgumentException, and a null
                    // pattern throws ArgumentNullException; neither is caught here.
                    if (System.Text.RegularExpressions.Regex.IsMatch(str, regularExpression))
                        retValue.Add(index);
                }
            }
            return retValue.ToArray();
        }

        /// <summary>
        /// The inverse of SubsetRegexMatch over the non-null elements. Nulls are excluded from both
        /// results, so the two results together cover exactly the non-null positions; for pattern
        /// "b", ["abc", null, "xyz"] gives [2].
        /// </summary>
        [DesignerFunction(FuncDescrRegexNotMatch)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] SubsetRegexNotMatch([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParRegex)] string regularExpression)
        {
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retValue = new List<int>();
            int index = -1;
            foreach (string str in arrayObjects)
            {
                index++;
                if (str != null)
                {
                    if (!System.Text.RegularExpressions.Regex.IsMatch(str, regularExpression))
                        retValue.Add(index);
                }
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Tests only the positions listed in subSet and returns them in subSet order, keeping any
        /// duplicates. Only arrayObjects is null-checked: a null subSet makes the foreach throw,
        /// and an index outside arrayObjects throws IndexOutOfRangeException.
        /// </summary>
        [DesignerFunction(FuncDescrRegexMatch)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] SubsetRegexMatch([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParRegex)] string regularExpression, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retValue = new List<int>();
            foreach (int index in subSet)
            {
                // The null test must come first; the && short-circuit keeps a null element away
                // from Regex.IsMatch. A non-null element that is not a string fails the explicit
                // cast with InvalidCastException.
                if ((arrayObjects[index] != null) && (System.Text.RegularExpressions.Regex.IsMatch((string)arrayObjects[index], regularExpression)))
                    retValue.Add(index);
            }
            return retValue.ToArray();
        }

        /// <summary>
        /// Subset-restricted counterpart of SubsetRegexNotMatch, with the same null-skipping rule
        /// and the same handling of subSet order, duplicates and out-of-range indices as the
        /// matching overload above.
        /// </summary>
        [DesignerFunction(FuncDescrRegexNotMatch)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] SubsetRegexNotMatch([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParRegex)] string regularExpression, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retValue = new List<int>();

            foreach (int index in subSet)
            {
                // As in the matching overload, short-circuit evaluation keeps null elements out of
                // both the cast and the regex call, so null positions in subSet are dropped.
                if ((arrayObjects[index] != null) && (!System.Text.RegularExpressions.Regex.IsMatch((string)arrayObjects[index], regularExpression)))
                    retValue.Add(index);
            }
            return retValue.ToArray();
        }

        /// <summary>
        /// Builds a new PFDateTime from the year, month and day of dateDate and the hour, minute
        /// and second of dateTime. Only components whose Allowed flag is set are read, and the
        /// Unknown and Empty flags are carried over. When dateTime is null, nullTimeEmpty decides
        /// between a date with empty time parts and a null result.
        /// </summary>
        [DesignerFunction(FuncDescrMergeDt)]
        [DesignerFunctionClassification(FuncClassDateManip)]
        [SecuritySafeCritical]
        public static PFDateTime MergeDateTime([DesignerParameter(FuncParDate)] PFDateTime dateDate, [DesignerParameter(FuncParTime)] PFDateTime dateTime, [DesignerParameter(FuncParNullEmpty)] bool nullTimeEmpty)
        {
            // The defaults are the lowest values DateTime accepts, 1 for month and day and 0 for
            // the time parts, so the constructor in MakePFDT succeeds when a component is not
            // allowed and cannot be read from the source.
            int month = 1, day = 1;
            int hour = 0, minute = 0, second = 0;
            // Both sources present: date parts come from dateDate and time parts from dateTime;
            // neither source is modified.
            if (dateDate != null && dateTime != null)
            {
                // Each component is read only when its Allowed flag is set. A date item without a
                // day keeps day = 1 here, and CopyDateFlags then marks that day as empty.
                if (dateDate.MonthAllowed)
                {
                    month = dateDate.Month;
                }
                if (dateDate.DayAllowed)
                {
                    day = dateDate.Day;
                }
                // Time parts come only from the second argument; the time of day stored in
                // dateDate is ignored. For example, if dateTime allows hours and minutes but not
                // seconds, the result takes its hour and minute, with second 0 and SecondEmpty
                // set.
                if (dateTime.HourAllowed)
                {
                    hour = dateTime.Hour;
                }
                if (dateTime.MinuteAllowed)
                {
                    minute = dateTime.Minute;
                }
                if (dateTime.SecondAllowed)
                {
                    second = dateTime.Second;
                }
                // The year is always read from dateDate, without checking any Year flag; its
                // Unknown and Empty state is carried separately by CopyDateFlags.
                PFDateTime retDate = MakePFDT(dateDate.Year, month, day, hour, minute, second);
                // Flags are set after construction because MakePFDT creates the value with every
                // component available; these two calls restore the Unknown and Empty state of each
                // source component onto the merged value.
                CopyDateFlags(dateDate, retDate);
                CopyTimeFlags(dateTime, retDate);
                return retDate;
            }
            else if (nullTimeEmpty && dateDate != null)
            {
                // Null time with nullTimeEmpty set: the date part is built the same way as above,
                // and the time parts stay at 0 before being flagged as empty.
                if (dateDate.MonthAllowed)
                {
                    month = dateDate.Month;
                }
                if (dateDate.DayAllowed)
                {
                    day = dateDate.Day;
                }
                PFDateTime retDate = MakePFDT(dateDate.Year, month, day, hour, minute, second);
                CopyDateFlags(dateDate, retDate);
                // The hour, minute and second are marked empty directly, because there is no time
                // source whose flags could be copied.
                retDate.HourEmpty = true;
                retDate.MinuteEmpty = true;
                retDate.SecondEmpty = true;
                return retDate;
            }
            // Reached when dateDate is null, or when dateTime is null and nullTimeEmpty is false;
            // callers get no value instead of a partly built date.
            return null;
        }

        /// <summary>
        /// Pairs the two arrays by position and merges each pair with the scalar MergeDateTime. The
        /// result has the length of dateDateArr, and slots whose date is null stay null.
        /// </summary>
        [DesignerFunction(FuncDescrMergeArrDt)]
        [DesignerFunctionClassification(FuncClassDateManip)]
        [SecuritySafeCritical]
        public static object[] MergeDateTime([DesignerParameter(FuncParDate)] object[] dateDateArr, [DesignerParameter(FuncParTime)] object[] dateTimeArr, [DesignerParameter(FuncParNullEmpty)] bool nullTimeEmpty)
        {
            // The result length comes from the date array alone. A time array shorter than the
            // date array makes GetValue throw IndexOutOfRangeException once index passes its end;
            // extra time elements are ignored.
            object[] retArray = new object[dateDateArr.Length];
            int index = -1;
            // The foreach casts each date element to PFDateTime, so elements of any other type
            // throw InvalidCastException; null elements pass the cast and are skipped below.
            foreach (PFDateTime dateDate in dateDateArr)
            {
                index++;
                if (dateDate != null && dateTimeArr.GetValue(index) != null)
                {
                    // Both values are present, so the scalar merge takes its first branch;
                    // nullTimeEmpty is passed on but has no effect here.
                    retArray.SetValue(MergeDateTime(dateDate, (PFDateTime)dateTimeArr.GetValue(index), nullTimeEmpty), index);
                }
                else if (dateDate != null)
                {
                    // The time slot is null, so the scalar merge either returns a date with empty
                    // time parts or null, depending on nullTimeEmpty; with false, the slot stays
                    // null.
                    retArray.SetValue(MergeDateTime(dateDate, null, nullTimeEmpty), index);
                }

            }
            return retArray;
        }

        /// <summary>
        /// Wraps a DateTime in a PFDateTime flagged as AllAvailable. DateTime's constructor throws
        /// ArgumentOutOfRangeException for impossible combinations, so the caller must pass valid
        /// components.
        /// </summary>
        private static PFDateTime MakePFDT(int year, int month, int day, int hour, int minute, int second)
        {
            return new PFDateTime(new DateTime(year, month, day, hour, minute, second), PFDateTime.DateTimeComponentType.AllAvailable);
        }

        /// <summary>
        /// Copies the year, month and day Unknown and Empty flags onto the target. Month and day
        /// flags are copied only where the source allows that component; otherwise the target
        /// component is marked empty, so a disallowed part never looks like real data.
        /// </summary>
        private static void CopyDateFlags(PFDateTime copyFrom, PFDateTime copyTo)
        {
            // Year flags are copied unconditionally, matching MergeDateTime, which always reads
            // the year.
            copyTo.YearUnknown = copyFrom.YearUnknown;
            copyTo.YearEmpty = copyFrom.YearEmpty;
            if (copyFrom.MonthAllowed)
            {
                copyTo.MonthUnknown = copyFrom.MonthUnknown;
                copyTo.MonthEmpty = copyFrom.MonthEmpty;
            }
            else
            {
                // Only Empty is set here; MonthUnknown keeps the value it had when the target was
                // created.
                copyTo.MonthEmpty = true;
            }
            if (copyFrom.DayAllowed)
            {
                copyTo.DayUnknown = copyFrom.DayUnknown;
                copyTo.DayEmpty = copyFrom.DayEmpty;
            }
            else
            {
                copyTo.DayEmpty = true;
            }
        }

        /// <summary>
        /// Time-part counterpart of CopyDateFlags: each hour, minute and second flag is copied when
        /// the source allows that part, and the part is marked empty otherwise.
        /// </summary>
        private static void CopyTimeFlags(PFDateTime copyFrom, PFDateTime copyTo)
        {
            if (copyFrom.HourAllowed)
            {
                copyTo.HourUnknown = copyFrom.HourUnknown;
                copyTo.HourEmpty = copyFrom.HourEmpty;
            }
            else
            {
                // A disallowed source part becomes empty on the target, matching the 0 value
                // MergeDateTime used for it.
                copyTo.HourEmpty = true;
            }
            if (copyFrom.MinuteAllowed)
            {
                copyTo.MinuteUnknown = copyFrom.MinuteUnknown;
                copyTo.MinuteEmpty = copyFrom.MinuteEmpty;
            }
            else
            {
                copyTo.MinuteEmpty = true;
            }
            if (copyFrom.SecondAllowed)
            {
                copyTo.SecondUnknown = copyFrom.SecondUnknown;
                copyTo.SecondEmpty = copyFrom.SecondEmpty;
            }
            else
            {
                copyTo.SecondEmpty = true;
            }

        }
        /// <summary>
        /// Largest value in a plain double array. An empty array returns the seed double.MinValue,
        /// and NaN entries are never chosen because every comparison with NaN is false; for example
        /// [3.5, NaN, -1] gives 3.5. A null array makes the foreach throw.
        /// </summary>
        [DesignerFunction(FuncDescrMax)]
        [DesignerFunctionClassification(FuncClassDouble)]
        [SecuritySafeCritical]
        public static double MaxFloat([DesignerParameter(FuncParArrayValues)] double[] valueList)
        {
            double maxValue = double.MinValue;
            foreach (double value in valueList)
            {
                if (value > maxValue)
                {
                    maxValue = value;
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Largest non-null value among the positions in subSet. Each element must be a boxed
        /// double, because unboxing with (double) needs the exact type: a boxed int throws
        /// InvalidCastException. Null elements are skipped, and if none remain the seed
        /// double.MinValue is returned.
        /// </summary>
        [DesignerFunction(FuncDescrMax)]
        [DesignerFunctionClassification(FuncClassDouble)]
        [SecuritySafeCritical]
        public static double MaxFloat([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            double maxValue = double.MinValue;
            object value;
            foreach (int index in subSet)
            {
                value = arrayObjects[index];
                if (value != null)
                {
                    if ((double)value > maxValue)
                    {
                        maxValue = (double)value;
                    }
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Smallest value in a plain double array. An empty array returns the seed double.MaxValue,
        /// and NaN entries never replace the running minimum.
        /// </summary>
        [DesignerFunction(FuncDescrMin)]
        [DesignerFunctionClassification(FuncClassDouble)]
        [SecuritySafeCritical]
        public static double MinFloat([DesignerParameter(FuncParArrayValues)] double[] valueList)
        {
            double minValue = double.MaxValue;
            foreach (double value in valueList)
            {
                if (value < minValue)
                {
                    minValue = value;
                }
            }
            return minValue;
        }

        /// <summary>
        /// Smallest non-null value among the positions in subSet, with the same rule as MaxFloat
        /// that elements must be boxed doubles. Nulls are skipped, and an empty or all-null
        /// selection returns double.MaxValue.
        /// </summary>
        [DesignerFunction(FuncDescrMin)]
        [DesignerFunctionClassification(FuncClassDouble)]
        [SecuritySafeCritical]
        public static double MinFloat([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            double minValue = double.MaxValue;
            object value;
            foreach (int index in subSet)
            {
                value = arrayObjects[index];
                if (value != null)
                {
                    if ((double)value < minValue)
                    {
                        minValue = (double)value;
                    }
                }
            }
            return minValue;
        }


        /// <summary>
        /// Returns positions whose element is missing, where missing means null or a zero-length
        /// array; scalar values and non-empty arrays are not reported. For example, [null, new
        /// string[0], "a", new[]{"b"}] gives [0, 1].
        /// </summary>
        [DesignerFunction(FuncDescrNull)]
        [DesignerFunctionClassification(FuncClassGeneric)]
        [SecuritySafeCritical]
        public static int[] SubsetNull([DesignerParameter(FuncParArray)] object[] arrayObjects)
        {
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retObjs = new List<int>();
            int index = -1;

            foreach (object value in arrayObjects)
            {
                index++;
                // IsElementEmptyArray treats any non-array value as not empty, so this test holds
                // only for null or zero-length arrays.
                if (value == null || IsElementEmptyArray(value))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();

        }

        /// <summary>
        /// Same missing-data test as the full-array overload, applied only to the positions in
        /// subSet and returned in subSet order. A null subSet or an out-of-range index throws.
        /// </summary>
        [DesignerFunction(FuncDescrNull)]
        [DesignerFunctionClassification(FuncClassGeneric)]
        [SecuritySafeCritical]
        public static int[] SubsetNull([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retObjs = new List<int>();

            foreach (int index in subSet)
            {
                if (arrayObjects[index] == null || IsElementEmptyArray(arrayObjects[index]))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();

        }

        /// <summary>
        /// Over a whole array, the complement of SubsetNull: a non-null element is selected when it
        /// is a scalar or an array with at least one element. For [null, new string[0], "a",
        /// new[]{"b"}] the result is [2, 3].
        /// </summary>
        [DesignerFunction(FuncDescrNotNull)]
        [DesignerFunctionClassification(FuncClassGeneric)]
        [SecuritySafeCritical]
        public static int[] SubsetNotNull([DesignerParameter(FuncParArray)] object[] arrayObjects)
        {
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object value in arrayObjects)
            {
                index++;
                // IfArrayNotEmpty returns true for any non-array value, which is what lets plain
                // values count as present.
                if (value != null && IfArrayNotEmpty(value))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Subset-restricted form of SubsetNotNull. Every index in subSet appears either here or in
        /// the SubsetNull overload for the same subSet.
        /// </summary>
        [DesignerFunction(FuncDescrNotNull)]
        [DesignerFunctionClassification(FuncClassGeneric)]
        [SecuritySafeCritical]
        public static int[] SubsetNotNull([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            List<int> retObjs = new List<int>();
            foreach (int index in subSet)
            {
                if (arrayObjects[index] != null && IfArrayNotEmpty(arrayObjects[index]))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }


        /// <summary>
        /// Largest value in a plain int array; an empty array returns the seed int.MinValue, which
        /// callers cannot tell apart from a real int.MinValue element.
        /// </summary>
        [DesignerFunction(FuncDescrMax)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int MaxInt([DesignerParameter(FuncParArrayValues)] int[] valueList)
        {
            int maxValue = int.MinValue;
            foreach (int value in valueList)
            {
                if (value > maxValue)
                {
                    maxValue = value;
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Largest non-null value among the positions in subSet. Elements must be boxed ints: a
        /// boxed long or double fails the (int) unboxing with InvalidCastException. An empty
        /// selection returns int.MinValue.
        /// </summary>
        [DesignerFunction(FuncDescrMax)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int MaxInt([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            int maxValue = int.MinValue;
            object value;
            foreach (int index in subSet)
            {
                value = arrayObjects[index];
                if (value != null)
                {
                    if ((int)value > maxValue)
                    {
                        maxValue = (int)value;
                    }
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Smallest value in a plain int array; an empty array returns the seed int.MaxValue.
        /// </summary>
        [DesignerFunction(FuncDescrMin)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int MinInt([DesignerParameter(FuncParArrayValues)] int[] valueList)
        {
            int minValue = int.MaxValue;
            foreach (int value in valueList)
            {
                if (value < minValue)
                {
                    minValue = value;
                }
            }
            return minValue;
        }

        /// <summary>
        /// Smallest non-null boxed int among the positions in subSet, returning int.MaxValue when
        /// nothing is selected; other boxed numeric types throw InvalidCastException.
        /// </summary>
        [DesignerFunction(FuncDescrMin)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int MinInt([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            int minValue = int.MaxValue;
            object value;
            foreach (int index in subSet)
            {
                value = arrayObjects[index];
                if (value != null)
                {
                    if ((int)value < minValue)
                    {
                        minValue = (int)value;
                    }
                }
            }
            return minValue;
        }

        /// <summary>
        /// Overlays equal-length arrays position by position, with non-null values from later
        /// arrays overwriting earlier ones. For example, [a, null, null], [null, b, null] and
        /// [null, null, c] give [a, b, c]. An empty outer array returns an empty array, and each
        /// inner element must be an object[].
        /// </summary>
        [DesignerFunction(FuncDescrMergeArrays)]
        [DesignerFunctionClassification(FuncClassGeneric)]
        [SecuritySafeCritical]
        public static object[] MergeArrays([DesignerParameter(FuncParArraysToMerge)] object[] arraysToMerge)
        {
            object[] returnArray = new object[] { };
            foreach (object[] curArray in arraysToMerge)
            {
                // The first array with any elements becomes the base. Because the test is on the
                // current length, a zero-length array seen before it is skipped, and the next
                // array is cloned in its place.
                if (returnArray.Length == 0)
                {
                    // Clone makes a shallow copy, so the writes below change only the result and
                    // never the caller's first array; the element objects themselves are shared.
                    returnArray = (object[])curArray.Clone();
                }
                else
                {
                    // Every later array must match the base length exactly; a mismatch throws
                    // ArgumentException reporting both lengths, and nothing partial is returned.
                    if (returnArray.Length != curArray.Length)
                    {
                        throw new ArgumentException("Lengths of arrays to be merged are not the same. returnArray.Length="
                                                    + returnArray.Length + " curArray.Length=" + curArray.Length, "arraysToMerge");
                    }
                    int index = -1;
                    foreach (object curObj in curArray)
                    {
                        index++;
                        // A null in a later array does not clear an earlier value, so the order of
                        // arrays matters only where two of them hold non-null values at the same
                        // position; the last one wins.
                        if (curObj != null)
                        {
                            returnArray.SetValue(curObj, index);
                        }
                    }
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Concatenates the inner arrays in order into one flat array; for example [[1, 2], [3],
        /// []] gives [1, 2, 3]. Each inner element must be an object[], and the values themselves
        /// are not copied.
        /// </summary>
        [DesignerFunction(FuncDescrStackArrays)]
        [DesignerFunctionClassification(FuncClassGeneric)]
        [SecuritySafeCritical]
        public static object[] StackArrays([DesignerParameter(FuncParArraysToStack)] object[] arraysToStack)
        {
            List<object> returnList = new List<object>();
            foreach (object[] curArray in arraysToStack)
            {
                // List.AddRange throws ArgumentNullException for a null inner array, so every
                // inner array must be present.
                returnList.AddRange(curArray);
            }
            return returnList.ToArray();
        }

        /// <summary>
        /// Public entry point for date arrays: returns a copy of objArray in which each null slot
        /// holds replacementValue.
        /// </summary>
        [DesignerFunction(FuncDescrReplace)]
        [DesignerFunctionClassification(FuncClassDate)]
        public static object[] ReplaceNull([DesignerParameter(FuncParArrayToReplace)] object[] objArray, [DesignerParameter(FuncParReplacementValue)] PFDateTime replacementValue)
        {
            // The cast to object is what makes overload resolution pick the private object
            // overload; without it the call would bind to this method again and recurse until the
            // stack overflows.
            return ReplaceNull(objArray, (object)replacementValue);
        }

        /// <summary>
        /// Builds a new array of the same length, so the input is not modified. The same
        /// replacement reference is placed in every null slot, and a null replacement leaves nulls
        /// as they are.
        /// </summary>
        private static object[] ReplaceNull(object[] objArray, object replacementValue)
        {
            object[] retArray = new object[objArray.Length];
            int index = -1;
            foreach (object curValue in objArray)
            {
                index++;
                retArray[index] = (curValue != null) ? curValue : replacementValue;
            }
            return retArray;
        }

        /// <summary>
        /// Latest non-null PFDateTime in any array, using PreBuiltFuncs._CompareDates for ordering.
        /// It accepts Array so that both typed PFDateTime[] and object[] arrays can be passed;
        /// elements of any other type fail the foreach cast.
        /// </summary>
        [DesignerFunction(FuncDescrMax)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static PFDateTime MaxDate([DesignerParameter(FuncParArrayObjects)] Array valueList)
        {
            // Seed made from DateTime.MinValue through the conversion the cast invokes. An empty
            // or all-null input returns this seed instead of null.
            PFDateTime maxValue = (PFDateTime)DateTime.MinValue;

            foreach (PFDateTime value in valueList)
            {
                // The running maximum is replaced whenever _CompareDates(maxValue, value) is
                // negative, so on a tie the value found earlier is kept.
                if (value != null && PreBuiltFuncs._CompareDates(maxValue, value) < 0)
                {
                    maxValue = value;
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Latest non-null date among the positions in subSet, using the same seed and tie rule as
        /// the full-array overload; an element that is not a PFDateTime throws
        /// InvalidCastException.
        /// </summary>
        [DesignerFunction(FuncDescrMax)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static PFDateTime MaxDate([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            PFDateTime maxValue = (PFDateTime)DateTime.MinValue;

            PFDateTime value;
            foreach (int index in subSet)
            {
                value = (PFDateTime)arrayObjects[index];
                if (value != null && PreBuiltFuncs._CompareDates(maxValue, value) < 0)
                {
                    maxValue = value;
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Earliest non-null PFDateTime in any array, seeded from DateTime.MaxValue, which is
        /// returned when the input is empty or all null.
        /// </summary>
        [DesignerFunction(FuncDescrMin)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static PFDateTime MinDate([DesignerParameter(FuncParArrayObjects)] Array valueList)
        {
            PFDateTime minValue = (PFDateTime)DateTime.MaxValue;

            foreach (PFDateTime value in valueList)
            {
                // The running minimum is replaced only when _CompareDates(minValue, value) is
                // positive, so the first of several equal dates is kept.
                if (value != null && PreBuiltFuncs._CompareDates(minValue, value) > 0)
                {
                    minValue = value;
                }
            }
            return minValue;
        }

        /// <summary>
        /// Earliest non-null date among the positions in subSet, with the same seed and tie rule as
        /// the full-array overload.
        /// </summary>
        [DesignerFunction(FuncDescrMin)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static PFDateTime MinDate([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            PFDateTime minValue = (PFDateTime)DateTime.MaxValue;

            PFDateTime value;
            foreach (int index in subSet)
            {
                value = (PFDateTime)arrayObjects[index];
                if (value != null && PreBuiltFuncs._CompareDates(minValue, value) > 0)
                {
                    minValue = value;
                }
            }
            return minValue;
        }


        /// <summary>
        /// True only for a zero-length array. Any other value makes the Array cast throw, and the
        /// bare catch turns that into false, so scalars count as present data.
        /// </summary>
        private static bool IsElementEmptyArray(object val)
        {
            try
            {
                return ((Array)val).Length == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True for a non-empty array and, through the catch, for any non-array value. Null is not
        /// expected here, because callers test for null first.
        /// </summary>
        private static bool IfArrayNotEmpty(object val)
        {
            try
            {
                return ((Array)val).Length > 0;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Linear search using string equality, which compares by value, ordinally and
        /// case-sensitively, so "A" does not match "a". A null valueList makes the foreach throw.
        /// </summary>
        private static bool IsValueInArray(string valueToFind, string[] valueList)
        {
            foreach (string currValue in valueList)
            {
                if (valueToFind == currValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search for an int; an empty list returns false.
        /// </summary>
        private static bool IsValueInArray(int valueToFind, int[] valueList)
        {
            foreach (int currValue in valueList)
            {
                if (valueToFind == currValue)
                {
                    return true;
                }
            }
            return false;
        }

        // String Comparison Functions (Start)

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] Subset([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperEqNe)] string compOper, [DesignerParameter(FuncParValue)] string valueToMatch)
        {
            // Subset for string data, with == and != only. It first tries to read the elements as
            // plain strings and falls back to treating them as string[] when they turn out to be
            // arrays, so single-value and multi-value items share one entry point.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            int[] retValue;
            // The whole scan runs inside the try so that a cast failure on any element, not just
            // the first, triggers the jagged fallback; the partial result is discarded.
            try
            {
                switch (compOper)
                {
                    case "==":
                        retValue = SubsetEQ(arrayObjects, valueToMatch);
                        break;
                    case "!=":
                        retValue = SubsetNE(arrayObjects, valueToMatch);
                        break;
                    default:
                        // An unsupported operator is not an InvalidCastException, so the catch
                        // below rethrows it unchanged.
                        throw new ArgumentException("Operator not supported", compOper);
                }
            }
            catch (Exception ex)
            {
                // The test is on the exact exception type, so only the cast failure from string[]
                // elements switches to the jagged scan; other errors propagate with their original
                // stack trace through throw;.
                if (ex.GetType() == typeof(InvalidCastException))
                {
                    // If the elements are neither strings nor string[], the jagged scan throws its
                    // own InvalidCastException, and that one escapes this method.
                    retValue = SubsetJagged(arrayObjects, compOper, valueToMatch);
                }
                else
                {
                    throw;
                }
            }
            return retValue;
        }

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] Subset([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperEqNe)] string compOper, [DesignerParameter(FuncParValue)] string valueToMatch, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Same operator dispatch and jagged fallback as the full-array overload, restricted to
            // the positions in subSet; only arrayObjects is null-checked.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            int[] retValue;
            try
            {
                switch (compOper)
                {
                    case "==":
                        retValue = SubsetEQ(arrayObjects, valueToMatch, subSet);
                        break;
                    case "!=":
                        retValue = SubsetNE(arrayObjects, valueToMatch, subSet);
                        break;
                    default:
                        throw new ArgumentException("Operator not supported", compOper);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(InvalidCastException))
                {
                    retValue = SubsetJagged(arrayObjects, compOper, valueToMatch, subSet);
                }
                else
                {
                    throw;
                }
            }
            return retValue;
        }

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] SubsetMultiString([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperEqNe)] string compOper, [DesignerParameter(FuncParValues)] string[] valuesToMatch)
        {
            // Multi-value form: == keeps elements equal to any entry of valuesToMatch, and !=
            // keeps elements equal to none of them. There is no jagged fallback, so string[]
            // elements throw InvalidCastException.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            switch (compOper)
            {
                case "==":
                    return SubsetEQ(arrayObjects, valuesToMatch);
                case "!=":
                    return SubsetNE(arrayObjects, valuesToMatch);
                default:
                    throw new ArgumentException("Operator not supported", compOper);
            }
        }

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassText)]
        [SecuritySafeCritical]
        public static int[] SubsetMultiString([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperEqNe)] string compOper, [DesignerParameter(FuncParValues)] string[] valuesToMatch, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Subset-restricted multi-value form; it does not guard against a null subSet or a
            // null valuesToMatch.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            switch (compOper)
            {
                case "==":
                    return SubsetEQ(arrayObjects, valuesToMatch, subSet);
                case "!=":
                    return SubsetNE(arrayObjects, valuesToMatch, subSet);
                default:
                    throw new ArgumentException("Operator not supported", compOper);
            }
        }

        /// <summary>
        /// Handles elements that are string arrays, as used by multi-choice items. The Subset
        /// callers reach this only after their own switch has matched == or !=.
        /// </summary>
        private static int[] SubsetJagged(object[] arrayObjects, string compOper, string valueToMatch)
        {
            switch (compOper)
            {
                case "==":
                    return SubsetJaggedEQ(arrayObjects, valueToMatch);
                case "!=":
                    return SubsetJaggedNE(arrayObjects, valueToMatch);
                default:
                    throw new ApplicationException("Unexpected exception.");
            }
        }

        private static int[] SubsetJagged(object[] arrayObjects, string compOper, string valueToMatch, int[] subSet)
        {
            switch (compOper)
            {
                case "==":
                    return SubsetJaggedEQ(arrayObjects, valueToMatch, subSet);
                case "!=":
                    return SubsetJaggedNE(arrayObjects, valueToMatch, subSet);
                default:
                    throw new ApplicationException("Unexpected exception.");
            }
        }

        /// <summary>
        /// Keeps positions whose string equals valueToMatch. Null elements are never selected, even
        /// when valueToMatch is null; for "a", ["a", null, "b", "a"] gives [0, 3].
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, string valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            // The cast to string inside the foreach is the point that throws InvalidCastException
            // for string[] elements, which Subset catches in order to retry with the jagged scan.
            foreach (string curValue in arrayObjects)
            {
                index++;
                if (curValue != null && curValue == valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null positions whose string appears in valuesToMatch; an empty valuesToMatch
        /// selects nothing.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, string[] valuesToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (string curValue in arrayObjects)
            {
                index++;
                if (curValue != null && IsValueInArray(curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Single-value equality over the positions in subSet, returned in subSet order; a
        /// non-string element fails the explicit cast here.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, string valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();

            foreach (int index in subSet)
            {
                string curValue = (string)arrayObjects[index];
                if (curValue != null && curValue == valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Multi-value equality over the positions in subSet.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, string[] valuesToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            foreach (int index in subSet)
            {
                string curValue = (string)arrayObjects[index];
                if (curValue != null && IsValueInArray(curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Selects positions whose string[] contains valueToMatch; for "a", [["a", "b"], null,
        /// ["c"]] gives [0]. Null inner arrays are skipped.
        /// </summary>
        private static int[] SubsetJaggedEQ(object[] arrayObjects, string valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (string[] curValue in arrayObjects)
            {
                index++;
                if (curValue != null && IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Jagged equality over the positions in subSet; the explicit string[] cast throws for
        /// plain string elements.
        /// </summary>
        private static int[] SubsetJaggedEQ(object[] arrayObjects, string valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            foreach (int index in subSet)
            {
                string[] curValue = (string[])arrayObjects[index];
                if (curValue != null && IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null strings that differ from valueToMatch; nulls are excluded, so for "a",
        /// ["a", null, "b"] gives [2].
        /// </summary>
        private static int[] SubsetNE(object[] arrayObjects, string valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (string curValue in arrayObjects)
            {
                index++;
                if (curValue != null && curValue != valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null strings that appear nowhere in valuesToMatch.
        /// </summary>
        private static int[] SubsetNE(object[] arrayObjects, string[] valuesToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            // An empty list of values returns no positions, rather than every non-null element.
            if (valuesToMatch.Length == 0)
            {
                return new int[] { };
            }
            foreach (string curValue in arrayObjects)
            {
                index++;
                if (curValue != null && !IsValueInArray(curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Single-value inequality over the positions in subSet, with null elements dropped.
        /// </summary>
        private static int[] SubsetNE(object[] arrayObjects, string valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            foreach (int index in subSet)
            {
                string curValue = (string)arrayObjects[index];
                if (curValue != null && curValue != valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Multi-value inequality over the positions in subSet, with the same empty-list rule as
        /// the full-array overload.
        /// </summary>
        private static int[] SubsetNE(object[] arrayObjects, string[] valuesToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            if (valuesToMatch.Length == 0)
            {
                return new int[] { };
            }
            foreach (int index in subSet)
            {
                string curValue = (string)arrayObjects[index];
                if (curValue != null && !IsValueInArray(curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Selects positions whose string[] is non-empty and does not contain valueToMatch; for
        /// "a", [["a", "b"], [], ["c"], null] gives [2].
        /// </summary>
        private static int[] SubsetJaggedNE(object[] arrayObjects, string valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (string[] curValue in arrayObjects)
            {
                index++;
                // An empty inner array counts as missing data, like null, so it is left out of !=
                // results as well as out of == results.
                if (curValue != null && curValue.Length != 0 && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Jagged inequality over the positions in subSet, with the same exclusion of null and
        /// empty inner arrays.
        /// </summary>
        private static int[] SubsetJaggedNE(object[] arrayObjects, string valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            foreach (int index in subSet)
            {
                string[] curValue = (string[])arrayObjects[index];
                if (curValue != null && curValue.Length != 0 && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        // String Comparison Functions (End)

        [DesignerFunction(FuncDescrToString)]
        [DesignerFunctionClassification(FuncClassTypeConv)]
        [SecuritySafeCritical]
        public static object[] ToString([DesignerParameter(FuncParArrayObjConv)] object[] objArray)
        {
            // Returns a new array of the same length with each non-null element replaced by its
            // own ToString() text; null slots stay null, so missing data stays detectable.
            // Formatting follows each element type's ToString.
            object[] retArray = new object[objArray.Length];
            int index = -1;
            foreach (object curObj in objArray)
            {
                index++;
                if (curObj != null)
                {
                    retArray.SetValue(curObj.ToString(), index);
                }
            }
            return retArray;
        }

        [DesignerFunction(FuncDescrStrToInt)]
        [DesignerFunctionClassification(FuncClassTypeConv)]
        [SecuritySafeCritical]
        public static int StringToInt([DesignerParameter(FuncParStrToInt)] string valueToConvert, [DesignerParameter(FuncParRepl)] int replacementValue)
        {
            // Parses one string, returning replacementValue when parsing fails. int.TryParse uses
            // the current culture and allows surrounding whitespace and a leading sign, so " 42 "
            // gives 42, while "4.2", "abc", an out-of-range number and null all give the
            // replacement.
            int retValue;
            return int.TryParse(valueToConvert, out retValue) ? retValue : replacementValue;
        }

        [DesignerFunction(FuncDescrObjToInt)]
        [DesignerFunctionClassification(FuncClassTypeConv)]
        [SecuritySafeCritical]
        public static object[] StringToInt([DesignerParameter(FuncParArrayObjConv)] object[] objArrayDblInt, [DesignerParameter(FuncParRepl)] int replacementValue)
        {
            // Converts an array of strings into boxed ints: null slots stay null, and text that
            // does not parse becomes replacementValue. Each non-null element must be a string, or
            // the cast throws InvalidCastException.
            object[] retArray = new object[objArrayDblInt.Length];
            int index = -1;
            foreach (object curObj in objArrayDblInt)
            {
                index++;
                if (curObj != null)
                {
                    retArray.SetValue(StringToInt((string)curObj, replacementValue), index);
                }
            }
            return retArray;
        }

        [DesignerFunction(FuncDescrObjToInt)]
        [DesignerFunctionClassification(FuncClassTypeConv)]
        [SecuritySafeCritical]
        public static object[] StringToInt([DesignerParameter(FuncParArrayObjConv)] object[] objArrayDblInt)
        {
            // Converts an array of strings into boxed ints, leaving null both for null slots and
            // for text that does not parse, so failed conversions look like missing data.
            object[] retArray = new object[objArrayDblInt.Length];
            int index = -1;
            int convValue;
            foreach (object curObj in objArrayDblInt)
            {
                index++;
                // int.MinValue serves as the parse-failure marker, so an element whose text is
                // exactly int.MinValue is left null as well. A null element passes the cast and
                // fails the parse.
                convValue = StringToInt((string)curObj, int.MinValue);
                if(convValue!=int.MinValue)
                {
                    retArray.SetValue(convValue, index);
                }
            }
            return retArray;
        }

        // Subset Comparison Functions (Start)

        [DesignerFunction("Merge subsets returned by Subset... functions. Allows for OR searches.")]
        [DesignerFunctionClassification(FuncClassGeneric)]
        [SecuritySafeCritical]
        public static int[] MergeSubsets([DesignerParameter("Array of subset arrays from Subset... functions. new object[]{Subset... , Subset...,[Subset...]}")] object[] subsets)
        {
            // Unions the index arrays produced by the Subset functions, keeping the first-seen
            // order and dropping duplicates; for example [[0, 2], [2, 3]] gives [0, 2, 3]. Each
            // element must be an int[], and the result is not sorted.
            List<int> retSub = new List<int>();
            foreach (int[] subset in subsets)
            {
                foreach (int idx in subset)
                {
                    // List.Contains is a linear scan, so the cost grows with the product of the
                    // input and output sizes.
                    if (!retSub.Contains(idx)) retSub.Add(idx);
                }
            }
            return retSub.ToArray();
        }

        // Subset Comparison Functions (End)

        // Integer Comparison Functions (Start)

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int[] Subset([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperAll)] string compOper, [DesignerParameter(FuncParValue)] int valueToMatch)
        {
            // Subset for integer data, with all six comparison operators. Elements are unboxed as
            // int. When the elements are int[] instead, the unboxing throws InvalidCastException
            // and the search is rerun as a jagged scan.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            int[] retValue;
            try
            {
                switch (compOper)
                {
                    case "==":
                        retValue = SubsetEQ(arrayObjects, valueToMatch);
                        break;
                    case "!=":
                        retValue = SubsetNE(arrayObjects, valueToMatch);
                        break;
                    case ">":
                        retValue = SubsetGT(arrayObjects, valueToMatch);
                        break;
                    case ">=":
                        retValue = SubsetGE(arrayObjects, valueToMatch);
                        break;
                    case "<":
                        retValue = SubsetLT(arrayObjects, valueToMatch);
                        break;
                    case "<=":
                        retValue = SubsetLE(arrayObjects, valueToMatch);
                        break;
                    default:
                        throw new ArgumentException("Operator not supported", compOper);
                }
            }
            catch (Exception ex)
            {
                // Only an exact InvalidCastException triggers the fallback. A boxed long or double
                // also raises it, but then fails again in the jagged scan, and that second
                // exception escapes.
                if (ex.GetType() == typeof(InvalidCastException))
                {
                    retValue = SubsetJagged(arrayObjects, compOper, valueToMatch);
                }
                else
                {
                    throw;
                }
            }
            return retValue;
        }

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int[] Subset([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperAll)] string compOper, [DesignerParameter(FuncParValue)] int valueToMatch, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Subset-restricted integer Subset, with the same operator dispatch and jagged
            // fallback.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            int[] retValue;
            try
            {
                switch (compOper)
                {
                    case "==":
                        retValue = SubsetEQ(arrayObjects, valueToMatch, subSet);
                        break;
                    case "!=":
                        retValue = SubsetNE(arrayObjects, valueToMatch, subSet);
                        break;
                    case ">":
                        retValue = SubsetGT(arrayObjects, valueToMatch, subSet);
                        break;
                    case ">=":
                        retValue = SubsetGE(arrayObjects, valueToMatch, subSet);
                        break;
                    case "<":
                        retValue = SubsetLT(arrayObjects, valueToMatch, subSet);
                        break;
                    case "<=":
                        retValue = SubsetLE(arrayObjects, valueToMatch, subSet);
                        break;
                    default:
                        throw new ArgumentException("Operator not supported", compOper);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(InvalidCastException))
                {
                    retValue = SubsetJagged(arrayObjects, compOper, valueToMatch, subSet);
                }
                else
                {
                    throw;
                }
            }
            return retValue;
        }

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int[] SubsetMultiInt([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperEqNe)] string compOper, [DesignerParameter(FuncParValues)] int[] valuesToMatch)
        {
            // Multi-value integer form, == or !=, with no jagged fallback; int[] elements throw
            // InvalidCastException.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            switch (compOper)
            {
                case "==":
                    return SubsetEQ(arrayObjects, valuesToMatch);
                case "!=":
                    return SubsetNE(arrayObjects, valuesToMatch);
                default:
                    throw new ArgumentException("Operator not supported", compOper);
            }
        }

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int[] SubsetMultiInt([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperEqNe)] string compOper, [DesignerParameter(FuncParValues)] int[] valuesToMatch, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Subset-restricted multi-value integer form.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            switch (compOper)
            {
                case "==":
                    return SubsetEQ(arrayObjects, valuesToMatch, subSet);
                case "!=":
                    return SubsetNE(arrayObjects, valuesToMatch, subSet);
                default:
                    throw new ArgumentException("Operator not supported", compOper);
            }
        }

        /// <summary>
        /// Jagged dispatch for elements that are int[]; it is reached only after the caller's
        /// switch has accepted the operator.
        /// </summary>
        private static int[] SubsetJagged(object[] arrayObjects, string compOper, int valueToMatch)
        {
            switch (compOper)
            {
                case "==":
                    return SubsetJaggedEQ(arrayObjects, valueToMatch);
                case "!=":
                    return SubsetJaggedNE(arrayObjects, valueToMatch);
                case ">":
                    return SubsetJaggedGT(arrayObjects, valueToMatch);
                case ">=":
                    return SubsetJaggedGE(arrayObjects, valueToMatch);
                case "<":
                    return SubsetJaggedLT(arrayObjects, valueToMatch);
                case "<=":
                    return SubsetJaggedLE(arrayObjects, valueToMatch);
                default:
                    throw new ApplicationException("Unexpected exception.");
            }
        }

        private static int[] SubsetJagged(object[] arrayObjects, string compOper, int valueToMatch, int[] subSet)
        {
            switch (compOper)
            {
                case "==":
                    return SubsetJaggedEQ(arrayObjects, valueToMatch, subSet);
                case "!=":
                    return SubsetJaggedNE(arrayObjects, valueToMatch, subSet);
                case ">":
                    return SubsetJaggedGT(arrayObjects, valueToMatch, subSet);
                case ">=":
                    return SubsetJaggedGE(arrayObjects, valueToMatch, subSet);
                case "<":
                    return SubsetJaggedLT(arrayObjects, valueToMatch, subSet);
                case "<=":
                    return SubsetJaggedLE(arrayObjects, valueToMatch, subSet);
                default:
                    throw new ApplicationException("Unexpected exception.");
            }
        }

        /// <summary>
        /// Keeps positions whose boxed int equals valueToMatch; for 3, [3, null, 4, 3] gives [0,
        /// 3]. Nulls are never selected.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                // The null check guards the unboxing, which would throw NullReferenceException on
                // null; an element of another type throws InvalidCastException, which the caller
                // catches.
                if (curValue != null && (int)curValue == valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null ints found in valuesToMatch; an empty list selects nothing.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, int[] valuesToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                if (curValue != null && IsValueInArray((int)curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Integer equality over the positions in subSet.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && (int)curValue == valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetEQ(object[] arrayObjects, int[] valuesToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && IsValueInArray((int)curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Selects positions whose int[] contains valueToMatch; null inner arrays are skipped.
        /// </summary>
        private static int[] SubsetJaggedEQ(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (int[] curValue in arrayObjects)
            {
                index++;
                if (curValue != null && IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedEQ(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && IsValueInArray(valueToMatch, (int[])curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null ints that differ from valueToMatch.
        /// </summary>
        private static int[] SubsetNE(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                if (curValue != null && (int)curValue != valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null ints absent from valuesToMatch. There is no empty-list check here, so an
        /// empty valuesToMatch selects every non-null element.
        /// </summary>
        private static int[] SubsetNE(object[] arrayObjects, int[] valuesToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                if (curValue != null && !IsValueInArray((int)curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetNE(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && (int)curValue != valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetNE(object[] arrayObjects, int[] valuesToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && !IsValueInArray((int)curValue, valuesToMatch))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Selects positions whose int[] is non-empty and lacks valueToMatch; for 1, [[1, 2], [],
        /// [3], null] gives [2].
        /// </summary>
        private static int[] SubsetJaggedNE(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (int[] curValue in arrayObjects)
            {
                index++;
                if (curValue != null && curValue.Length != 0 && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Subset-restricted jagged inequality; null and empty inner arrays are excluded, and the
        /// explicit int[] cast happens only after the null check.
        /// </summary>
        private static int[] SubsetJaggedNE(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object currentValue;
            int[] curValue;
            foreach (int index in subSet)
            {
                currentValue = arrayObjects[index];
                if (currentValue != null)
                {
                    curValue = (int[])currentValue;
                    if ((curValue.Length != 0) && !IsValueInArray(valueToMatch, curValue))
                    {
                        retObjs.Add(index);
                    }
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null ints strictly greater than valueToMatch; for 3, [2, 3, 5] gives [2].
        /// </summary>
        private static int[] SubsetGT(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                if (curValue != null && (int)curValue > valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetGT(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && (int)curValue > valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedGT(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (int[] curValue in arrayObjects)
            {
                index++;
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedGT(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            int[] curValue;
            foreach (int index in subSet)
            {
                curValue = (int[])arrayObjects[index];
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null ints strictly less than valueToMatch; for 3, [2, 3, 5] gives [0].
        /// </summary>
        private static int[] SubsetLT(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                if (curValue != null && (int)curValue < valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetLT(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && (int)curValue < valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedLT(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (int[] curValue in arrayObjects)
            {
                index++;
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedLT(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            int[] curValue;
            foreach (int index in subSet)
            {
                curValue = (int[])arrayObjects[index];
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null ints greater than or equal to valueToMatch; for 3, [2, 3, 5] gives [1,
        /// 2].
        /// </summary>
        private static int[] SubsetGE(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                if (curValue != null && (int)curValue >= valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetGE(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && (int)curValue >= valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedGE(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (int[] curValue in arrayObjects)
            {
                index++;
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedGE(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            int[] curValue;
            foreach (int index in subSet)
            {
                curValue = (int[])arrayObjects[index];
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null ints less than or equal to valueToMatch; for 3, [2, 3, 5] gives [0, 1].
        /// </summary>
        private static int[] SubsetLE(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (object curValue in arrayObjects)
            {
                index++;
                if (curValue != null && (int)curValue <= valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetLE(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            object curValue;
            foreach (int index in subSet)
            {
                curValue = arrayObjects[index];
                if (curValue != null && (int)curValue <= valueToMatch)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedLE(object[] arrayObjects, int valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (int[] curValue in arrayObjects)
            {
                index++;
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetJaggedLE(object[] arrayObjects, int valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            int[] curValue;
            foreach (int index in subSet)
            {
                curValue = (int[])arrayObjects[index];
                if (curValue != null && !IsValueInArray(valueToMatch, curValue))
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        // Integer Comparison Functions (End)

        [DesignerFunction(FuncDescrOverlap)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static bool OverlappingPeriods([DesignerParameter(FuncParCurIndex)] int currentIndex, [DesignerParameter(FuncParStartDates)] object[] datesStarted, [DesignerParameter(FuncParEndDates)] object[] datesEnded)
        {
            // Reports whether the period at currentIndex shares any date with another period,
            // comparing start and end dates stored at the same positions in the two arrays. Both
            // arrays must be at least as long as datesStarted, and a non-PFDateTime element throws
            // on its cast.
            PFDateTime dateStartedCurrent = (PFDateTime)datesStarted[currentIndex];
            PFDateTime dateEndedCurrent = (PFDateTime)datesEnded[currentIndex];
            // A current period with neither date gives false straight away; with only one of its
            // dates present, the loop still runs, but only some of the checks below can succeed.
            if (!CheckStartEndDates(dateStartedCurrent, dateEndedCurrent))
            {
                return false;
            }
            // Every other position is tested, and the first overlap found returns true. For
            // periods spanning ordinal days 1–5 and 3–8, the first check succeeds because 3 lies
            // in 1–5.
            for (int index = 0; index < datesStarted.Length; index++)
            {
                PFDateTime dateStartedSub = (PFDateTime)datesStarted[index];
                if (index != currentIndex)
                {
                    // Other start inside the current period. This is the only check that can
                    // succeed when the other period has no end date.
                    if (DateBetween(dateStartedSub, dateStartedCurrent, dateEndedCurrent, index))
                        return true;
                    PFDateTime dateEndedSub = (PFDateTime)datesEnded[index];

                    // Current start inside the other period. This is the only check that can
                    // succeed when the current period has no end date, which covers a current
                    // period that encloses the other's start.
                    if (DateBetween(dateStartedCurrent, dateStartedSub, dateEndedSub, index))
                        return true;

                    // Other end inside the current period.
                    if (DateBetween(dateEndedSub, dateStartedCurrent, dateEndedCurrent, index))
                        return true;
                    // Current end inside the other period. Because DateBetween includes both
                    // bounds, periods that merely touch, such as 1–5 and 5–9, count as
                    // overlapping.
                    if (DateBetween(dateEndedCurrent, dateStartedSub, dateEndedSub, index))
                        return true;
                }
            }
            return false;
        }

        [DesignerFunction(FuncDescrOverlap)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static bool OverlappingPeriods([DesignerParameter(FuncParCurIndex)] int currentIndex, [DesignerParameter(FuncParStartDates)] object[] datesStarted, [DesignerParameter(FuncParEndDates)] object[] datesEnded, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Same overlap test, checking only the other periods whose positions are listed in
            // subSet; currentIndex is skipped if it appears there, and duplicates are simply
            // rechecked.
            PFDateTime dateStartedCurrent = (PFDateTime)datesStarted[currentIndex];
            PFDateTime dateEndedCurrent = (PFDateTime)datesEnded[currentIndex];
            if (!CheckStartEndDates(dateStartedCurrent, dateEndedCurrent))
            {
                return false;
            }
            PFDateTime dateStartedSub;
            PFDateTime dateEndedSub;
            foreach (int index in subSet)
            {
                if (index != currentIndex)
                {
                    dateStartedSub = (PFDateTime)datesStarted[index];
                    if (DateBetween(dateStartedSub, dateStartedCurrent, dateEndedCurrent, index))
                        return true;
                    dateEndedSub = (PFDateTime)datesEnded[index];

                    if (DateBetween(dateStartedCurrent, dateStartedSub, dateEndedSub, index))
                        return true;

                    if (DateBetween(dateEndedSub, dateStartedCurrent, dateEndedCurrent, index))
                        return true;
                    if (DateBetween(dateEndedCurrent, dateStartedSub, dateEndedSub, index))
                        return true;
                }
            }
            return false;
        }

        [SecuritySafeCritical]
        private static bool CheckStartEndDates(PFDateTime dateStartedCurrent, PFDateTime dateEndedCurrent)
        {
            // Returns false only when both dates are missing, logging the reason; a single missing
            // date still lets the overlap search run.
            if (dateStartedCurrent == null && dateEndedCurrent == null)
            {

                _log.Debug("Start date and End date are null.");
                return false;
            }
            return true;
        }

        [SecuritySafeCritical]
        private static bool DateBetween(PFDateTime startDate,
            PFDateTime datePeriodStarted, PFDateTime datePeriodEnded, int subsetIndex)
        {
            // Inclusive range test: true when the tested date is not before the period start and
            // not after the period end by _CompareDates. Any null argument gives false, so a
            // period without both bounds matches nothing here.
            if (startDate != null
                && datePeriodStarted != null
                && datePeriodEnded != null
                && PreBuiltFuncs._CompareDates(startDate, datePeriodStarted) >= 0
                && PreBuiltFuncs._CompareDates(datePeriodEnded, startDate) >= 0)
            {
                // A debug log entry records which element and which dates produced the overlap, so
                // designers can trace why OverlappingPeriods returned true.
                _log.DebugFormat("Period at element {0} Start date {1} is between {2} and {3}.", subsetIndex, PFDateToString(startDate), PFDateToString(datePeriodStarted), PFDateToString(datePeriodEnded));
                return true;
            }
            return false;
        }

        [SecuritySafeCritical]
        private static string PFDateToString(PFDateTime pfDate)
        {
            // Formats through the explicit DateTime conversion, as day, abbreviated month name and
            // four-digit year; the month name follows the current culture. Null maps to null,
            // which DebugFormat prints as empty text.
            return (pfDate == null) ? null : ((DateTime)pfDate).ToString("dd/MMM/yyyy");
        }

        [DesignerFunction(FuncDescrSum)]
        [DesignerFunctionClassification(FuncClassDouble)]
        [SecuritySafeCritical]
        public static double SumFloat([DesignerParameter(FuncParArrayValues)] double[] valueList)
        {
            // Sums a plain double array; an empty array gives 0, and a single NaN makes the result
            // NaN.
            double sumValue = 0;
            foreach (double value in valueList)
            {
                sumValue += value;
            }
            return sumValue;
        }

        [DesignerFunction(FuncDescrSum)]
        [DesignerFunctionClassification(FuncClassDouble)]
        [SecuritySafeCritical]
        public static double SumFloat([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Sums the non-null boxed doubles at the positions in subSet; nulls add nothing, and a
            // boxed int throws InvalidCastException on unboxing.
            double sumValue = 0;
            object value;
            foreach (int index in subSet)
            {
                value = arrayObjects[index];
                if (value != null)
                {
                    sumValue += (double)value;
                }
            }
            return sumValue;
        }

        [DesignerFunction(FuncDescrSum)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int SumInt([DesignerParameter(FuncParArrayValues)] int[] valueList)
        {
            // Sums a plain int array. The additions are not in a checked block, so in the default
            // unchecked context a total above int.MaxValue wraps to a negative number.
            int sumValue = 0;
            foreach (int value in valueList)
            {
                sumValue += value;
            }
            return sumValue;
        }

        [DesignerFunction(FuncDescrSum)]
        [DesignerFunctionClassification(FuncClassInt)]
        [SecuritySafeCritical]
        public static int SumInt([DesignerParameter(FuncParArrayObjects)] object[] arrayObjects, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Sums the non-null boxed ints at the positions in subSet, with the same overflow
            // behaviour and the same exact-type unboxing rule.
            int sumValue = 0;
            object value;
            foreach (int index in subSet)
            {
                value = arrayObjects[index];
                if (value != null)
                {
                    sumValue += (int)value;
                }
            }
            return sumValue;
        }

        // Date/Time Comparison Functions (Start)

        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static int[] Subset([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperAll)] string compOper, [DesignerParameter(FuncParValue)] PFDateTime valueToMatch)
        {
            // Subset for PFDateTime data, with all six operators evaluated through
            // PreBuiltFuncs._CompareDates. There is no jagged fallback, so elements that are not
            // PFDateTime throw InvalidCastException out of the helper.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            switch (compOper)
            {
                case "==":
                    return SubsetEQ(arrayObjects, valueToMatch);
                case "!=":
                    return SubsetNE(arrayObjects, valueToMatch);
                case ">":
                    return SubsetGT(arrayObjects, valueToMatch);
                case ">=":
                    return SubsetGE(arrayObjects, valueToMatch);
                case "<":
                    return SubsetLT(arrayObjects, valueToMatch);
                case "<=":
                    return SubsetLE(arrayObjects, valueToMatch);
                default:
                    throw new ArgumentException("Operator not supported", compOper);
            }
        }
        [DesignerFunction(FuncDescrSubset)]
        [DesignerFunctionClassification(FuncClassDate)]
        [SecuritySafeCritical]
        public static int[] Subset([DesignerParameter(FuncParArray)] object[] arrayObjects, [DesignerParameter(FuncParOperAll)] string compOper, [DesignerParameter(FuncParValue)] PFDateTime valueToMatch, [DesignerParameter(FuncParSubset)] int[] subSet)
        {
            // Subset-restricted date Subset; only the positions in subSet are compared, and they
            // are returned in subSet order.
            if (arrayObjects == null)
            {
                _log.Debug(ErrMsgNullObjArray);
                return new int[] { };
            }
            switch (compOper)
            {
                case "==":
                    return SubsetEQ(arrayObjects, valueToMatch, subSet);
                case "!=":
                    return SubsetNE(arrayObjects, valueToMatch, subSet);
                case ">":
                    return SubsetGT(arrayObjects, valueToMatch, subSet);
                case ">=":
                    return SubsetGE(arrayObjects, valueToMatch, subSet);
                case "<":
                    return SubsetLT(arrayObjects, valueToMatch, subSet);
                case "<=":
                    return SubsetLE(arrayObjects, valueToMatch, subSet);
                default:
                    throw new ArgumentException("Operator not supported", compOper);
            }
        }

        /// <summary>
        /// Keeps non-null dates that _CompareDates reports as equal to valueToMatch, that is, a
        /// result of 0.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, PFDateTime valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (PFDateTime curValue in arrayObjects)
            {
                index++;
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) == 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Date equality over the positions in subSet; nulls are skipped before the comparison.
        /// </summary>
        private static int[] SubsetEQ(object[] arrayObjects, PFDateTime valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            PFDateTime curValue;
            foreach (int index in subSet)
            {
                curValue = (PFDateTime)arrayObjects[index];
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) == 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null dates whose comparison result is nonzero; null elements are excluded
        /// rather than treated as different.
        /// </summary>
        private static int[] SubsetNE(object[] arrayObjects, PFDateTime valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (PFDateTime curValue in arrayObjects)
            {
                index++;
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) != 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetNE(object[] arrayObjects, PFDateTime valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            PFDateTime curValue;
            foreach (int index in subSet)
            {
                curValue = (PFDateTime)arrayObjects[index];
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) != 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null dates where _CompareDates(element, valueToMatch) is positive.
        /// </summary>
        private static int[] SubsetGT(object[] arrayObjects, PFDateTime valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (PFDateTime curValue in arrayObjects)
            {
                index++;
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) > 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetGT(object[] arrayObjects, PFDateTime valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            PFDateTime curValue;
            foreach (int index in subSet)
            {
                curValue = (PFDateTime)arrayObjects[index];
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) > 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null dates where _CompareDates(element, valueToMatch) is negative.
        /// </summary>
        private static int[] SubsetLT(object[] arrayObjects, PFDateTime valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (PFDateTime curValue in arrayObjects)
            {
                index++;
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) < 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetLT(object[] arrayObjects, PFDateTime valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            PFDateTime curValue;
            foreach (int index in subSet)
            {
                curValue = (PFDateTime)arrayObjects[index];
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) < 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null dates whose comparison result is zero or positive.
        /// </summary>
        private static int[] SubsetGE(object[] arrayObjects, PFDateTime valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (PFDateTime curValue in arrayObjects)
            {
                index++;
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) >= 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetGE(object[] arrayObjects, PFDateTime valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            PFDateTime curValue;
            foreach (int index in subSet)
            {
                curValue = (PFDateTime)arrayObjects[index];
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) >= 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        /// <summary>
        /// Keeps non-null dates whose comparison result is zero or negative.
        /// </summary>
        private static int[] SubsetLE(object[] arrayObjects, PFDateTime valueToMatch)
        {
            List<int> retObjs = new List<int>();
            int index = -1;
            foreach (PFDateTime curValue in arrayObjects)
            {
                index++;
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) <= 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }

        private static int[] SubsetLE(object[] arrayObjects, PFDateTime valueToMatch, int[] subSet)
        {
            List<int> retObjs = new List<int>();
            PFDateTime curValue;
            foreach (int index in subSet)
            {
                curValue = (PFDateTime)arrayObjects[index];
                if (curValue != null && PreBuiltFuncs._CompareDates(curValue, valueToMatch) <= 0)
                {
                    retObjs.Add(index);
                }
            }
            return retObjs.ToArray();
        }
        // Date/Time Comparison Functions (End)


        [DesignerFunction(FuncDescrNormDate)]
        [DesignerFunctionClassification(FuncClassDate)]
        public static object[] NormalizeDate([DesignerParameter(FuncParDateArray)] object[] datesToNormalize, [DesignerParameter(FuncParTemplateDate)] PFDateTime template)
        {
            // Returns a new array of the same length in which each non-null date has been passed
            // through PreBuiltFuncs._NormalizeDate with the same template; null slots stay null,
            // and the input array is not written.
            object[] retObjs = new object[datesToNormalize.Length];
            int index = -1;
            foreach (object curDate in datesToNormalize)
            {
                index++;
                if (curDate != null)
                {
                    retObjs.SetValue(PreBuiltFuncs._NormalizeDate((PFDateTime)curDate, template), index);
                }
            }
            return retObjs;
        }

        [DesignerFunction(FuncDescrNormDateToMax)]
        [DesignerFunctionClassification(FuncClassDate)]
        public static object[] NormalizeDateToMax([DesignerParameter(FuncParDateArray)] object[] datesToNormalize)
        {
            // Returns a new array in which each non-null date has been passed through
            // PreBuiltFuncs._NormalizeDateToMax; nulls are kept in place.
            object[] retObjs = new object[datesToNormalize.Length];
            int index = -1;
            foreach (object curDate in datesToNormalize)
            {
                index++;
                if (curDate != null)
                {
                    retObjs.SetValue(PreBuiltFuncs._NormalizeDateToMax((PFDateTime)curDate), index);
                }
            }
            return retObjs;
        }

        public static Array NormalizeDateArrayEnd(Array datesToNormalize)
        {
            // Same per-element _NormalizeDateToMax transform, but it returns a typed PFDateTime[]
            // and, unlike the designer functions around it, carries no DesignerFunction attribute.
            // Non-null elements that are not PFDateTime fail the foreach cast.
            Array retObjs = new PFDateTime[datesToNormalize.Length];
            int index = -1;
            foreach (PFDateTime curDate in datesToNormalize)
            {
                index++;
                if (curDate != null)
                {
                    retObjs.SetValue(PreBuiltFuncs._NormalizeDateToMax(curDate), index);
                }
            }
            return retObjs;
        }

        [DesignerFunction(FuncDescrNormStr)]
        [DesignerFunctionClassification(FuncClassTextManip)]
        [SecuritySafeCritical]
        public static string NormalizeString([DesignerParameter(FuncParStrToNorm)] string value, [DesignerParameter(FuncParCase)] string changeCase, [DesignerParameter(FuncParTrimSpaces)] Boolean trim, [DesignerParameter(FuncParRemSpaces)] Boolean compact, [DesignerParameter(FuncParRemRegex)] string removePattern)
        {
            // Null or empty input is returned as is, before any option is read. The steps then run
            // in a fixed order: case change, character removal, trim, space compaction. For
            // example, "  Hello,   World_!  " with "U", trim, compact and "ALL" becomes "HELLO
            // WORLD".
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            // The case option is compared case-insensitively, so "u" and "U" both mean upper case;
            // any value other than U or L leaves the case as it is.
            if (!String.IsNullOrEmpty(changeCase))
            {
                switch (changeCase.ToUpper())
                {
                    case "U":
                        value = value.ToUpper();
                        break;
                    case "L":
                        value = value.ToLower();
                        break;
                }
            }
            if (!String.IsNullOrEmpty(removePattern))
            {
                // "ALL" keeps only ASCII letters, digits and whitespace; underscores, punctuation
                // and non-ASCII letters such as accented characters are removed.
                if (removePattern.ToUpper() == "ALL")
                {
                    value = System.Text.RegularExpressions.Regex.Replace(value, @"[^a-zA-Z0-9\s]", "");
                }
                else
                {
                    // Any other removePattern is used directly as a regular expression, and every
                    // match is deleted; an invalid pattern throws ArgumentException.
                    value = System.Text.RegularExpressions.Regex.Replace(value, removePattern, "");
                }
            }
            // Trimming runs after removal, so spaces left at the ends by deleted characters are
            // also stripped.
            if (trim)
            {
                value = value.Trim();
            }
            if (compact)
            {
                // Replaces each run of two or more whitespace characters, including tabs and
                // newlines, with one space; a single tab is left as it is.
                value = System.Text.RegularExpressions.Regex.Replace(value, @"\s{2,}", " ");
            }
            return value;
        }

        [DesignerFunction(FuncDescrNormStrArr)]
        [DesignerFunctionClassification(FuncClassTextManip)]
        [SecuritySafeCritical]
        public static Array NormalizeString([DesignerParameter(FuncParStrArrToNorm)] Array values, [DesignerParameter(FuncParCase)] string changeCase, [DesignerParameter(FuncParTrimSpaces)] Boolean trim, [DesignerParameter(FuncParRemSpaces)] Boolean compact, [DesignerParameter(FuncParRemRegex)] string removePattern)
        {
            // Normalizes every element in place and returns the same array instance, so the
            // caller's array is changed. A null or empty array is returned untouched.
            if (values != null && values.Length > 0)
            {
                int index = -1;
                // Elements are cast to string by the foreach, so the array must hold strings or
                // nulls; nulls pass through the scalar overload unchanged.
                foreach (string value in values)
                {
                    index++;
                    // The scalar overload is called with the same options for each element, so its
                    // null/empty shortcut and its step order apply to each element separately.
                    values.SetValue(NormalizeString(value, changeCase, trim, compact, removePattern), index);
                }
            }
            return values;
        }
        /// <summary>
        /// Static field initializers run before any static member is used, so _log is ready for
        /// every method above even though it is declared last; inside this initializer,
        /// GetCurrentMethod is the type initializer, whose DeclaringType is FunctionsLibrary.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

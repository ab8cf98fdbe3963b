/*
 * Lists the designer functions the way a form designer host would, then calls a few of them on
 * sample item values and prints each result. Reflection collects the public static methods of
 * FunctionsLibrary that carry DesignerFunctionAttribute and groups them by their classification
 * label. It prints each group with every function's description and the description of each of its
 * parameters. The second half builds row arrays as form items would hold them: one entry per row,
 * with null for a missing value. It then prints the results of Subset, MergeSubsets, SumInt,
 * OverlappingPeriods, MaxDate and NormalizeString on those rows.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using LanlaNex.Designer.Shared.Functions;
using LanlaNex.TalmeRia.DesignerFunctions;

namespace LanlaNex.TalmeRia.DesignerFunctions.Example
{
    /// <summary>
    /// Does the designer host's part: lists the designer functions by their labels and calls a few
    /// of them on the values of form items, as a form would.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Maps each classification label to its functions. SortedDictionary prints the groups
            // in key order under the default string comparer. Within a group, functions keep the
            // order GetMethods returned, and reflection does not promise any order.
            SortedDictionary<string, List<MethodInfo>> catalogue = new SortedDictionary<string, List<MethodInfo>>();
            int count = 0;
            foreach (MethodInfo method in typeof(FunctionsLibrary).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                DesignerFunctionAttribute function = method.GetCustomAttribute<DesignerFunctionAttribute>();
                // Public static methods without the function label stay out of both the catalogue
                // and the count.
                if (function == null)
                {
                    continue;
                }
                // The classification is read without a null check, so every labelled function must
                // also carry DesignerFunctionClassificationAttribute or this line throws
                // NullReferenceException.
                string classification = method.GetCustomAttribute<DesignerFunctionClassificationAttribute>().Classification;
                if (!catalogue.ContainsKey(classification))
                {
                    catalogue.Add(classification, new List<MethodInfo>());
                }
                catalogue[classification].Add(method);
                count++;
            }
            // count is the number of functions, while catalogue.Count is the number of distinct
            // classification labels.
            Console.WriteLine("{0} designer functions under {1} classifications", count, catalogue.Count);
            foreach (KeyValuePair<string, List<MethodInfo>> group in catalogue)
            {
                Console.WriteLine();
                Console.WriteLine(group.Key);
                foreach (MethodInfo method in group.Value)
                {
                    Console.WriteLine("  {0}: {1}", method.Name, method.GetCustomAttribute<DesignerFunctionAttribute>().Description);
                    foreach (ParameterInfo parameter in method.GetParameters())
                    {
                        // Like the classification above, every parameter of a listed function must
                        // carry DesignerParameterAttribute, or reading Description throws.
                        Console.WriteLine("    {0} {1}: {2}", parameter.ParameterType.Name, parameter.Name, parameter.GetCustomAttribute<DesignerParameterAttribute>().Description);
                    }
                }
            }

            // Rows are matched by index across the arrays. The null entries and the repeated "Ann"
            // exercise the missing-value and duplicate rules.
            object[] names = new object[] { "Ann", "Bob", null, "Ann" };
            object[] ages = new object[] { 34, 17, null, 52 };
            object[] started = new object[] { Date(2024, 1, 1), Date(2024, 3, 1), Date(2024, 6, 1) };
            object[] ended = new object[] { Date(2024, 2, 15), Date(2024, 6, 1), Date(2024, 7, 31) };
            // Subset returns row indices, not values. The tests expect null rows to be left out,
            // so adults should be [0, 3].
            int[] adults = FunctionsLibrary.Subset(ages, ">", 18);
            int[] anns = FunctionsLibrary.Subset(names, "==", "Ann");

            Console.WriteLine();
            Console.WriteLine("Subset(ages, \">\", 18) = [{0}]", String.Join(", ", adults));
            // MergeSubsets takes the index arrays wrapped in an object[]. Here [1] and [0, 3]
            // merge to [1, 0, 3], keeping first-seen order as
            // MergeSubsetsKeepsFirstOrderWithoutDuplicates expects.
            Console.WriteLine("MergeSubsets(Subset(ages, \"<\", 18), Subset(names, \"==\", \"Ann\")) = [{0}]",
                              String.Join(", ", FunctionsLibrary.MergeSubsets(new object[] { FunctionsLibrary.Subset(ages, "<", 18), anns })));
            // Sums only the rows named in adults: 34 + 52 = 86.
            Console.WriteLine("SumInt(ages, adults) = {0}", FunctionsLibrary.SumInt(ages, adults));
            // The tests count a period that ends on the day another starts as overlapping. So row
            // 0 (1 Jan–15 Feb) should print False, and rows 1 and 2, which share 1 June, should
            // print True.
            for (int index = 0; index < started.Length; index++)
            {
                Console.WriteLine("OverlappingPeriods({0}, started, ended) = {1}", index, FunctionsLibrary.OverlappingPeriods(index, started, ended));
            }
            // MaxDate hands back the latest element itself, as DateMaxMin checks with Assert.Same.
            // The explicit conversion then yields its DateTime, here 2024-07-31.
            Console.WriteLine("MaxDate(ended) = {0:yyyy-MM-dd}", (DateTime)FunctionsLibrary.MaxDate(ended));
            // The arguments are the case code, whether to trim, whether to compact inner spaces,
            // and the characters to remove. TextNormalisation shows "ALL" removing punctuation.
            Console.WriteLine("NormalizeString(\"  crème   brûlée!  \", \"U\", true, true, \"ALL\") = \"{0}\"",
                              FunctionsLibrary.NormalizeString("  crème   brûlée!  ", "U", true, true, "ALL"));
        }

        /// <summary>
        /// Allows only year, month and day, like a date item without a time, matching the Day
        /// helper in the tests.
        /// </summary>
        private static PFDateTime Date(int year, int month, int day)
        {
            return new PFDateTime(new DateTime(year, month, day), PFDateTime.DateTimeComponentType.Year | PFDateTime.DateTimeComponentType.Month | PFDateTime.DateTimeComponentType.Day);
        }
    }
}

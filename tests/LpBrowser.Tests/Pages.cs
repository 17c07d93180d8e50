/*
 * Shared helpers for the browser tests: fixture page paths under the pages folder, single-rule
 * search lists and a DataTable-to-dictionary reader. Parallel test runs are turned off for the
 * assembly, so tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LpSdk.Enum;
using LpSdk.Struct;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LpBrowser.Tests
{
    static class Pages
    {
        public static string Path(string name)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pages", name);
        }

        /// <summary>
        /// A search with one rule.
        /// </summary>
        public static List<SearchElement> Rules(string attribute, SeachType type, string value, int match = 0)
        {
            return new List<SearchElement> { new SearchElement { Attribute = attribute, SeachType = type, Value = value, Match = match } };
        }

        /// <summary>
        /// A picked element's DataTable as Name to Value.
        /// </summary>
        public static Dictionary<string, string> Rows(DataTable table)
        {
            // Column 0 is the name and column 1 the value; a repeated name makes ToDictionary
            // throw, and a non-string cell fails the cast.
            return table.Rows.Cast<DataRow>().ToDictionary(r => (string)r[0], r => (string)r[1]);
        }
    }
}

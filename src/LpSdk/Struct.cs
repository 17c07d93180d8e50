using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LpSdk.Enum;

namespace LpSdk.Struct
{
    /// <summary>
    /// One rule of an element search: the attribute, the value and how they are compared.
    /// </summary>
    public class SearchElement
    {
        public string Attribute { get; set; }

        public string Value { get; set; }

        public SeachType SeachType { get; set; }

        /// <summary>
        /// For RegEx: the rule holds when the pattern matches more often than this.
        /// </summary>
        public int Match { get; set; }
    }

    /// <summary>
    /// How to find an element: by XPath, or by tag name and SearchElement rules.
    /// </summary>
    public class FindElement
    {
        public FindType FindType { get; set; }

        public string Xpath { get; set; }

        public string TagName { get; set; }

        public List<SearchElement> SearchElementList { get; set; }

        public int ControlIndex { get; set; }

        public bool RandomIndex { get; set; }
    }

    public class VariableInfo
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public static class VariableInfoExtensions
    {
        /// <summary>
        /// Replaces each {-var.NAME-} with the Value of the variable named NAME; a placeholder
        /// whose name has no variable stays as it is.
        /// </summary>
        public static string ReplaceVar(this List<VariableInfo> vars, string text)
        {
            return Regex.Replace(text, @"\{-var\.(.*?)-\}", m =>
            {
                var variable = vars.FirstOrDefault(v => v.Name == m.Groups[1].Value);
                return variable == null ? m.Value : variable.Value;
            });
        }
    }
}

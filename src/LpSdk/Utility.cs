/*
 * Lets IsNullOrEmpty be called on a string, including a null one.
 */
namespace LpSdk.Utility
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }
}

// Stand-in for NServiceKit.Text (not served here): only the Join of strings that the module calls.
using System.Collections.Generic;

namespace NServiceKit.Text
{
    public static class StringExtensions
    {
        public static string Join(this IEnumerable<string> values, string separator) => string.Join(separator, values);
    }
}

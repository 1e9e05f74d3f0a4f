using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UI.DataBindings
{
    public static class DataBindingHelper
    {
        /// <summary>
        /// Replaces each {name} in text with the parameter of that name in lower case, so
        /// "{Amount} t" with amount = "5" gives "5 t"; unknown names stay as they are.
        /// </summary>
        public static string ParameterizedFormat(string text, Dictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return Regex.Replace(text, @"\{([^{}]+)\}", m =>
            {
                string value;
                return parameters.TryGetValue(m.Groups[1].Value.ToLower(), out value) ? value : m.Value;
            });
        }
    }
}

// Stand-in for the Microsoft.QueryStringDotNET library (not served): parses URL-query text
// ("a=1&b=2", names and values URL-decoded) as the toast-notification handler reads it.
using System;
using System.Collections.Generic;

namespace Microsoft.QueryStringDotNET
{
    public class QueryString
    {
        private readonly List<KeyValuePair<string, string>> _pairs = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Splits on '&amp;', then each part on its first '='; a part without '=' is a name with an
        /// empty value. A null or empty text gives an empty query.
        /// </summary>
        public static QueryString Parse(string queryString)
        {
            QueryString result = new QueryString();
            if (string.IsNullOrEmpty(queryString))
            {
                return result;
            }
            foreach (string part in queryString.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int index = part.IndexOf('=');
                string name = index < 0 ? part : part.Substring(0, index);
                string value = index < 0 ? "" : part.Substring(index + 1);
                result.Add(Decode(name), Decode(value));
            }
            return result;
        }

        private void Add(string name, string value)
        {
            _pairs.Add(new KeyValuePair<string, string>(name, value));
        }

        public bool Contains(string name)
        {
            return _pairs.Exists(p => p.Key == name);
        }

        /// <summary>
        /// The first value of the name; null when the name is missing.
        /// </summary>
        public string this[string name]
        {
            get
            {
                foreach (var pair in _pairs)
                {
                    if (pair.Key == name)
                    {
                        return pair.Value;
                    }
                }
                return null;
            }
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}

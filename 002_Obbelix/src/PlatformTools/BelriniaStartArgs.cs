/*
 * Parses key=value start arguments into a dictionary once and lets subclasses read them as
 * strings, nullable ints or flags. A repeated key keeps its last value.
 */
using System;
using System.Collections.Generic;

namespace PlatformTools
{
    public class BelriniaStartArgs
    {
        private readonly Dictionary<string, string> values;
        public BelriniaStartArgs(string[] startArgs)
        {
            if (startArgs == null)
                throw new ArgumentNullException("startArgs");

            values = new Dictionary<string, string>();
            foreach (string arg in startArgs) {
                if (string.IsNullOrWhiteSpace(arg))
                    continue;

                // Empty parts are dropped, so "a=b=c" gives value b, "a" an empty value, and "=b"
                // key b.
                var splits = arg.Trim().Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                string key = splits[0].Trim();
                if (string.IsNullOrWhiteSpace(key))
                    continue;
                string value = (splits.Length < 2) ? string.Empty : splits[1].Trim();
                if (values.ContainsKey(key)) {
                    values[key] = value;
                }
                else {
                    values.Add(key, value);
                }
            }
        }
        protected string this[string key]
        {
            get
            {
                string result;
                return values.TryGetValue(key.Trim(), out result) ? result : null;
            }
        }

        protected int? SafeGetInt(string key)
        {
            int result;
            string value = this[key];
            // Null when the key is absent or its text is not an integer.
            return ((value == null) || !int.TryParse(value, out result)) ? default(int?) : result;
        }
        protected bool SafeGetBool(string key)
        {
            string value = this[key];
            // Any present value other than "false" in any case is true, so a bare "debug" reads
            // true.
            return (value == null) ? false : value.ToUpper() != "FALSE";
        }
    }

}

/*
 * Builds a named section from raw text lines, wrapping each non-blank trimmed line in a ValuePare;
 * lookups scan those pairs in order, and enumeration yields them as stored.
 */
using System;
using System.Collections.Generic;

namespace DorveNia.SimpleConfig
{
    public class ConfigSection:System.Collections.IEnumerable
    {
        private ConfigSection()
        {
            _values = new List<ValuePare>();
        }
        public static ConfigSection Create(string[] lines,string secname)
        {
            // Null input yields null rather than an empty section, so callers must check the
            // result.
            if (lines == null || secname == null)
                return null;
            ConfigSection rtn = new ConfigSection();
            rtn._name = secname;
            foreach (string l in lines)
            {
                string li=l.Trim();
                // Blank or whitespace-only lines are skipped.
                if (li.Length == 0)
                { }
                else
                {
                    ValuePare v = new ValuePare(li);
                    rtn._values.Add(v);
                }
            }
            return rtn;
            
        }
        private string _name;

        public string Name
        {
            get { return _name; }
        }
        List<ValuePare> _values;
        public string GetValue(string name)
        {
            foreach(ValuePare v in _values)
            {
                // Case-sensitive ordinal match; with duplicate names the earliest line wins, and
                // an absent name returns null.
                if (v.Name == name)
                    return v.Value;
            }
            return null;
        }
        #region IEnumerable 成员
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Yields ValuePare objects in input order.
            return _values.GetEnumerator();
        }

        #endregion
    }
}

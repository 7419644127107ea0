/*
 * Parses an INI-style text file into named sections of lines and looks up values by section and
 * name. Create reads the file line by line, groups lines under the latest bracketed header and
 * passes each group to ConfigSection.Create. GetValue finds the first section with the name and
 * converts its value to the requested type. ValuePare splits one line into a name and a value.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace DorveNia.SimpleConfig
{
    public class ConfigFile : System.Collections.IEnumerable
    {
        protected List<ConfigSection> _cfs;

        private ConfigFile()
        {
            _cfs = new List<ConfigSection>();
        }
		public static ConfigFile Create(string path)
		{
			if (!File.Exists(path))
			{
				return null;
			}

			ConfigFile cf = new ConfigFile();
			TextReader tr = new StreamReader(path);

			string sLine = tr.ReadLine();
			string sSecname = "";
			List<string> InList = new List<string> ();

			while (sLine != null)
			{
				sLine = sLine.Trim();
                // Blank lines and lines starting with a single quote are skipped.
                if (sLine.Length == 0 || sLine[0] == '\'')
				{
					sLine = tr.ReadLine();
				}
				else
				{
					// A line starting with '[' but not ending in ']' is neither a header nor an
					// entry and is dropped.
					if (sLine[0] == '[' && sLine[sLine.Length - 1] == ']')
					{
						// A group is stored only if it has lines, so an empty section is dropped;
						// lines before any header go under the empty name.
						if (InList.Count > 0 && sSecname != null)
						{
							ConfigSection cs = ConfigSection.Create(InList.ToArray(), sSecname);

							cf._cfs.Add(cs);

							InList.Clear();
						}
						sSecname = sLine.Substring(1, sLine.Length - 2);
					}
					else if (sLine[0] != '[')
						InList.Add(sLine);

					sLine = tr.ReadLine();
				}
			}
			tr.Close();

			// The last group has no following header to flush it, so it is stored here.
			if (InList.Count > 0 && sSecname != null)
			{
				cf._cfs.Add(ConfigSection.Create(InList.ToArray(), sSecname));
			}

			// A file with no non-empty section gives null, as a missing file does.
			if (cf._cfs.Count == 0) cf = null;
			return cf;
		}
		protected string GetValue(string secname, string valuename)
		{
			ConfigSection cs = GetSection(secname);
			if (cs != null)
			{
				return cs.GetValue(valuename);
			}

			return null;
		}

		public T GetValue<T>(string secname, string valuename)
		{
			string s = GetValue(secname, valuename);
			// Matching uses the type name, e.g. Int32 or Single; a missing value converts to 0 for
			// numeric types and to null for String, and any other T gets default(T).
			switch (typeof(T).Name)
			{
				case "Int32":
					return (T)((object)Convert.ToInt32(s));
				case "Int64":
					return (T)((object)Convert.ToInt64(s));
				case "UInt32":
					return (T)((object)Convert.ToUInt32(s));
				case "UInt64":
					return (T)((object)Convert.ToUInt64(s));
				case "float":
				case "Single":
					return (T)((object)Convert.ToSingle(s));
				case "double":
				case "Double":
					return (T)((object)Convert.ToDouble(s));
				case "string":
				case "String":
					return (T)((object)s);
				default:
                    return default(T);
			}
		}

		public ConfigSection GetSection(string secname)
		{
			foreach (ConfigSection cs in _cfs)
			{
				// Duplicate section names are kept as separate sections, and only the first is
				// returned.
				if (cs.Name == secname) return cs;
			}
			return null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _cfs.GetEnumerator();
		}
    }

    public class ValuePare
    {
        private string namestr,valuestr;
        public ValuePare(string sline)
        {
            string l = sline;

			l = l.Trim ();

			// A line starting with a quote is a note holding the rest of the line; Name and Value
			// report null for it.
			if (l [0] == '\'' && l.Length > 1) {
				namestr = "memo";
				valuestr = l.Substring (1, l.Length - 1);
				return ;
			}

            // The split is at the first '=' without trimming, so "a = b" gives name "a " and value
            // " b"; nothing after '=' leaves the value null.
            int iIndex = l.IndexOf("=");
            if (iIndex < 0)
            {
                namestr = "memo";
                valuestr = l;
                return;
            }

            namestr = l.Substring(0, iIndex);
            if (l.Length > iIndex + 1)
                valuestr = l.Substring(iIndex + 1);
        }
        public string Name
        {
            set
            {
                // A name containing any of these characters is stored as null.
                if ( value.LastIndexOf ('{') != -1||
					value.LastIndexOf('\'') != -1 ||
					value.LastIndexOf('[') != -1 ||
					value.LastIndexOf(']') != -1 ||
					value.LastIndexOf('=') != -1 ||
					value.LastIndexOf('"') != -1 ||
				    value.LastIndexOf('}') != -1 ||
                    value.LastIndexOf('#') != -1)
                namestr = null;
                else
                    namestr = value;
            }
            get
            {
                if (namestr == "blank" || namestr == "memo" )
                {
                    return null;
                }
                else
                    return namestr;
            }
        }
        public string Value
        {
            get
            {
                if (namestr == "blank" || namestr == "memo")
                {
                    return null;
                }
                else return valuestr;
            }
            set
            {
                valuestr = value;
            }
        }
    }
}

/*
 * Reads and writes typed values in an XML file, addressed by dotted paths such as A.B.C. Open
 * finds and loads the file, and a parse failure leaves the document null so Valid turns false;
 * reads and writes check Valid first. ReadValue walks the path and converts the element text by
 * its Type attribute. WriteValue builds any missing path elements, stores the value in the text
 * form ReadValue expects and saves the file at once. The static overloads open a fresh instance
 * per call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace DorveNia.Global
{
	/// <summary>
	/// ConfigTool class.
	/// utility for read or write value to configured file.
	/// </summary>
	public class ConfigTool
	{
		XmlDocument configDoc;
		String configFile;
		/// <summary>
		/// A file that is missing both as given and under the install Config folder still leaves
		/// Valid true, holding an empty document.
		/// </summary>
		public ConfigTool (string configFileName)
		{
			Open(configFileName);
		}
		/// <summary>
		/// open configured file.
		/// </summary>
		public bool Open(string configFileName)
		{
			configFile = configFileName;
			if(!File.Exists(configFile))
			{
				// A relative name that can't be found is looked up under InstallPath plus
				// "Config\".
				configFile = CommonFunctions.InstallPath + "Config\\" + configFile;
			}
			if(File.Exists(configFile))
			{
				configDoc = new XmlDocument();
				configDoc.XmlResolver = null;
				try
				{
					configDoc.Load(configFile);
				}
				catch(XmlException xe)
				{
					Console.WriteLine("Configure file cannot read : Invalid xml format!");
					Console.WriteLine("Error Source\t:"+xe.Source);
					Console.WriteLine("Error Messenge\t:"+xe.Message);
					Console.WriteLine("Error Position\t\t:"+xe.LineNumber+","+xe.LinePosition);
					// A null document marks the tool invalid, so later reads return defaults and
					// writes do nothing.
					configDoc = null;
				}
				catch
				{
					Console.WriteLine("Configure file cannot read : Unknow Error.");
					configDoc = null;
				}
			}
			else
			{

				// This document has no root element yet; WriteValue adds one and creates the file
				// on its first save.
				configDoc = new XmlDocument();
                configDoc.CreateDocumentType("ZenvoNiaConfigFile",null,null,null);
            }
			return configDoc!=null;
		}

		/// <summary>
		/// read value from file.
		/// </summary>
		public object ReadValue(String url,object defaultValue)
		{
			if(!Valid)
				return defaultValue;

			url = url.Trim();
			String[] names = url.Split('.');

			XmlNodeList nodes;
			XmlElement element = configDoc.DocumentElement;
			foreach(String name in names)
			{

				if(element == null)
					return defaultValue;

				// GetElementsByTagName searches all descendants, not only direct children, and the
				// first match in document order is taken; an absent name gives a null element and
				// so defaultValue.
				nodes = element.GetElementsByTagName(name);

				if(nodes == null)
					return defaultValue;

				element = (XmlElement)nodes[0];
			}

			if(element == null)
				return defaultValue;
			// An element without a Type attribute gives an empty string here, which falls through
			// the switch and returns the raw text.
			String dataType = element.GetAttribute("Type");
			dataType = dataType.Trim();
			dataType = dataType.ToLower();

			if(dataType == null)
				dataType = "string";

			String strValue = element.InnerText;
			// WriteValue ends each item of an array with '\n' (strings) or ',' (numbers and floats).
			char separator = dataType == "stringarray" ? '\n' : ',';
			// The trailing separator is dropped before splitting so no empty last item appears;
			// e.g. "1,2,3," yields 1, 2 and 3.
			String arrayText = strValue.EndsWith(separator.ToString()) ? strValue.Substring(0, strValue.Length - 1) : strValue;
			String[] strArray = arrayText.Split(separator);

			switch(dataType)
			{
				case "string":
					return strValue;
				case "stringarray":
					return strArray;
				case "number":
					// Convert throws on text that is not a number, so defaultValue is not returned
					// in that case.
					return Convert.ToInt64(strValue);
				case "numberarray":
					long[] longs;
					longs = new long[strArray.Length];
					for(int i=0;i<strArray.Length;i++)
					{
						longs[i] = Convert.ToInt64(strArray[i]);
					}
					return longs;
				case "float":
					return Convert.ToDouble(strValue);
				case "floatarray":
					double[] doubles;
					doubles = new double[strArray.Length];
					for(int i=0;i<strArray.Length;i++)
					{
						doubles[i] = Convert.ToDouble(strArray[i]);
					}
					return doubles;
				default:
					break;
			}
			return strValue;
		}
		/// <summary>
		/// write value to file.
		/// </summary>
		public void WriteValue(String url, object value)
		{
			if(!Valid)
				return;
			
			url = url.Trim();
			String[] names = url.Split('.');

			XmlNodeList nodes;
			XmlElement element = configDoc.DocumentElement;
			foreach(String name in names)
			{
				if(element == null)
				{
					// An empty document gets a PlatformConfiguration root before the first name is
					// resolved under it.
					element = configDoc.CreateElement("PlatformConfiguration");
					configDoc.AppendChild(element);
				}

				// As in ReadValue, lookup searches all descendants; a name not found is created as
				// a new child of the current element.
				nodes = element.GetElementsByTagName(name);
				if(nodes == null || nodes.Count == 0)
				{
					XmlElement child = configDoc.CreateElement(name);
					element.AppendChild(child);
					element = child;
				}
				else
					element = (XmlElement)nodes[0];
			}

			String dataType = "string";
			String strValue = null;

			if(value is string)
			{
				dataType = "string";
				strValue = (string)value;
			}
			else if(value is string[])
			{
				dataType = "stringarray";
				String[] strSource = (string[])value;
				foreach(String ss in strSource)
				{
					if(strValue == null)
						strValue = ss;
					else
						strValue += ss;
					
					strValue += '\n';
				}
			}
			else if(value is int  || value is uint || value is short || value is ushort || value is long || 
				value is ulong )
			{
				strValue = value.ToString();
				dataType = "number";
			}
			else if (value is int[]  || value is uint[] || value is short[] || value is ushort[] || value is long[] || 
				value is ulong[] )
			{
				// Each item is followed by a comma, e.g. {1,2} is stored as "1,2,", the form
				// ReadValue strips and splits.
				dataType = "numberarray";
				System.Collections.IEnumerable nLongs = (System.Collections.IEnumerable)value;
				foreach(object ss in nLongs)
				{
					if(strValue == null)
						strValue = ss.ToString();
					else
						strValue += ss.ToString();

					strValue += ",";
				}
			}
			else if (value is float  || value is double )
			{
				dataType = "float";
				strValue = value.ToString();
			}
			else if (value is float[]  || value is double[] )
			{
				dataType = "floatarray";
				System.Collections.IEnumerable nDoubles = (System.Collections.IEnumerable)value;
				foreach(object ss in nDoubles)
				{
					if(strValue == null)
						strValue = ss.ToString();
					else
						strValue += ss.ToString();

					strValue += ",";
				}
			}

			// An existing Type is kept, so writing another kind of value to the same path changes
			// only the text.
			if(!element.HasAttribute("Type"))
				element.SetAttribute("Type", dataType);

			element.InnerText = strValue;

			configDoc.Save(configFile);
		}

		public Boolean Valid
		{
			get
			{
				return configDoc!=null;
			}
		}

        /// <summary>
        /// Returns null, not defaultValue, when the file cannot be parsed.
        /// </summary>
        public static object ReadValue(String file, String url, object defaultValue)
        {
            ConfigTool tool = new ConfigTool(file);
            if (!tool.Valid)
                return null;

            return tool.ReadValue(url, defaultValue);
        }
			
		public static void WriteValue(String file,String url, Object value)
		{
			ConfigTool tool = new ConfigTool(file);
			if(!tool.Valid)
				return;
			tool.WriteValue(url,value);
		}

		public string ConfigFileName
		{
			get {return configFile;}
		}
	}

}

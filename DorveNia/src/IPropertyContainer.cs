/*
 * Defines a named object whose properties are listed by name, read and set as strings, typed as
 * integer, string or enumerated, with min and max per property and a change event naming the
 * property.
 */
using System;

namespace DorveNia
{
	public enum ValueType
	{
		Integer,
		String,
		Enumerate,
		None
	}

	public delegate void ValueChanged(IPropertyContainer container,string propname);
	public interface IPropertyContainer
	{
		event ValueChanged PropertyValueChanged;
		String Name{get;}
		String[] PropertyNames{get;}
		String GetValueString(String propName);
		ValueType GetValueType(String propname);
		void SetValue(string propname,string value);
		String[] GetEnumValues(String propname);
		int MinValue(String propname);
		int MaxValue(String propname);
	}
}

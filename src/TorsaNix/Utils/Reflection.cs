using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace TorsaNix.Utils
{
	public static class Reflection
	{
		/// <summary>
		/// The public fields and properties of an object by name, for logs. Nested objects become
		/// tables of their own down to the given depth, lists become lists, and the excluded names
		/// are left out at every level.
		/// </summary>
		public static Hashtable HashtableFromObject(object obj, HashSet<string> excludedNames = null, uint depth = 1)
		{
			Hashtable table = new Hashtable();
			if (obj == null)
				return table;

			foreach (MemberInfo member in obj.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				if (excludedNames != null && excludedNames.Contains(member.Name))
					continue;

				if (member is FieldInfo field)
				{
					table[member.Name] = ValueFromObject(field.GetValue(obj), excludedNames, depth);
				}
				else if (member is PropertyInfo property && property.GetIndexParameters().Length == 0)
				{
					table[member.Name] = ValueFromObject(property.GetValue(obj), excludedNames, depth);
				}
			}
			return table;
		}

		static object ValueFromObject(object value, HashSet<string> excludedNames, uint depth)
		{
			if (value == null || value is IConvertible || value is byte[])
				return value;

			if (value is IEnumerable items)
			{
				ArrayList list = new ArrayList();
				foreach (object item in items)
				{
					list.Add(ValueFromObject(item, excludedNames, depth));
				}
				return list;
			}
			return depth > 0 ? HashtableFromObject(value, excludedNames, depth - 1) : value.ToString();
		}
	}
}

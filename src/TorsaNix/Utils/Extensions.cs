using System.Collections.Generic;

namespace TorsaNix.Utils.Extensions
{
	public static class ListExtensions
	{
		/// <summary>The first item; an empty list throws.</summary>
		public static T First<T>(this List<T> list)
		{
			return list[0];
		}
	}
}

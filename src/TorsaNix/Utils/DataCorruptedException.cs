using System;

namespace TorsaNix.Utils
{
	/// <summary>Decoded data lacks what it must hold.</summary>
	public class DataCorruptedException : Exception
	{
		public DataCorruptedException(string message) : base(message)
		{
		}
	}
}

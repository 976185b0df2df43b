/*
 * Holds a key string and a value string, set once by the constructor and read through getters
 * only.
 */
using System.Collections.Generic;

namespace Obvivia.Reseller.SOLVATEC
{
	public class KeyValuePair
	{
		private string sKey;
		private string sValue;

		public KeyValuePair( string Key, string Value )
		{
			sKey = Key;
			sValue = Value;
		}
		public string Key
		{
			get
			{
				return sKey;
			}
		}

		public string Value
		{
			get
			{
				return sValue;
			}
		}
	}
}

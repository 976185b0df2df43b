/*
 * Builds a query string by appending name=value pairs or raw arguments joined by "&", in call
 * order, with no encoding of its own.
 */
namespace Obvivia.Reseller.SOLVATEC
{
	/// <summary>
	/// Summary description for QueryString.
	/// </summary>
	public class QueryString
	{
		private string	sQuery = string.Empty;

		public QueryString()
		{
		}

		public override string ToString()
		{
			return sQuery;
		}

		public string Query
		{
			get
			{
				return sQuery;
			}
		}

		public void AddArgument( string sName, string sValue )
		{
			// The first argument gets no separator: adding "a","1" then "b","2" gives "a=1&b=2".
			if( sQuery != string.Empty )
			{
				sQuery += "&";
			}

			sQuery += sName + "=" + sValue;
		}

		public void AddArgument( string sArgument )
		{
			if( sQuery != string.Empty )
			{
				sQuery += "&";
			}

			sQuery += sArgument;
		}
	}
}

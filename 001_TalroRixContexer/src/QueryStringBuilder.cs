/*
 * Collects name/value pairs in insertion order and joins them into a query string, URL-encoding
 * only the values with the given encoding.
 */
using System.Text;
using System.Windows.Forms;
using System.Web;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Linq;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
    //======================================================================

    class QueryStringBuilder
	{
		//--------------------------------------------------------------------------

		private List<QueryParameter> parameters = new List<QueryParameter>();

		//--------------------------------------------------------------------------

		internal void Add(string name, string value)
		{
			// Duplicates are kept, and a null value is stored but skipped when building.
			parameters.Add(new QueryParameter(name, value));
		}

		//--------------------------------------------------------------------------

		internal string ToQueryString(Encoding encoding)
		{
			StringBuilder builder = new StringBuilder();
			// The separator becomes "&" only after the first emitted pair, so a skipped null
			// leaves no stray "&". For example, (a,"x y"), (b,null), (c,"1") gives a=x+y&c=1.
			// Names are not encoded.
			string separator = string.Empty;
			for (int i = 0; i < parameters.Count; i++)
			{
				if (parameters[i].Value != null)
				{
					builder.Append(separator + parameters[i].Name + "=" + HttpUtility.UrlEncode(parameters[i].Value, encoding));
					if (separator.Length == 0)
					{
						separator = "&";
					}
				}
			}
			return builder.ToString();
		}

		//--------------------------------------------------------------------------

		internal class QueryParameter
		{
			internal string Name;
			internal string Value;

			public QueryParameter(string name, string value)
			{
				Name = name;
				Value = value;
			}
		}

		//--------------------------------------------------------------------------

		internal int Count
        {
			get
            {
				// Includes pairs with null values that ToQueryString omits.
				return parameters.Count;
			}
		}
	}

	//============================================================================
}

using System;

namespace Telsano.Utility
{
	public class AwRegex
	{
		public static string ConvertToEscapedRegexText(string text) { throw new NotImplementedException(); }
	}
}

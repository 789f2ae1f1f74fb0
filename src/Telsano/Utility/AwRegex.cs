using System;
using System.Text.RegularExpressions;

namespace Telsano.Utility
{
	/// <summary>
	/// 正規表現の補助
	/// </summary>
	public class AwRegex
	{
		private AwRegex()
		{
		}

		/// <summary>
		/// Regex のパターン中でそのままの文字として使えるようにエスケープする
		/// </summary>
		/// <param name="text">対象の文字列</param>
		/// <returns>エスケープした文字列</returns>
		public static string ConvertToEscapedRegexText(string text)
		{
			return Regex.Escape(text);
		}
	}
}

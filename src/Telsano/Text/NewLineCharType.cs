namespace Telsano.Text
{
	/// <summary>
	/// 改行文字の種類
	/// </summary>
	public enum NewLineCharType
	{
		CR,
		LF,
		CRLF
	}
}

namespace Telsano.Mail
{
	/// <summary>
	/// ヘッダのエンコード方式 (RFC 2047 の B、Q と RFC 2231)
	/// </summary>
	public enum AwHeaderEncodingType
	{
		B,
		Q,
		RFC2231
	}
}

namespace Telsano.Mail
{
	/// <summary>
	/// Content-Transfer-Encoding の種類
	/// </summary>
	public enum AwContentTransferEncodingType
	{
		SevenBit,
		EightBit,
		Binary,
		Base64,
		Quoted_Printable
	}
}

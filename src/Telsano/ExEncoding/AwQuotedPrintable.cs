using System;
using System.Text;

namespace Telsano.ExEncoding
{
	public class AwQuotedPrintable
	{
		public byte[] DecodeToBytes(string text) { throw new NotImplementedException(); }
		public string EncodeFromString(string text, Encoding enc) { throw new NotImplementedException(); }
	}
}

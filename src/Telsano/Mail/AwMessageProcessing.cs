using System;
using System.Text;

namespace Telsano.Mail
{
	public class AwMessageProcessing
	{
		public static string[] ConvertToFieldArray(string headerText) { throw new NotImplementedException(); }
		public static string GetFieldName(string field) { throw new NotImplementedException(); }
		public static string GetFieldValue(string field) { throw new NotImplementedException(); }
		public static string GetParameterValue(string text, string name) { throw new NotImplementedException(); }
		public static string GetRfcDateValue(string receivedValue) { throw new NotImplementedException(); }
		public static string[] ConvertToAddressArray(string addresses) { throw new NotImplementedException(); }
		public static string ConvertToFoldedEncodedField(string field, Encoding enc, AwHeaderEncodingType type) { throw new NotImplementedException(); }
		public static string ConvertToFoldedEncodedAddressFieldValue(string value, Encoding enc, AwHeaderEncodingType type) { throw new NotImplementedException(); }
		public static string ConvertToFoldedEncodedParameter(string parameter, Encoding enc, AwHeaderEncodingType type) { throw new NotImplementedException(); }
		public static string ConvertBinaryToFoldedBase64Text(byte[] bytes) { throw new NotImplementedException(); }
		public static string ConvertFileToFoldedEncodedText(string path, AwContentTransferEncodingType type) { throw new NotImplementedException(); }
		public static string ConvertToDoubleDotStart(string text) { throw new NotImplementedException(); }
		public static string ConvertToSingleDotStart(string text) { throw new NotImplementedException(); }
		public static string ConvertHtmlToNormalText(string html) { throw new NotImplementedException(); }
	}
}

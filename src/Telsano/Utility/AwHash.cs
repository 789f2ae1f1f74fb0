/*
 * Computes SHA-1 digests of a file, a byte array or an encoded string and returns them as
 * lowercase hex, 40 characters for the 20-byte digest. A missing file, null data or a caught error
 * gives "" instead of an exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Telsano.Utility
{
	/// <summary>
	/// ハッシュデータを扱います。
	/// </summary>
	public class AwHash
	{
		/// <summary>
		/// The private constructor means the class is used only through its static methods.
		/// </summary>
		private AwHash()
		{
		}

		/// <summary>
		/// ファイルからハッシュ値を取得します。
		/// </summary>
		/// <param name="filePath">ハッシュ値を取得するファイルのパス</param>
		/// <returns></returns>
		public static string GetFileHashString(string filePath)
		{
			// A missing file returns "" without being opened.
			if(File.Exists(filePath) == false)
				return("");

			string hashFromFile = "";
			StringBuilder tmpHashString = new StringBuilder(); 
			SHA1Managed hashAlgorithm = new SHA1Managed();
			byte[] hashValueFromFile;

			StreamReader headerDataStream = new StreamReader(filePath);

			try
			{
				// Hashes the raw bytes through BaseStream, so the reader's text decoding plays no
				// part.
				hashValueFromFile = hashAlgorithm.ComputeHash(headerDataStream.BaseStream);

				for(int i = 0; i < hashValueFromFile.Length; i++)
					tmpHashString.Append(hashValueFromFile[i].ToString("x2"));

				hashFromFile = tmpHashString.ToString();
			}
			catch
			{
			}

			// Drops the reader reference and forces a collection, waiting for pending finalizers,
			// before returning.
			headerDataStream = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return(hashFromFile);
		}

		/// <summary>
		/// データのハッシュ値を取得します。
		/// </summary>
		/// <param name="srcValue">ハッシュ値を取得するデータ</param>
		/// <returns></returns>
		public static string GetHashString(byte[] srcValue)
		{
			if(srcValue == null)
				return("");

			StringBuilder tmpHashString = new StringBuilder(); 
			SHA1Managed hashAlgorithm = new SHA1Managed();
			byte[] hashValue;

			hashValue = hashAlgorithm.ComputeHash(srcValue);
	
			for(int i = 0; i < hashValue.Length; i++)
				tmpHashString.Append(hashValue[i].ToString("x2"));

			return(tmpHashString.ToString());
		}

		/// <summary>
		/// データのハッシュ値を取得します。
		/// </summary>
		/// <param name="srcText">ハッシュ値を取得する文字列</param>
		/// <param name="enc">文字列をバイト配列に変換する型</param>
		/// <returns></returns>
		public static string GetHashString(string srcText, Encoding enc)
		{
			string hash = "";
			try
			{
				// A null string or encoding throws here; the exception is caught and "" is
				// returned.
				hash = GetHashString(enc.GetBytes(srcText));
			}
			catch
			{
			}

			return(hash);
		}
	}
}

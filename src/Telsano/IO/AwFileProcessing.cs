using System;
using System.IO;
using System.Text;

namespace Telsano.IO
{
	/// <summary>
	/// ファイルを処理する静的メソッドを定義するクラス
	/// </summary>
	//ファイルに対する処理クラス
	public class AwFileProcessing
	{
		/// <summary>
		/// ファイル名に使用できない文字を適切な文字に置換します。
		/// </summary>
		//ファイル名に使用できない文字を置換するメソッド
		public static string ConvertToAllowedFileName(string srcFileName)
		{
			string resultFileNameText	= "";
			
			//コントロール文字を削除
			for (int i = 0; i < srcFileName.Length; i++)
			{
				// The name is checked one UTF-16 unit at a time. Control characters are replaced,
				// not dropped, so the length stays the same.
				string uniqueChr	= srcFileName.Substring (i, 1);
				if (Char.IsControl (uniqueChr, 0))
				{
					// skip 
					// but set dummy
					resultFileNameText = resultFileNameText + "_";
				}
				else
				{
					resultFileNameText = resultFileNameText + uniqueChr;
				} // if (Char.IsControl (uniqueChr, 0))
			} // for
			
			//使用できない文字を置換
			resultFileNameText	= resultFileNameText.Replace("\\", "_");
			resultFileNameText	= resultFileNameText.Replace("/", "_");
			resultFileNameText	= resultFileNameText.Replace(":", "_");
			resultFileNameText	= resultFileNameText.Replace(",", "_");
			resultFileNameText	= resultFileNameText.Replace(";", "_");
			resultFileNameText	= resultFileNameText.Replace("*", "_");
			resultFileNameText	= resultFileNameText.Replace("?", "_");
			resultFileNameText	= resultFileNameText.Replace("\"", "_");
			resultFileNameText	= resultFileNameText.Replace("<", "_");
			resultFileNameText	= resultFileNameText.Replace(">", "_");
			resultFileNameText	= resultFileNameText.Replace("|", "_");
			// Trim runs after replacement, so leading and trailing spaces are removed, while '_'
			// replacements at the edges stay.
			resultFileNameText	= resultFileNameText.Trim();
			
			//ファイル名先頭が'.'なら'_'を追加する
			if (resultFileNameText.StartsWith("."))
			{
				// A leading '.' gets a "_" prefix, so ".eml" becomes "_.eml".
				resultFileNameText	= "_" + resultFileNameText;
			} // if (resultFileNameText.StartsWith("."))

			return resultFileNameText;
		} // public static string ConvertToAllowedFileName(string srcFileName)



		/// <summary>
		/// The publication method which examines and rectifies whether a path can be identical
		/// パスが対象となっていないかを調べて、識別されるように整えるメソッドの公開
		/// </summary>
		//存在するパスなら末尾に(n)を付加したパスを返すメソッド
		public static string ConvertToUniquePath(string srcPath)
		{
			//ディレクトリ部分
			//パス部分
			string	dirPath		= Path.GetDirectoryName(srcPath);
			//ファイル名
			string	fileName	= Path.GetFileNameWithoutExtension(srcPath);
			//拡張子
			string	suffix		= Path.GetExtension(srcPath);
			//ベースファイル名
			string	baseFile	= dirPath + @"\" + fileName;
			
			// Assumes srcPath has a directory part. It joins with '\', so the result is always a
			// Windows path.
			string fileOutPath	= baseFile;
			
			// 既存ファイルと衝突しない名前になるまで探す。
			if( File.Exists(baseFile + suffix) )
			{
				int i = 1;
				
				fileOutPath	= baseFile + "(1)";
				
				// Counts upward from (1) until a name is free. For "a.txt" with "a.txt" and
				// "a(1).txt" present, it returns "a(2).txt".
				while (File.Exists(fileOutPath + suffix))
				{
					i++;
					fileOutPath	= baseFile + "(" + Convert.ToString(i) + ")";
				} // while (File.Exists(fileOutPath + suffix))
			} // if( File.Exists(baseFile + suffix) )
			
			//フルパスを返す
			return fileOutPath + suffix;
		} // public static string ConvertToUniquePath(string srcPath)



		/// <summary>
		/// 指定パスにファイルをコピーします。
		/// </summary>
		public static bool Copy(string srcPath, string dstPath)
		{
			if (! System.IO.File.Exists(srcPath))
			{
				return false;
			} // if 
			
			bool r = true;
			
			try
			{
				// The third argument overwrites an existing dstPath.
				System.IO.File.Copy(srcPath, dstPath, true);
			}
			catch
			{
				r = false;
			} // try
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return r;
		} // public static bool Copy(string srcPath, string dstPath)



		/// <summary>
		/// 指定パスのファイルを削除します。
		/// </summary>
		public static bool Delete(string path)
		{
			// Returns false both for a missing file and for a failed delete.
			if (! System.IO.File.Exists(path))
			{
				return false;
			} // if 
			
			bool r = true;
			
			try
			{
				System.IO.File.Delete(path);
			}
			catch
			{
				r = false;
			} // try
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return r;
		} // public static bool Delete(string path)



		/// <summary>
		/// 指定パスの更新日時を返します。
		/// </summary>
		public static DateTime GetLastWriteTime(string path)
		{
			return System.IO.File.GetLastWriteTime (path);
		} // public static DateTime GetLastWriteTime(string path)



		/// <summary>
		/// 指定パスのサイズ(byte)を返します。
		/// </summary>
		//ファイルサイズ(byte)を返すメソッド
		public static long GetSize(string path)
		{
			FileInfo fi	= new FileInfo(path);
			// FileInfo.Length throws FileNotFoundException if the path does not exist.
			return fi.Length;
		} // public static long GetSize(string path)



		/// <summary>
		/// 指定パス srcPath をに対し、指定ファイルパス dstPath にファイルを移動します。
		/// </summary>
		public static bool Move(string srcPath, string dstPath)
		{
			if (! System.IO.File.Exists(srcPath))
			{
				return false;
			} // if 
			
			bool r = true;
			
			try
			{
				// File.Move throws if dstPath already exists. That case returns false, and the
				// source stays in place.
				System.IO.File.Move(srcPath, dstPath);
			}
			catch
			{
				r = false;
			} // try
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return r;
		} // public static bool Move(string srcPath, string dstPath)


		/// <summary>
		/// 指定パスのファイルを全行読み込みます。
		/// </summary>
		public static byte[] ReadBytes(string path)
		{
			byte[] resultBytes	= null;
			FileStream fstrmRead;
			
			if (! System.IO.File.Exists(path))
			{
				return null;
			} // if 
			
			try
			{
				// Open file
				fstrmRead			= File.OpenRead(path);
				
				// save length of file
				int length			= (int)fstrmRead.Length;
				
				// save data
				resultBytes			= new Byte[length];
				// A single Read call is used, and its return count is not checked against length.
				fstrmRead.Read(resultBytes, 0, length);
				
				// finish
				fstrmRead.Close();
			}
			catch
			{
				// error 
				resultBytes	= null;
			} // try 
			
			fstrmRead			= null;
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return resultBytes;
		} // public static byte[] ReadBytes(string path)



		/// <summary>
		/// ファイルを読み込みます。
		/// </summary>
		//テキストファイルを読み込むメソッド
		public static string ReadText(string path, System.Text.Encoding enc)
		{
			if (! System.IO.File.Exists(path))
			{
				return "";
			} // if 

			string text		= "";
			// The StreamReader is created outside the try, so a missing or locked file throws to
			// the caller.
			StreamReader sr	= new StreamReader(path, enc);
			
			try
			{
				text			= sr.ReadToEnd();
				sr.Close();
			}
			catch
			{
				// error
			} // try
			
			sr			= null;
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return text;
		} // public static string ReadText(string path, Encoding enc)



		/// <summary>
		/// 指定されたパスに、値を書き込みます。
		/// </summary>
		//ファイルに書き込むメソッド
		public static bool WriteBytes(string path, byte[] bytes)
		{
			FileStream fs;
			bool r = true;	// execution result
			
			try
			{
				// File.Create truncates an existing file. A null array leaves an empty file.
				fs = File.Create(path);
				
				if( bytes != null )
				{
					fs.Write(bytes, 0, bytes.Length);
				} // if( bytes != null )
				
				fs.Close();
			}
			catch
			{
				r	= false;
			} // try
			
			fs		= null;
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return r;
		} // public static bool WriteBytes(string path, byte[] bytes)



		/// <summary>
		/// 指定されたパスに、値を書き込みます。
		/// </summary>
		//ファイルに書き込むメソッド
		public static bool WriteText(string path, Encoding enc, string text)
		{
			bool r = true;	// 結果

			// The writer is created outside the try, so a path that cannot be opened throws to the
			// caller. The false argument means the file is overwritten, not appended to.
			StreamWriter sw			= new StreamWriter(path, false, enc);
			
			try
			{
				sw.Write(text); // 書き込み
				sw.Close();
			}
			catch
			{
				r = false;
			} // try
			
			sw	= null;
			
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return r;
		} // public static bool WriteText(string path, Encoding enc, string text)

	} // public class AwFileProcessing

} // namespace Telsano.IO

/*
 * Rewraps text so each line fits a byte limit measured in the platform default encoding, inserting
 * the configured newline. The text is first cut into runs of characters that share a kind
 * (printable ASCII, space, CR/LF, other) and a per-character byte count. The runs are then
 * appended in order to a pending line, which is flushed to the output when a run would overflow
 * it. Short ASCII or space runs move whole to a new line; longer runs and non-ASCII runs are cut
 * at the limit, and original line breaks are kept or dropped as asked.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Telsano.Text
{
	/// <summary>
	/// 文章行調整
	/// </summary>
	public class AwTextAdjust
	{
		private NewLineCharType _newLineChar = NewLineCharType.CRLF;
		/// <summary>
		/// Break string written at inserted breaks and kept in step with NewLineChar; original
		/// CR/LF runs are copied unchanged.
		/// </summary>
		private string _nl = "\r\n";
		/// <summary>
		/// Longest ASCII or space run that moves whole to a new line instead of being cut; each
		/// call caps it to the line limit.
		/// </summary>
		private int _wordMaxLength = 20;

		private enum textType
		{
			Ascii = 0,
			Space = 1,
			NL = 2,
			Other = 3
		}

		/// <summary>
		/// 調整された文章行を取得します。
		/// </summary>
		/// <param name="srcText">元の文章</param>
		/// <param name="lineMaxLength">一行あたりの最大文字数</param>
		/// <param name="wordWrapEnabled">単語単位で調整が行われるかどうか</param>
		/// <param name="deleteNewLineChar">元の文章の改行文字を削除して行を調整するかどうか</param>
		/// <returns>調整された文章</returns>
		public string GetAdjustedText(string srcText, int lineMaxLength, bool wordWrapEnabled, bool deleteNewLineChar)
		{
			int wordMaxByte = _wordMaxLength;	//単語単位で処理するときの最大バイト数
			int lineMaxByte = lineMaxLength;	//1行の最大文字数（バイト単位で設定されるのでバイト数です）
			// Every byte count below uses this encoding, so results depend on the platform's
			// default.
			Encoding enc = Encoding.Default;

			// Sized to the text length because there is at most one run per character; empty text
			// yields no runs and the method returns "".
			string[] srcParts = new string[srcText.Length];	//入力データ分割用配列
			int[] srcPartsType = new int[srcText.Length];		//分割された文字列の種類（textTypeの値で定義されています。）
			int[] srcPartsAveByte = new int[srcText.Length];	//分割された文字列の平均バイト数

			int srcPartsCount = 0;				//分割された文字列の配列数

			StringBuilder tmpLinedText = new StringBuilder();
			StringBuilder adjLinedText = new StringBuilder();

			//アスキー文字指定用Regex
			Regex ascii = new Regex("[ -~]+");


			//入力データを、アスキー、改行、その他（半角スペースは別）で分割する
			int srcPartsIndex = 0;
			int partsTmpIndex = 0;
			int partsTmpLength = 0;
			int partsType = -1;
			int partsAveByte = -1;
			for(int i = 0; i < srcText.Length; i++)
			{
				int tmpType;
				int tmpAveByte;
				// "\r" and "\n" are NL, so a CRLF is one run.
				string tmpString = srcText.Substring(i, 1);

				if(ascii.Match(tmpString).Value != "")
				{
					if(tmpString == " ")
					{
						tmpType = (int)textType.Space;
						tmpAveByte = 1;
					}
					else
					{
						tmpType = (int)textType.Ascii;
						tmpAveByte = 1;
					}
				}
				else
				{
					if(tmpString == "\n" || tmpString == "\r")
					{
						tmpType = (int)textType.NL;
						tmpAveByte = 0;
					}
					else
					{
						tmpType = (int)textType.Other;
						// Other characters record their own byte count, so a run only holds
						// characters of equal width and its byte length is that count times its
						// length.
						tmpAveByte = enc.GetByteCount(tmpString);
					}
				}

				// The first character seeds the run state, so no empty run is stored at index 0.
				if(partsType == -1 || partsAveByte == -1)
				{
					partsType = tmpType;
					partsAveByte = tmpAveByte;
				}

				if(partsType != tmpType || partsAveByte != tmpAveByte)
				{
					//データの切替
					srcParts[srcPartsIndex] = srcText.Substring(partsTmpIndex, partsTmpLength);
					srcPartsType[srcPartsIndex] = partsType;
					srcPartsAveByte[srcPartsIndex] = partsAveByte;
					srcPartsIndex++;
					partsTmpIndex = i;
					partsTmpLength = 0;
				}
				// The last character closes the final run from partsTmpIndex to the end; if that
				// character has just started a new run, the run is that single character.
				if(i == srcText.Length - 1)
				{
					//データの終わり
					srcParts[srcPartsIndex] = srcText.Substring(partsTmpIndex);
					srcPartsType[srcPartsIndex] = tmpType;
					srcPartsAveByte[srcPartsIndex] = tmpAveByte;
					srcPartsIndex++;
					partsTmpIndex = i;
					partsTmpLength = 0;
				}

				partsTmpLength++;
				partsType = tmpType;
				partsAveByte = tmpAveByte;
			}

			srcPartsCount = srcPartsIndex;

			if(lineMaxLength < wordMaxByte)
				wordMaxByte = lineMaxLength;

			//単語単位で処理しない場合は、単語単位の処理を変更して強制的に文字単位で処理する
			if(wordWrapEnabled == false)
				wordMaxByte = 1;


			//spritした入力データを配列の順番にならべ調整する
			for(int i = 0; i < srcPartsCount; i++)
			{
				int spaceNum;
				int tmpWordCount;

				//入力データを追加してみた値
				string tmpWhole = tmpLinedText.ToString() + srcParts[i];

				//現在のバイト数（途中まで入っている文字列を含む）
				int countByte = enc.GetByteCount(tmpWhole);

				// A run fits if the pending line plus the run stays within lineMaxByte; a fitting
				// CR/LF run flushes the pending line and copies the break, or is dropped when
				// deleteNewLineChar is set.
				if(countByte <= lineMaxByte)
				{
					//バイト数が1行あたりの最大バイト数を超えていない
					if(srcPartsType[i] == (int)textType.NL)
					{
						//改行文字が入っていて改行文字を消す設定でなければ区切って改行
						if(deleteNewLineChar == false)
						{
							adjLinedText.Append(tmpLinedText.ToString());
							tmpLinedText.Length = 0;
							adjLinedText.Append(srcParts[i]);
						}
					}
					else
					{
						//単純に入力テキストを追加
						tmpLinedText.Append(srcParts[i]);
					}
				}
				else
				{
					//バイト数が1行あたりの最大バイト数を超えている
					switch(srcPartsType[i])
					{
						case ((int)textType.Ascii):
						case ((int)textType.Space):
							//入力テキストがアスキーかスペースの時

							//入力テキストの文字数（半角としてカウント）が単語単位で超えるぎりぎりの長さだった場合は、
							//改行を入れて文章を追加

							//単語単位で超えるぎりぎりの長さ => 10文字  単語の長さ => 10文字
							//  abcd とか入力された感じ
							if(srcParts[i].Length <= wordMaxByte)
							{
								adjLinedText.Append(tmpLinedText.ToString() + _nl);
								tmpLinedText.Length = 0;
								tmpLinedText.Append(srcParts[i]);
								continue;
							}
							break;
						case ((int)textType.NL):
							if(deleteNewLineChar == true)
							{
								continue;
							}
							else
							{
								adjLinedText.Append(tmpLinedText.ToString());
								tmpLinedText.Length = 0;
								adjLinedText.Append(srcParts[i]);
								continue;
							}
						default:
							break;
					}

					//文字数調整あるいは単語単位調整

					switch(srcPartsType[i])
					{
						case ((int)textType.Ascii):
						case ((int)textType.Space):

							//文字数調整（アスキー)
							//ここから、分割してaddしていく
							spaceNum = lineMaxByte - enc.GetByteCount(tmpLinedText.ToString());

							tmpWordCount = 0;

							adjLinedText.Append(tmpLinedText.ToString());
							tmpLinedText.Length = 0;
							adjLinedText.Append(srcParts[i].Substring(0, spaceNum) + _nl);

							tmpWordCount = spaceNum;
							for(;;)
							{
								//1行に収まる文字数なら終了する
								if(lineMaxByte >= srcParts[i].Length - tmpWordCount)
								{
									//終了部分（srcParts[i]:lineMaxByte分が入っているはず）
									tmpLinedText.Append(srcParts[i].Substring(tmpWordCount));
									break;
								}
								else
								{
									//分割して代入
									adjLinedText.Append(srcParts[i].Substring(tmpWordCount, lineMaxByte) + _nl);
									tmpWordCount += lineMaxByte;
								}
							}
							break;

						default:

							//文字数調整（アスキー以外）
							//ここから、分割してaddしていく
							spaceNum = lineMaxByte - enc.GetByteCount(tmpLinedText.ToString());
							int srcPartsLength = enc.GetByteCount(srcParts[i]);

							tmpWordCount = 0;

							adjLinedText.Append(tmpLinedText.ToString());
							tmpLinedText.Length = 0;
							// The number of characters is the byte budget divided by the run's
							// bytes per character, rounded down; at 2 bytes each, with limit 10
							// and 7 pending bytes, 1 character ends the line, and if 5 characters
							// (10 bytes) remain, they fit and stay pending.
							adjLinedText.Append(srcParts[i].Substring(0, (int)Math.Floor((double)spaceNum / (double)srcPartsAveByte[i])) + _nl);

							tmpWordCount = (int)Math.Floor((double)spaceNum / (double)srcPartsAveByte[i]);
							for(;;)
							{
								//1行に収まる文字数なら終了する
								if(lineMaxByte >= srcPartsLength - tmpWordCount * srcPartsAveByte[i])
								{
									break;
								}
								else
								{
									//分割して代入
									int wordInByteLength = (int)Math.Floor((double)lineMaxByte / (double)srcPartsAveByte[i]);
									// Stops slicing when a full slice would pass the run's end;
									// the remainder then becomes the pending line.
									if(tmpWordCount + wordInByteLength > srcParts[i].Length)
										break;
									adjLinedText.Append(srcParts[i].Substring(tmpWordCount, wordInByteLength) + _nl);
									tmpWordCount += wordInByteLength;
								}
							}
							if(tmpWordCount > srcParts[i].Length)
								continue;
							
							//終了部分
							tmpLinedText.Append(srcParts[i].Substring(tmpWordCount));

							break;
					}
				}
			}

			//最後に残った文字列はデータの終りなので確実に入っている
			adjLinedText.Append(tmpLinedText.ToString());
			tmpLinedText.Length = 0;

			return(adjLinedText.ToString());
		}
	

		/// <summary>
		/// 改行文字の種類を取得または設定します。
		/// </summary>
		public NewLineCharType NewLineChar
		{
			set
			{
				_newLineChar = value;

                switch (_newLineChar)
                {
                    case NewLineCharType.CR:
                        _nl = "\r";
                        break;
                    case NewLineCharType.LF:
                        _nl = "\n";
                        break;
                    case NewLineCharType.CRLF:
                        _nl = "\r\n";
                        break;
                    default:
                        _nl = "\r\n";
                        break;
                }
			}
			get
			{
				return(_newLineChar);
			}
		}
		/// <summary>
		/// 単語単位で取得する場合の最大バイト数を取得または設定します。
		/// </summary>
		public int WordMaxLength
		{
			set
			{
				_wordMaxLength = value;
			}
			get
			{
				return(_wordMaxLength);
			}
		}
	}
}

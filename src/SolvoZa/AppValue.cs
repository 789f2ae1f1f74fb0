/*
 * Holds shared static application values: a data version string, an edition name and an
 * update-check GUID.
 */
using System;

namespace SolvoZa
{
	public class AppValue
	{
		public static string DataVersion = "2.30"; //データバージョン 要変更の場合メール一括取り込みユーティリティも変更
		public static string EditionName = "Professional Edition"; //エディション名 英語

		public static Guid UpdateCheckId = new Guid("{13254ed1-efc3-441e-ac9e-6afdf56f6765}");
	}
}

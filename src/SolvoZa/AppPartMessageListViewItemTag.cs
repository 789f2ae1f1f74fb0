/*
 * Plain data holder of four public string fields, each starting as an empty string, for the
 * details kept with an item of a message list view.
 */
using System;

namespace SolvoZa
{
	//============================================================================
	// SolvoZaPartMain.cs
	//
	// common
	// 
	// <History>
	// v1.0.0.0	2003/07/27	
	//============================================================================

	//MessageListViewに保持させる内容
	public class AppPartMessageListViewItemTag
	{
		public string CacheId="";
		public string Type="";
		public string Encoding="";
		public string FileName="";
	}
}

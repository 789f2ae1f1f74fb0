namespace Telsano.Utility
{
	/// <summary>
	///  Boolの値でカウントする
	/// </summary>
	public class AwBoolCount
	{
		/// <summary>
		/// 値を追加する
		/// </summary>
		/// <param name="value"></param>
		public void AddValue(bool value)
		{
			// Counts are unchecked ints, so past int.MaxValue they wrap negative.
			if (value == true) { _trueCount++; } else { _falseCount++; }
		}
		/// <summary>
		/// カウントをリセットする
		/// </summary>
		public void Reset()
		{
			// Both counts return to zero together; there is no way to reset just one.
			_trueCount = 0;
			_falseCount = 0;
		}

		/// <summary>
		/// Boolのfalseのカウント
		/// </summary>
		public int FalseCount
		{
			get { return _falseCount; }
		}

		/// <summary>
		/// Boolのtrueのカウント
		/// </summary>
		public int TrueCount
		{
			get { return _trueCount; }
		}

		#region [内部変数]
		private int _falseCount;
		private int _trueCount;
		#endregion
	}
}

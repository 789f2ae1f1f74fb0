namespace Telsano.Data
{
	/// <summary>
	/// DataTable 上の行の状態
	/// </summary>
	public enum AwRowState
	{
		Detached,
		Unchanged,
		Added,
		Deleted,
		Modified,
		Failed
	}

	/// <summary>
	/// データソース上の行の状態
	/// </summary>
	public enum AwSrcRowState
	{
		NotAdded,
		Deleted,
		Modified,
		Unchanged,
		Failed
	}

	/// <summary>
	/// DeleteRow の結果
	/// </summary>
	public enum AwDeleteRowResult
	{
		Succeeded,
		ConflictSrcModified,
		Failed
	}

	/// <summary>
	/// UpdateRow の結果
	/// </summary>
	public enum AwUpdateRowResult
	{
		Unchanged,
		Succeeded,
		ConflictSrcDeleted,
		ConflictSrcModified,
		Failed
	}

	/// <summary>
	/// RefreshRow の結果
	/// </summary>
	public enum AwRefreshRowResult
	{
		Succeeded,
		Failed,
		SrcDeleted
	}
}

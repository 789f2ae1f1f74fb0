/*
 * Four sort-order choices: toggle, ascending, descending, or no sorting.
 */
namespace Telsano.ComponentExtension
{
	/// <summary>
	/// ソートの順序の決め方
	/// </summary>
	public enum AwListViewSortType
	{
		Toggle,
		Ascending,
		Descending,
		None
	}
}

/*
 * The kinds of column value a list view sort compares: text, numbers, dates or objects.
 */
namespace Telsano.ComponentExtension
{
	/// <summary>
	/// ソートする列の値の種類
	/// </summary>
	public enum AwListViewColumnType
	{
		String,
		Numeric,
		DateTime,
		Object
	}
}

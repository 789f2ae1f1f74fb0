/*
 * Each member's value is the shell's own folder number. A plain int cast therefore gives the
 * argument the shell call expects, and members with no name here can't be named.
 */
namespace Telsano.IO
{
	/// <summary>
	/// シェルの特殊フォルダ番号 (SHGetSpecialFolderLocation の nFolder)
	/// </summary>
	public enum AwFolderId
	{
		Desktop = 0x0000,
		Programs = 0x0002,
		Personal = 0x0005,
		Favorites = 0x0006,
		Startup = 0x0007,
		Recent = 0x0008,
		StartMenu = 0x000b,
		DesktopDirectory = 0x0010,
		MyComputer = 0x0011,
		Network = 0x0012,
		Fonts = 0x0014,
		Templates = 0x0015,
		ApplicationData = 0x001a,
		Windows = 0x0024,
		System = 0x0025,
		ProgramFiles = 0x0026,
		MyPictures = 0x0027
	}
}

using System;
using System.IO;
using Xunit;
using Telsano.Setting;

namespace Tests
{
	// Telsano's Windows DLL calls, through the stand-in library stubs/winapi.
	public class NativeTests
	{
		[Fact]
		public void IniWriteAndRead()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ini" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// the code builds its paths with "\"
				var ini = new AwIni(dir + "\\Test.ini");
				Assert.Equal("100", ini.GetValue("Mail", "Col1", "100"));
				ini.WriteValue("Mail", "Col1", "120");
				ini.WriteValue("Mail", "Style", "2");
				ini.WriteValue("Other", "Col1", " 7 ");
				ini.WriteValue("mail", "COL1", "130");
				Assert.Equal("130", ini.GetValue("MAIL", "col1", "100"));
				Assert.Equal("2", ini.GetValue("Mail", "Style", "1"));
				Assert.Equal("7", ini.GetValue("Other", "Col1", "100"));
				Assert.Equal("1", ini.GetValue("Other", "Style", "1"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}

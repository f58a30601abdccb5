using System.IO;
using BrasaTec.Common.FileIO;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class IniTests
	{
		[Fact]
		public void MissingEmptyAndSetValuesAreToldApart()
		{
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "jade.ini");
			Assert.Equal("<unset>", IniStatic.IniReadValue("JadeServer", "NodeName", "<unset>", path));
			IniStatic.IniWriteValue("JadeServer", "NodeName", "", path);
			Assert.Equal("", IniStatic.IniReadValue("jadeserver", "NODENAME", "<unset>", path));
			IniStatic.IniWriteValue("JadeServer", "Port", 6005, path);
			Assert.Equal(6005, IniStatic.IniReadValue<int>("JadeServer", "Port", 0, path));
		}
	}
}

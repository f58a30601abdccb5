/*
 * Checks the shared extension helpers against fixed inputs: gzip and file round trips, hashing,
 * size and memory strings, XML loading by declared encoding, and string conversions, with
 * temporary files deleted in finally blocks.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using BrasaTec.Common.Crypto;
using BrasaTec.Common.Extension;
using Xunit;

namespace BrasaTec.Common.Tests
{
	public class ExtensionsTests
	{
		[Fact]
		public void DataRoundTripsThroughGzipFilesAndHashes()
		{
			// 1003 bytes of mostly one repeated character, so gzip is sure to come out shorter.
			var data = Encoding.UTF8.GetBytes(new string('x', 1000) + "end");
			var zipped = data.DoGzip(CompressionLevel.Optimal);
			Assert.True(zipped.Length < data.Length);
			Assert.Equal(data, zipped.DoUnGzip());

			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			try
			{
				// Written with CRLF and read back as two lines without the line breaks.
				Assert.True(path.FileWriteText("line1\r\nline2"));
				Assert.Equal(new[] { "line1", "line2" }, path.FileContentsAsStrings());
				// SHA-256 is 32 bytes, so 64 characters means a hex string.
				Assert.Equal(64, HashUtil.DoSHA256(path).Length);
				Assert.Equal(HashUtil.DoSHA256(File.ReadAllBytes(path)), HashUtil.DoSHA256(path));
				Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashUtil.DoSHA1(Encoding.ASCII.GetBytes("abc")));
				Assert.Equal("", HashUtil.DoSHA256(path + ".missing"));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void SizeAndMemoryStringsConvertWithTheirUnits()
		{
			// 1536 / 1024 = 1.5; the second case shows the units stop at TB instead of rolling
			// over to 2 PB.
			Assert.Equal("1.5 KB", 1536L.GetHumanSize());
			Assert.Equal("2048 TB", (2048L * 1099511627776).GetHumanSize());
			Assert.Equal(3L * 1073741824, "3G".SizeStringToLong());
			// K here is 1000, unlike the 1024 of SizeStringToLong; ConvertMemoryStringToLong is
			// decimal too, 512 × 1000000.
			Assert.Equal(2000L, "2K".SizeString1000ToLong());
			Assert.Equal(512000000L, "512M".ConvertMemoryStringToLong());
			Assert.Equal(-1L, "lots".ConvertMemoryStringToLong());
			// Unparseable text gives -1, blank text the supplied default.
			Assert.Equal(7L, ConvertUtil.ConvertMemoryStringToLong(" ", 7));
			// The larger of the two sizes wins: 8M is raised to 16M, 32M is kept.
			Assert.Equal("16M", "8M".GetMemoryMinimum("16M"));
			Assert.Equal("32M", "32M".GetMemoryMinimum("16M"));
			// The port is the third comma field; without one, the argument 1 comes back.
			Assert.Equal(8080, "tcp,host,8080".ConvertNetworkStringToPort(1));
			Assert.Equal(1, "tcp,host".ConvertNetworkStringToPort(1));
		}

		[Fact]
		public void XmlLoadsWithTheEncodingItsDeclarationNames()
		{
			// é is a single byte in ISO-8859-1, so it reads right only if the declared encoding is
			// honoured.
			var xml = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><root name=\"caf\u00e9\"/>";
			using var latin1 = new MemoryStream(Encoding.GetEncoding("ISO-8859-1").GetBytes(xml));
			Assert.Equal("caf\u00e9", latin1.LoadXmlStream().DocumentElement.GetAttribute("name"));

			using var utf8 = new MemoryStream(Encoding.UTF8.GetBytes("<root name=\"caf\u00e9\"/>"));
			Assert.Equal("caf\u00e9", utf8.LoadXmlStream().DocumentElement.GetAttribute("name"));

			// A name that isn't UTF-8 fails the first sniff; the fallback reads the file again.
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			File.WriteAllBytes(path, Encoding.GetEncoding("ISO-8859-1").GetBytes("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><caf\u00e9/>"));
			try
			{
				Assert.Equal("caf\u00e9", path.LoadXmlFile(out _).DocumentElement.Name);
			}
			finally
			{
				File.Delete(path);
			}

			Assert.Null("<root".LoadXmlBase64(out var error));
			Assert.NotEmpty(error);
		}

		[Fact]
		public void StringHelpersReplaceTrimAndConvert()
		{
			Assert.Equal("a-X-b-X", "a-x-b-X".ReplaceI("x", "X"));
			Assert.Equal("report", "report.txt.txt".TrimEnd(".txt")); // every repeat
			Assert.True("<Default>".IsDefault());
			Assert.Equal("JadeProd1", "Jade Prod-1".StripToLetterOrDigit());
			Assert.Equal(42, "42".ToInt());
			Assert.Equal(-1, "x".ToInt(-1));
		}
	}
}

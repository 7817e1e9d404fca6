/*
 * Tests of the web service through its client proxy, together with the client-side helpers that
 * handle transferred data. They cover the connection answer, unpacking a server-packed format
 * DataSet, and ObjectSerializer round trips through a stream and through a file. They also check
 * the conversion of a dotted date into year-month-day digits.
 */
using System.Data;
using System.IO;
using KSCommon.Services;
using LanvoNo.SmartBudget.WelraLor;
using Xunit;

namespace SmartBudget.Tests
{
    /// <summary>Веб-сервис через клиентский прокси: соединение и формат передачи данных.</summary>
    public class WebServiceTests
    {
        [Fact]
        public void TestConnectionAnswersOk()
        {
            Assert.Equal("KSS::OK", Server.Service().TestConnection(Server.Budget, false));
        }

        [Fact]
        public void PackedDataSetFromServerUnpacksOnClient()
        {
            // s_format.xml упаковывается на сервере Misc.SerializeAndCompress
            ServerQueryResult result = Server.Service().GetEDEFormat(Server.Budget);
            // result.S reports success and result.L supplies the failure message, and result.D is
            // read only after that check.
            Assert.True(result.S, result.L);
            DataSet ds = Misc.UnPackData<DataSet>((byte[])result.D);
            DataTable formats = ds.Tables["format"];
            Assert.Equal(new[] { "CODE", "NAME", "PROTOCOL" }, new[] { formats.Columns[0].ColumnName, formats.Columns[1].ColumnName, formats.Columns[2].ColumnName });
            // DataTable.Select with a filter expression returns the matching rows, and the first
            // row for code ZS must name this protocol.
            Assert.Equal("PROTOCOLS_EOD_0401002", formats.Select("CODE = 'ZS'")[0]["PROTOCOL"]);
        }

        [Fact]
        public void SerializedObjectReadsBackFromStreamAndFileAndDottedDateConvertsToYmd()
        {
            // The apostrophe and the Cyrillic text check that quoting and non-ASCII characters
            // survive serialization.
            string[] data = { "О'Брайен", "Иванов" };
            Assert.Equal(data, (string[])ObjectSerializer.Deserialize(ObjectSerializer.Serialize(data), typeof(string[])));
            string dir = Directory.GetCurrentDirectory();
            // The relative file name below resolves against the current directory, so switching to
            // the temp folder keeps the file out of the build output.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                ObjectSerializer.Serialize("serializer_test.xml", data);   // имя файла без каталога
                Assert.Equal(data, (string[])ObjectSerializer.Deserialize("serializer_test.xml", typeof(string[])));
            }
            finally
            {
                // The file is deleted before the directory is restored, because its relative name
                // only points to the temp folder until then.
                File.Delete("serializer_test.xml");
                Directory.SetCurrentDirectory(dir);
            }
            // "2005.01.05" in the YMDP format is expected to become the eight-digit "20050105".
            Assert.Equal("20050105", DateTimeConverter.ConvertToYMD("2005.01.05", DateTimeConverter.SmartDateFormat.YMDP));
        }
    }
}

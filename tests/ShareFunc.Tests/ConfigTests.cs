using System.Configuration;
using Xunit;

namespace ShareFunc.Tests {
    public class ConfigTests {
        [Fact]
        public void AppConfigAndMappedFile() {
            Assert.Equal("ShareFunc", ConfigFunc.GetAppSetting("SiteName"));
            Assert.Equal(ConfigurationManager.ConnectionStrings["SqlDbConnStr"].ConnectionString, ConfigFunc.GetConnStr("SqlDbConnStr"));
            Assert.Equal("", ConfigFunc.GetAppSetting("NoSuchKey"));
            Assert.Equal("Mapped", ConfigFunc.GetAppSetting("SiteName", "cfg/", "Mapped.config"));
            Assert.Equal("Data Source=mapped", ConfigFunc.GetConnStr("MappedDb", "cfg/", "Mapped.config"));
            Assert.Equal("", ConfigFunc.GetAppSetting("NoSuchKey", "cfg/", "Mapped.config"));
        }

        [Fact]
        public void VersionNotes() {
            Assert.Contains("DBFunc 新增 ToMixIList 功能", new FuncVer().getVerData());
        }
    }
}

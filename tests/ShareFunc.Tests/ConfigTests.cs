/*
 * Checks that ConfigFunc reads app settings and connection strings from App.config, and from a
 * mapped file named by a relative folder and file name. Missing keys give an empty string in both.
 * The mapped read is then repeated from a copy of the test binaries in a temporary folder whose
 * path contains spaces. A last test looks for a known entry in FuncVer's version notes.
 */
using System;
using System.Configuration;
using System.IO;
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

            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // The spaces in the folder name, plus a unique suffix, make the mapped-file lookup
            // resolve a path containing spaces.
            var spaced = Path.Combine(Path.GetTempPath(), "share func " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(spaced, "cfg"));
            foreach (var dll in Directory.GetFiles(bin, "*.dll")) File.Copy(dll, Path.Combine(spaced, Path.GetFileName(dll)));
            File.Copy(Path.Combine(bin, "cfg", "Mapped.config"), Path.Combine(spaced, "cfg", "Mapped.config"));
            try {
                OwnDomain.Run(() => Assert.Equal("Mapped", ConfigFunc.GetAppSetting("SiteName", "cfg/", "Mapped.config")), spaced);
            } finally {
                // The copied folder is removed even when the assertion fails.
                Directory.Delete(spaced, true);
            }
        }

        [Fact]
        public void VersionNotes() {
            Assert.Contains("DBFunc 新增 ToMixIList 功能", new FuncVer().getVerData());
        }
    }
}

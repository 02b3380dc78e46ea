/*
 * Reads connection strings and appSettings values from a configuration file that the caller picks
 * at call time. Both public getters go through GetConfiguration, which chooses how to open the
 * file. During a web request it uses a file map built by CreateFileMap, rooted at the site's
 * physical root plus the relative path. Outside a web request with no path and no file name, it
 * opens the running executable's own config. In every other case it resolves the path against the
 * executing assembly's directory. The class keeps no state between calls.
 */
using System;
using System.Linq;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Configuration;
using System.Reflection;

namespace ShareFunc {
    public static class ConfigFunc {
        #region 公用函式(v1.0.0.0)

        /// <summary>
        /// 建立網頁要求的路径
        /// </summary>
        /// <param name="pRelativePath">相對路徑，對應網站根目錄</param>
        /// <param name="pFileName">檔名</param>
        /// <returns></returns>
        private static WebConfigurationFileMap CreateFileMap(string pRelativePath, string pFileName)
        {
            // An empty relative path maps to the site root itself.
            if (string.IsNullOrEmpty(pRelativePath)) {
                pRelativePath = string.Empty;
            }
            
            // This default applies only in the web branch, because the non-web branches never call
            // this method.
            if (string.IsNullOrEmpty(pFileName)) {
                pFileName = "Web.config";
            }
            
            WebConfigurationFileMap WebFileMap = new WebConfigurationFileMap();
            
            // The relative path is appended directly to the mapped root, so a root of C:\site\
            // plus "Sub" gives the directory C:\site\Sub.
            DirectoryInfo dirInfo = new DirectoryInfo(HttpContext.Current.Server.MapPath("~/") + pRelativePath);
            // true marks the directory as the application root, and pFileName is the config file
            // read there.
            VirtualDirectoryMapping vdMapping = new VirtualDirectoryMapping(dirInfo.FullName, true, pFileName);
            
            // 加入VirtualDirectories(Key=應用程式的虛擬路徑,Value= VirtualDirectoryMapping對應真實路徑)
            WebFileMap.VirtualDirectories.Add(HttpContext.Current.Request.ApplicationPath, vdMapping);

            return WebFileMap;
        }

        /// <summary>
        /// 讀取Web.config組態檔
        /// </summary>
        /// <param name="pRelativePath">相對路徑，對應網站根目錄</param>
        /// <param name="pFileName">檔名</param>
        /// <returns></returns>
        private static System.Configuration.Configuration GetConfiguration(string pRelativePath, string pFileName)
        {
            System.Configuration.Configuration config;
            if (HttpContext.Current != null)
            {
                WebConfigurationFileMap webConfigs = CreateFileMap(pRelativePath, pFileName);
                // The configuration is opened for the path of the file now executing, so the
                // mapped file applies at that path.
                config = WebConfigurationManager.OpenMappedWebConfiguration(webConfigs, HttpContext.Current.Request.CurrentExecutionFilePath, "xxxx");
            }
            else if (string.IsNullOrEmpty(pRelativePath) && string.IsNullOrEmpty(pFileName))
            {
                // This branch needs both arguments to be empty; if only one is given, control
                // falls to the branch below.
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            else
            {
                Uri assemblyFile = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                // The path and file name are concatenated with no separator between them, so
                // "Conf/" + "app.config" gives <assemblyDir>/Conf/app.config. An empty pFileName
                // here gets no Web.config default. CodeBase is a URI, and LocalPath turns it into
                // a file path.
                Uri webConfigurationFile = new Uri(Path.GetDirectoryName(assemblyFile.LocalPath) + "/" + pRelativePath + pFileName);
                ExeConfigurationFileMap webConfigs = new ExeConfigurationFileMap { ExeConfigFilename = webConfigurationFile.LocalPath };
                config = ConfigurationManager.OpenMappedExeConfiguration(webConfigs, ConfigurationUserLevel.None);
            }
            return config;
        }

        /// <summary>
        /// 取得指定Web.config內指定的連結字串
        /// </summary>
        /// <param name="pName">連結字串名稱</param>
        /// <param name="pRelativePath">相對路徑，對應網站根目錄</param>
        /// <param name="pFileName">檔名</param>
        /// <returns></returns>
        public static string GetConnStr(string pName, string pRelativePath = "", string pFileName = "")
        {
            System.Configuration.Configuration config = GetConfiguration(pRelativePath, pFileName);

            if (config == null) 
            {
                throw new Exception("找不到組態檔！");
            }

            // The name comparison uses ==, so it is case-sensitive, and the first matching entry
            // wins.
            ConnectionStringSettings conn = config.ConnectionStrings.ConnectionStrings.OfType<ConnectionStringSettings>().Where(x => x.Name == pName).FirstOrDefault();

            return conn.ConnectionString;
        }

        /// <summary>
        /// 取得指定Web.config內指定的AppSettings值
        /// </summary>
        /// <param name="pKey">AppSettings(Key)</param>
        /// <param name="pRelativePath">相對路徑，對應網站根目錄</param>
        /// <param name="pFileName">檔名</param>
        /// <returns></returns>
        public static string GetAppSetting(string pKey, string pRelativePath = "", string pFileName = "")
        {
            System.Configuration.Configuration config = GetConfiguration(pRelativePath, pFileName);

            if (config == null) 
            {
                throw new Exception("找不到組態檔！");
            }

            string rtnValue;
            // A key that is not present returns an empty string instead of throwing.
            if (config.AppSettings.Settings.AllKeys.Contains(pKey))
            {
                rtnValue = config.AppSettings.Settings[pKey].Value;
            }
            else
            {
                rtnValue = string.Empty;
            }
            return rtnValue;
        }
        #endregion
    }
}

/*
 * Starts the web site through the site/run script on a free port, then checks that WebForm1
 * answers its phone-number check with an alert. It posts the form once with a valid number and
 * once with an invalid one. Standard output and error go into one locked buffer, which is attached
 * to the exception if the page never loads.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ShareFunc.Tests {
    public class SiteTests {
        [Fact]
        public void WebForm1AnswersPhoneCheckByAlert() {
            // The folder five levels above the test's base directory is taken as the root that
            // holds site/run.
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            // A listener on port 0 obtains a free port from the OS; it is released again and
            // handed to the site through the PORT variable.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var start = new ProcessStartInfo("bash", Path.Combine(root, "site/run")) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["PORT"] = port.ToString();
            var output = new StringBuilder();
            var site = Process.Start(start);
            site.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            site.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            site.BeginOutputReadLine();
            site.BeginErrorReadLine();
            try {
                var url = "http://127.0.0.1:" + port + "/ShareFunc/WebForm1.aspx";
                using (var web = new WebClient { Encoding = Encoding.UTF8 }) {
                    string page = null;
                    // Polls once a second while the site starts: a WebException is retried for up
                    // to 180 failed tries while the process is alive, after which the collected
                    // output is thrown with the last error.
                    for (var tries = 0; page == null; tries++) {
                        try {
                            page = web.DownloadString(url);
                        } catch (WebException) when (tries < 180 && !site.HasExited) {
                            Thread.Sleep(1000);
                        } catch (WebException e) {
                            throw new Exception(output.ToString(), e);
                        }
                    }
                    Assert.Contains("alert('成功')", Post(web, url, page, "02-2345-6789"));
                    Assert.Contains("alert('失敗')", Post(web, url, page, "abc"));
                }
            } finally {
                // kill sends SIGTERM to the script's process, and both waits block until it has
                // exited.
                Process.Start("kill", "-TERM " + site.Id).WaitForExit();
                site.WaitForExit();
            }
        }

        /// <summary>
        /// Post copies every hidden field named __ from the fetched page into the form, together
        /// with the phone text and the btnTry button, so the post back is treated as a click on
        /// btnTry.
        /// </summary>
        static string Post(WebClient web, string url, string page, string tel) {
            var form = new NameValueCollection { { "txtTest", tel }, { "btnTry", "Try" } };
            foreach (Match m in Regex.Matches(page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = m.Groups[2].Value;
            return Encoding.UTF8.GetString(web.UploadValues(url, form));
        }
    }
}

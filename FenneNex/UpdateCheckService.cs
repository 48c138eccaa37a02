/*
 * Checks a remote version file on a background task. When that file's version string differs from
 * the configured one, it tells the user, starts an updater and closes the main window.
 * GetVersionInfo downloads and deserializes the XML, and StartUpdateProcess runs a temp-folder
 * copy of the updater with the old version, new version and download address. The close goes
 * through the dispatcher because the main window belongs to the UI thread. appConfig comes from an
 * MEF import, so Check must run after composition has filled it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using System.ComponentModel.Composition;

namespace FenneNex
{
    /// <summary>
    /// 客户端更新检查服务
    /// </summary>
    [Export]
    public class UpdateCheckService
    {
        [Import]
        AppConfig appConfig { get; set; }

        public void Check()
        {
            (new Task(() =>
            {
                var versionInfo = GetVersionInfo();

                if (versionInfo == null)
                {
                    return;
                }

                // Any difference in the strings counts as an update, even a lower remote version;
                // equal strings end the check with no message.
                if (versionInfo.Version == appConfig.Version)
                {
                    return;
                }

                // MessageBox.Show blocks this background task until the user dismisses it, so the
                // updater starts only afterwards.
                MessageBox.Show("版本从" + appConfig.Version + "升级到" + versionInfo.Version);

                StartUpdateProcess(appConfig.Version, versionInfo.Version, versionInfo.DownloadFile);

                // Invoke waits on the UI thread for the close to finish before the task ends.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Application.Current.MainWindow.Close();
                }));

            })).Start();
        }

        /// <summary>
        /// 获取云端的版本信息
        /// </summary>
        /// <returns>成功返回版本信息，失败返回 null</returns>
        private VersionInfo GetVersionInfo()
        {
            VersionInfo versionInfo = null;

            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                string xml = null;

                try
                {
                    // A new GUID query value makes every request URL unique, so a cached copy of
                    // the version file is not reused. A failed download returns null and Check
                    // stops quietly.
                    xml = wc.DownloadString(appConfig.UpdateVersionFileUrl + "?time=" + System.Guid.NewGuid().ToString("N"));
                }
                catch
                {
                    return null;
                }

                // Leading whitespace before an XML declaration makes the serializer reject the
                // document, so the text is trimmed first.
                xml = xml.Trim();
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(VersionInfo));
                    versionInfo = (VersionInfo)serializer.Deserialize(sr);
                }
            }

            return versionInfo;
        }

        /// <summary>
        /// 启动更新程序
        /// </summary>
        /// <param name="currentVersion">当前正在运行的主程序版本</param>
        /// <param name="newVersion">新的版本</param>
        /// <param name="installerFileUrl">安装包下载地址</param>
        private void StartUpdateProcess(string currentVersion, string newVersion, string installerFileUrl)
        {
            string exeFileName = "QuestionBankClientAutoUpdater.exe";
            // The updater is taken from the folder of the running assembly and run from a copy in
            // the temp folder; overwrite true replaces a copy left by an earlier run.
            string sourceProcessPath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName, exeFileName);
            string destinationProcessPath = Path.Combine(Path.GetTempPath(), exeFileName);
            File.Copy(sourceProcessPath, destinationProcessPath, true);
            // Values are joined with single spaces and no quotes, so each one arrives as its own
            // argument only when it contains no spaces.
            string argument = string.Format("{0} {1} {2}", currentVersion, newVersion, installerFileUrl);
            Process.Start(destinationProcessPath, argument);
        }
    }
}

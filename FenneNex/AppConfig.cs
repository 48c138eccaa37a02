/*
 * Exposes the application's settings from the appSettings section of the configuration file as
 * read-only string properties. It is exported through MEF so that other classes can import one
 * shared object. Each getter reads ConfigurationManager.AppSettings on every access rather than
 * caching, and returns null when its key is absent. The properties are independent of each other,
 * so nothing has to be called first.
 */
using System;
using System.Web;
using System.Configuration;
using System.ComponentModel.Composition;

namespace FenneNex
{
	/// <summary>
	/// Exported so that any property marked with [Import] receives this object from the MEF
	/// container.
	/// </summary>
	[Export]
	public class AppConfig
	{		
		//根域名
		public string FenneNexUrl
		{
			// Values come back as raw strings; callers parse or combine the URLs themselves.
			get { return ConfigurationManager.AppSettings["FenneNexUrl"]; }
		}

		//登录入口
		public string AuthUrl
		{
			get { return ConfigurationManager.AppSettings["AuthUrl"]; }
		}

		//认证服务器
		public string OAuthUrl
		{
			get { return ConfigurationManager.AppSettings["OAuthUrl"]; }
		}
        //认证服务器
        public string SyberioOAuthUrl
        {
            get { return ConfigurationManager.AppSettings["SyberioOAuthUrl"]; }
        }
        //管理后台地址
        public string UserInfoUrl
        {
            get { return ConfigurationManager.AppSettings["UserInfoUrl"]; }
        }

        //客户端版本
        public string Version
        {
            get { return ConfigurationManager.AppSettings["Version"]; }
        }
        //版本更新文件地址
        public string UpdateVersionFileUrl
        {
            get { return ConfigurationManager.AppSettings["updateVersionFileUrl"]; }
        }

        //关闭课程
        public string CloseClassUrl
        {
            get { return ConfigurationManager.AppSettings["CloseClassUrl"]; }
        }

        //本地download文件夹
        public string DefaultDownloadDir
        {
            // Returned as configured; nothing here checks that the folder exists or creates it.
            get { return ConfigurationManager.AppSettings["DefaultDownloadDir"]; }
        }
        //题库管理系统网站
        public string TkstglUrl
        {
            get { return ConfigurationManager.AppSettings["TkstglUrl"]; }
        }
        //题库管理系统VSTO地址
        public string TkVstoUrl
        {
            get { return ConfigurationManager.AppSettings["TkVstoUrl"]; }
        }
        //oss下载文件地址
        public string OssDownloadDomain
        {
            get { return ConfigurationManager.AppSettings["OssDownloadDomain"]; }
        }
        //CssFontFilePath 配置 fontface 文件位置
        public string CssFontFilePath
        {
            get { return ConfigurationManager.AppSettings["CssFontFilePath"]; }
        }

       
    }
}

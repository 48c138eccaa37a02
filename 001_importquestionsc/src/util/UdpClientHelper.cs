namespace import_questions_c.util
{
    /// <summary>
    /// 插件与客户端(main/VstoStarter)之间的UDP通信
    /// </summary>
    public class UdpClientHelper
    {
        /// <summary>
        /// 客户端发来的登录用户和地址
        /// </summary>
        public static UdpInfoVO udpInfoVO = new UdpInfoVO();

        /// <summary>
        /// 字段名与客户端 ObtainLoginUser 应答的JSON键相同
        /// </summary>
        public class UdpInfoVO
        {
            public string username;
            public string password;
            public string isIxretorYonghu;
            public string isSyberioYonghu;
            public string uploadFileUrl;
            public string rzPTDomain;
            public string ixreTorAuthUrl;
            public string syberioAuthUrl;
            public string ossDownloadDomain;
        }
    }
}

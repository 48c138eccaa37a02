/*
 * Talks to a local client over loopback UDP, with UTF-16 (Encoding.Unicode) JSON messages both
 * ways. obtainLoginUser sends a request to port 8888 and waits on port 5555 for the reply that
 * fills udpInfoVO. startHeartbeat sends a message to 8888 every 500 ms until stopHeartbeat
 * disposes the timer.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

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

        private static Timer heartbeat;

        /// <summary>
        /// 向客户端(127.0.0.1:8888)要登录用户, 在 127.0.0.1:5555 接收应答
        /// </summary>
        public static void obtainLoginUser()
        {
            // The receiver is bound before the request goes out, so a fast reply is not lost. If
            // port 5555 is already taken, the constructor throws.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5555)))
            {
                // With no datagram within 5000 ms, Receive throws a SocketException and udpInfoVO
                // keeps its previous value.
                receiver.Client.ReceiveTimeout = 5000;
                send("{\"type\":\"ObtainLoginUser\"}");
                IPEndPoint client = null;
                byte[] buffer = receiver.Receive(ref client);
                udpInfoVO = JsonConvert.DeserializeObject<UdpInfoVO>(Encoding.Unicode.GetString(buffer));
            }
        }

        /// <summary>
        /// 每半秒告诉客户端插件正在工作, 直到 stopHeartbeat
        /// </summary>
        public static void startHeartbeat()
        {
            // A due time of 0 sends the first beat at once. Later beats run on thread-pool
            // threads.
            heartbeat = new Timer(state => send("{\"type\":\"VSTOActived\"}"), null, 0, 500);
        }

        public static void stopHeartbeat()
        {
            // Requires a prior startHeartbeat, since heartbeat is null until then. Dispose does
            // not wait for a beat already running.
            heartbeat.Dispose();
        }

        private static void send(string message)
        {
            byte[] buffer = Encoding.Unicode.GetBytes(message);
            // Each message uses a fresh socket, so it leaves from a new ephemeral port.
            using (UdpClient sender = new UdpClient())
            {
                sender.Send(buffer, buffer.Length, new IPEndPoint(IPAddress.Loopback, 8888));
            }
        }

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

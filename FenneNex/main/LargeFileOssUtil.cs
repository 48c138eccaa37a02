/*
 * Uploads a large local file to object storage in parts and reports progress to a page in an
 * embedded web view. PutObject fetches temporary STS credentials and the bucket details as JSON,
 * then starts a one-second timer that pushes an estimated percentage to the page. It runs the
 * upload on a background task that calls the page's close function with a success or failure toast
 * when it ends. The timer and task share static fields, so only the latest upload drives the page.
 * seqId holds that upload's security token, and restore clears it so an upload still in flight
 * finishes silently.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using EO.WebBrowser;
using System;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json.Linq;

namespace FenneNex.main
{
    public static class LargeFileOssUtil
    {
        /// <summary>
        /// webviewEx receives progress updates and webviewG the timeout notice; PutObject sets both
        /// to the same view.
        /// </summary>
        private static WebView webviewEx;
        private static double fileSizeEx;
        private static WebView webviewG;

        /// <summary>  
        /// 上传计时器与计数器
        /// </summary>  
        private static int secCnt = 0;
        private static Timer processTimerPre = null;
        private static string seqId = "";

        /// <summary>
        /// Runs once a second and assumes three seconds per unit of fileSize, capping the result at
        /// 99 so that only the completion call ends the bar. Example: fileSize 20 gives 60 expected
        /// seconds, so at secCnt 30 the value is 30*100/60 = 50.
        /// </summary>
        public static void processTimerFunc(Object source, ElapsedEventArgs e)
        {
            int percent = (int)(secCnt * 100 / (fileSizeEx * 3));
            if (percent >= 99)
            {
                percent = 99;
            }

            string jsfunc = "window.updateProgressPercentage(" + percent + ");";
            webviewEx.EvalScript(jsfunc);

            //VSTO点击上传按钮后，3小时计时器中止
            secCnt++;
            // 60*60*3 = 10800 one-second ticks, about three hours; past that the page is told the
            // upload failed and the timer stops, while the upload task itself keeps running.
            if (secCnt > 60 * 60 * 3)
            {
                jsfunc = "window.closeUploadLargeFile(\"\");";
                webviewG.EvalScript(jsfunc);
                jsfunc = "window.clientFailToast();";
                webviewG.EvalScript(jsfunc);
                processTimerPre.Enabled = false;
            }
        }

        /// <summary>
        /// Stops the current timer and empties seqId, so a running task no longer matches its
        /// localToken and makes no page calls when it finishes. Before any upload, nothing happens.
        /// </summary>
        public static void restore()
        {
            if (processTimerPre != null)
            {
                processTimerPre.Enabled = false;
                seqId = "";
            }
        }

        /// <summary>
        /// Returns null on every path and reports results to the page through script calls. Each
        /// call creates its own timer and resets the counter and the shared view and size fields.
        /// </summary>
        public static String PutObject(EOBrowser eoBrowser, WebView webview, String fileUrl, String fileName, double fileSize)
        {
            Timer processTimer = new Timer(1000);
            processTimerPre = processTimer;
            processTimer.Elapsed += new ElapsedEventHandler(processTimerFunc);
            processTimer.AutoReset = true;
            secCnt = 0;
            webviewEx = webview;
            webviewG = webview;
            fileSizeEx = fileSize;

            try
            {
                //获取sts信息
                EOResponse response = eoBrowser.Get("http://sts.questionbank.example/wj-db-mst/mst/vod/sts?fileName=" + Uri.EscapeDataString(fileName));
                // The JSON must carry bucketName, endpointName, fileName and a stsTokenDTO with
                // accessKeyId, accessKeySecret and securityToken. A missing part or a non-JSON
                // body throws into the outer catch, which reports failure before any timer starts.
                JObject feed = JObject.Parse(response.Content);

                String bucketName = (String)feed["bucketName"];
                // The endpointName value from the response is placed inside the storage endpoint
                // host name.
                String endpoint = "http://oss-" + (String)feed["endpointName"] + ".aliyuncs.com";
                String accessKeyId = (String)feed["stsTokenDTO"]["accessKeyId"];
                String accessKeySecret = (String)feed["stsTokenDTO"]["accessKeySecret"];
                String token = (String)feed["stsTokenDTO"]["securityToken"];
                String key = (String)feed["fileName"];

                // The token doubles as this upload's identity: the task compares its own copy with
                // seqId before touching the page, so a newer PutObject or a restore silences it.
                seqId = token;
                String localToken = token;

                Task uploadTask = new Task(() =>
                {
                    try
                    {
                        ObjectMetadata objectMeta = new ObjectMetadata();
                        Console.WriteLine(" Start " + DateTime.Now.ToLocalTime());
                        OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret, token);
                        // Uploads in parts of 5 × 1024 × 1024 = 5,242,880 bytes, running
                        // synchronously on this task until all parts are sent.
                        client.PutBigObject(bucketName, key, fileUrl, objectMeta, 5L * 1024 * 1024);
                        Console.WriteLine(" End " + DateTime.Now.ToLocalTime());

                        // On success the page gets the object key in its close call, followed by a
                        // success toast, and the progress timer stops.
                        if (localToken == seqId)
                        {
                            String jsfunc = "window.closeUploadLargeFile(\"" + key + "\");";
                            webview.EvalScript(jsfunc);
                            jsfunc = "window.clientSuccessToast();";
                            webview.EvalScript(jsfunc);
                            processTimer.Enabled = false;
                        }
                    }
                    catch (OssException ex)
                    {
                        // Service errors are logged with their code and request identifiers; both
                        // catch blocks report failure to the page only if this upload is still the
                        // current one.
                        Console.WriteLine("Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}",
                            ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId);

                        if (localToken == seqId)
                        {
                            String jsfunc = "window.closeUploadLargeFile(\"\");";
                            webview.EvalScript(jsfunc);
                            jsfunc = "window.clientFailToast();";
                            webview.EvalScript(jsfunc);
                            processTimer.Enabled = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed with error info: {0}", ex.Message);

                        if (localToken == seqId)
                        {
                            String jsfunc = "window.closeUploadLargeFile(\"\");";
                            webview.EvalScript(jsfunc);
                            jsfunc = "window.clientFailToast();";
                            webview.EvalScript(jsfunc);
                            processTimer.Enabled = false;
                        }
                    }
                });

                //VSTO点击上传按钮后，启动计时器
                processTimer.Enabled = true;
                // The task was created unstarted, and Start schedules it on the thread pool, so
                // PutObject returns at once while progress ticks continue.
                uploadTask.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ex with error info: {0}", ex.Message);
                // Failures before the upload begins, such as the credential request, close the
                // page's upload with an empty key and show the failure toast.
                webview.EvalScript("window.closeUploadLargeFile(\"\");");
                webview.EvalScript("window.clientFailToast();");
            }
            return null;
        }
    }
}

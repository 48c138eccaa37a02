/*
 * Word startup handler. It first asks the local client over UDP for login details and starts the
 * heartbeat. It then logs in and builds the question tree from the active document's bookmarks.
 * Cutting, bookmark removal, HTML conversion and upload then run in that order on that tree.
 */
using System;
using import_questions_c.cutting;
using import_questions_c.http;
using import_questions_c.question;
using import_questions_c.util;

namespace import_questions_c
{
    /// <summary>
    /// Word 加载的插件. 启动时: 从客户端取得登录信息, 登录, 把Word打开的试卷切分、删除书签、转成HTML并上传;
    /// 工作期间每半秒告诉客户端插件正在工作
    /// </summary>
    public class ThisAddIn
    {
        public Microsoft.Office.Interop.Word.Application Application;

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            UdpClientHelper.obtainLoginUser();
            UdpClientHelper.startHeartbeat();
            // The try opens after startHeartbeat, so the finally only disposes a timer that
            // exists. If obtainLoginUser times out, startup ends before any heartbeat starts.
            try
            {
                UploadFile.login();
                Microsoft.Office.Tools.Word.Document document = new Microsoft.Office.Tools.Word.Document(Application.ActiveDocument);
                PaperQuestion root = PaperQuestion.build(document);
                CuttingWordDocument cutting = new CuttingWordDocument();
                cutting.cuttingWord(root, document);
                cutting.deleteWordBookmark();
                cutting.convertToHtml(root);
                cutting.uploadFile(root);
            }
            finally
            {
                UdpClientHelper.stopHeartbeat();
            }
        }
    }
}

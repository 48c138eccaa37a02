// Stand-in for the client's auto-updater, which is not here. Called as
// "QuestionBankClientAutoUpdater.exe current new installerUrl": it downloads the installer and starts it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

static class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("Updating from " + args[0] + " to " + args[1]);
        string installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(args[2]).LocalPath));
        using (WebClient client = new WebClient())
        {
            client.DownloadFile(args[2], installer);
        }
        Process.Start(installer);
    }
}

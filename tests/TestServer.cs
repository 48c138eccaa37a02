using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// One test at a time: the UDP bridge's ports are fixed and tests capture the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The question-bank server stand-in, started once in-process on the port App.config names.</summary>
public static class TestServer
{
    public static readonly string Storage = Path.Combine(Path.GetTempPath(), "questionbank-test-" + Guid.NewGuid().ToString("N"));
    /// <summary>The paper's linked picture, as the server serves it.</summary>
    public static readonly string LinkedPicture = Path.Combine(Storage, "paper", "static", "link.png");
    private static readonly Lazy<QuestionBankServer> server = new Lazy<QuestionBankServer>(() =>
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LinkedPicture));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "link.png"), LinkedPicture);
        return QuestionBankServer.Start(18080, Storage);
    });

    public static void Ensure()
    {
        var started = server.Value;
    }

    /// <summary>Runs the action with the console captured, and waits up to ten seconds for the text to be written.</summary>
    public static string WaitForConsole(System.Action action, string text)
    {
        TextWriter original = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            action();
            for (int i = 0; i < 100 && !output.ToString().Contains(text); i++)
            {
                Thread.Sleep(100);
            }
            return output.ToString();
        }
        finally
        {
            Console.SetOut(original);
        }
    }
}

// Stand-in for the Word host program, WINWORD.EXE, which is not rebuilt. The client starts it as
// WINWORD.EXE /XX  /{params}  "file": it opens the file named last through the Word stand-in, hands it
// to the add-in's ThisAddIn and starts it, as Word does when it loads the add-in.
using System;

namespace WINWORD
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Microsoft.Office.Interop.Word.Application application = new Microsoft.Office.Interop.Word.Application();
            object file = args[args.Length - 1], m = Type.Missing;
            application.Documents.Open(ref file, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
            new import_questions_c.ThisAddIn { Application = application }.ThisAddIn_Startup(application, EventArgs.Empty);
        }
    }
}

using System;

namespace Pdfcore.Src.App
{
    class Program
    {
        static void Main(string[] args)
        {
            KDispatcher dispatcher = new KDispatcher();
            // Ctrl+C aborts the running task instead of ending the program.
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                dispatcher.Abort();
            };
            dispatcher.Run(Console.In, Console.Out);
        }
    }
}

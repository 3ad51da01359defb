// Stand-in for the phone's screen and touch input: everything the phone program shows and reads goes through here.
using System.IO;

namespace MivoTro.Phone
{
    public static class Terminal
    {
        public static TextReader In { get; set; } = System.Console.In;
        public static TextWriter Out { get; set; } = System.Console.Out;

        public static void Say(string text)
        {
            lock (Out)
                Out.WriteLine(text);
        }

        /// <summary>Asks the person a question; null when input has ended.</summary>
        public static string Ask(string question)
        {
            lock (Out)
            {
                Out.Write(question + " ");
                Out.Flush();
            }
            return In.ReadLine();
        }
    }
}

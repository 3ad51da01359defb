// Stand-in for the phone's screen and touch input: everything the phone program shows and reads goes through here.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace MivoTro.Phone
{
    public static class Terminal
    {
        static readonly object s_inputLock = new object();
        static readonly LinkedList<string> s_answers = new LinkedList<string>();
        static int s_asking;

        public static TextReader In { get; set; } = System.Console.In;
        public static TextWriter Out { get; set; } = System.Console.Out;

        /// <summary>Whether answers read from <see cref="In"/> are written back (when input is piped, so the transcript reads well).</summary>
        public static bool Echo { get; set; }

        /// <summary>True while someone is waiting for the person to answer a question.</summary>
        public static bool IsAsking => Volatile.Read(ref s_asking) > 0;

        public static void Say(string text)
        {
            lock (Out)
                Out.WriteLine(text);
        }

        /// <summary>Asks the person a question; null when input has ended. Scripted answers (<see cref="Answer"/>) come first.</summary>
        public static string Ask(string question)
        {
            lock (Out)
            {
                Out.Write(question + " ");
                Out.Flush();
            }
            Interlocked.Increment(ref s_asking);
            try
            {
                string answer;
                bool echo;
                lock (s_answers)
                {
                    answer = s_answers.First?.Value;
                    echo = answer != null;
                    if (echo)
                        s_answers.RemoveFirst();
                }
                if (!echo)
                {
                    answer = ReadLine();
                    echo = Echo && answer != null;
                }
                if (echo)
                    Say(answer);
                else if (answer == null)
                    Say("");
                return answer;
            }
            finally
            {
                Interlocked.Decrement(ref s_asking);
            }
        }

        /// <summary>Reads the next line of input (a command or an answer); null when input has ended.</summary>
        public static string ReadLine()
        {
            lock (s_inputLock)
                return In?.ReadLine();
        }

        /// <summary>Queues answers for the next questions, taken before any input is read.</summary>
        public static void Answer(params string[] answers)
        {
            lock (s_answers)
            {
                foreach (var answer in answers)
                    s_answers.AddLast(answer ?? "");
            }
        }

        /// <summary>Removes a queued answer nobody asked for; false when it has been used.</summary>
        public static bool TakeBack(string answer)
        {
            lock (s_answers)
                return s_answers.Remove(answer);
        }

        public static void ClearAnswers()
        {
            lock (s_answers)
                s_answers.Clear();
        }
    }
}

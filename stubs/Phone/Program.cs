// Stand-in for the phone: Android's MainActivity and its device services, as a console program.
// Usage: Phone [--data <folder>]; then one command per line on standard input (see PhoneHost.Help).
using System;

namespace MivoTro.Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFolder = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    dataFolder = args[++i];
                else
                {
                    Console.Error.WriteLine("Usage: Phone [--data <folder>]");
                    return 2;
                }
            }

            Terminal.Echo = Console.IsInputRedirected;
            using (var phone = new PhoneHost())
            {
                Console.Write(phone.Start(dataFolder));
                Console.WriteLine(PhoneHost.Help);
                while (true)
                {
                    if (!Console.IsInputRedirected)
                        Console.Write("> ");
                    var command = Terminal.ReadLine();
                    if (command == null || command.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                        break;
                    if (Terminal.Echo && command.Trim().Length > 0)
                        Console.WriteLine("> " + command.Trim());
                    Console.Write(phone.Execute(command));
                }
            }
            return 0;
        }
    }
}

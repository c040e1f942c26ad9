// The start of the app on these machines: boots the stand-in phone, launches the app's launcher
// activity, then reads one command a line and prints the screen after each (see Phone.cs).
using System;
using System.IO;

namespace Phone
{
    static class Program
    {
        const string Help = "commands: tap NAME [N], type NAME TEXT, check NAME, pick NAME N, item LIST N, menu LIST N TEXT, " +
            "scroll LIST N, refresh NAME, tab N, back, answer BUTTON, choose FILE|cancel, network off|on, show, quit";

        static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var data = args.Length == 2 && args[0] == "--data" ? args[1] : Path.Combine(AppContext.BaseDirectory, "phone-data");
            Console.WriteLine(Help);
            using (var phone = Phone.Launch(Path.GetFullPath(data)))
            {
                Console.WriteLine(phone.WaitFor(s => s.StartsWith("== ") || !phone.IsRunning, 30, "the first page"));
                Console.Write(phone.Settle());
                string line;
                while (phone.IsRunning && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                        break;
                    if (line.Trim() == "")
                        continue;
                    var message = phone.Do(line);
                    if (message != "")
                        Console.WriteLine(message);
                    Console.Write(phone.Settle());
                }
                return phone.Crash == null ? 0 : 1;
            }
        }
    }
}

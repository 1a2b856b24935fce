// The phone's stand-in: starts the app, then reads one command a line from standard input.
using Host;

var phone = new Phone();
phone.Start();
Console.WriteLine(phone.Run("show"));
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == "quit")
    {
        break;
    }
    if (line.Trim().Length > 0)
    {
        Console.WriteLine(phone.Run(line));
    }
}
Environment.Exit(0);

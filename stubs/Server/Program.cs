// Stand-in for the agency's web server: `dotnet run --project stubs/Server` serves http://localhost:5080.
using AgencyServer;

var url = args.FirstOrDefault(a => a.StartsWith("http")) ?? ServerApp.DefaultUrl;
var app = ServerApp.Create(url, Console.Out);
Console.WriteLine($"Agency server stand-in listening on {url}");
app.Run();

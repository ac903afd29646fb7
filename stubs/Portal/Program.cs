// Stand-in for the eID portal, started by hand:
//   dotnet run --project stubs/Portal -- --urls http://127.0.0.1:5080
// then point the client's velsaRaOptions:Backend:BaseUrl at that address.
namespace velsaRa.Stubs.Portal;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var server = await PortalServer.StartAsync(args);
        Console.WriteLine($"Stand-in eID portal listening on {server.BaseUrl} (national ID {server.State.Seed.Person.NationalId})");
        await server.WaitForShutdownAsync();
        await server.DisposeAsync();
    }
}

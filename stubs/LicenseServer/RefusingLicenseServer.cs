// Stand-in for the product's licence server, which is not among these sources: a small HTTP server
// on this machine that refuses every request (403 Forbidden). The tests compile it in, start it and
// point the add-in at it with the PRITETOR_BI3D_LICENSE_SERVER_URL environment variable.
using System.Net;
using System.Net.Sockets;

internal sealed class RefusingLicenseServer : IDisposable
{
    private readonly HttpListener listener = new();

    public RefusingLicenseServer()
    {
        var freePortFinder = new TcpListener(IPAddress.Loopback, 0);
        freePortFinder.Start();
        int port = ((IPEndPoint)freePortFinder.LocalEndpoint).Port;
        freePortFinder.Stop();

        Url = $"http://localhost:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    public string Url { get; }
    public int RequestCount { get; private set; }

    private async Task Serve()
    {
        try
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                RequestCount++;
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.Close();
            }
        }
        catch (Exception) when (!listener.IsListening)
        {
            // Stopped.
        }
    }

    public void Dispose() => listener.Close();
}

/*
 * Runs the built client under Mono as a child process and checks its console behaviour end to end.
 * One test starts the local token and ReverseString server, waits until it is up, then feeds lines
 * and expects each one back reversed. The other points the client at a one-request listener whose
 * reply has no token and expects the client to fail before prompting.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class ClientTests
{
    /// <summary>
    /// Four levels up from bin/Debug/&lt;framework&gt;/ is the repository root, so both relative
    /// paths below resolve.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    static Process Start(string file, string path, string acsBaseAddress = null)
    {
        var info = new ProcessStartInfo(file, Path.Combine(Root, path))
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // The client reads this variable to choose its token server.
        if (acsBaseAddress != null) info.Environment["ACS_BASE_ADDRESS"] = acsBaseAddress;
        return Process.Start(info)!;
    }

    static Process StartClient(string acsBaseAddress) =>
        Start("mono", "src/bin/Debug/net48/Process_String_Client.exe", acsBaseAddress);

    [Fact]
    public void ReversesEachLineWithTheTokenFromAcs()
    {
        var stub = Start("dotnet", "stubs/bin/Debug/net10.0/Stubs.dll");
        Process client = null;
        try
        {
            // Blocks until the server reports it is listening, so the client's token request finds
            // an open port.
            while (!stub.StandardOutput.ReadLine()!.Contains("Application started")) { }
            client = StartClient("http://localhost");
            Assert.Matches("^ACS Token: .", client.StandardOutput.ReadLine());
            // The empty line must come back as an empty tail after "is ".
            foreach (var line in new[] { "hello & world", "abc", "" })
            {
                client.StandardInput.WriteLine(line);
                Assert.EndsWith($"Result for {line} is {new string(line.Reverse().ToArray())}", client.StandardOutput.ReadLine());
            }
        }
        finally { client?.Kill(); stub.Kill(); }
    }

    [Fact]
    public void StopsBeforeThePromptWhenTheReplyHasNoToken()
    {
        // Binding port 0 lets the OS choose a free port, which is then released for HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var acs = new HttpListener();
        acs.Prefixes.Add($"http://localhost:{port}/");
        acs.Start();
        // Answers a single request with a form body that has no wrap_access_token.
        _ = Task.Run(async () => (await acs.GetContextAsync()).Response.Close("wrap_error=denied"u8.ToArray(), true));
        var client = StartClient($"http://localhost:{port}");
        // A one-minute limit turns a hang into a failure instead of a stalled run.
        Assert.True(client.WaitForExit(60000));
        Assert.NotEqual(0, client.ExitCode);
        Assert.DoesNotContain("Please enter", client.StandardOutput.ReadToEnd());
        Assert.Contains("InvalidOperationException", client.StandardError.ReadToEnd());
    }
}

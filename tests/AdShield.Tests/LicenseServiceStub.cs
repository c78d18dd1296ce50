/*
 * Starts python3 with the license server script and a free port, then blocks until the server
 * prints its first line. After that it exposes the server's base URL. Through IClassFixture, xUnit
 * shares one instance across a test class and disposes it afterwards, which kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AdShield.Tests;

/// <summary>Runs stubs/license_server.py on a free loopback port for the tests of one class.</summary>
public sealed class LicenseServiceStub : IDisposable
{
    private readonly Process _process;

    public string BaseUrl { get; }

    public LicenseServiceStub()
    {
        // Walks up from the test output folder to the first ancestor that contains the stubs
        // script.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "license_server.py"))) dir = dir.Parent!;

        int port = FreePort();
        var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(dir.FullName, "stubs", "license_server.py"));
        start.ArgumentList.Add(port.ToString());
        _process = Process.Start(start)!;
        // Standard error is drained into an empty handler so its pipe buffer cannot fill and stall
        // the server.
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginErrorReadLine();
        // This blocks until the line is printed, so the constructor returns only once requests can
        // be served.
        _process.StandardOutput.ReadLine(); // printed once the server listens
        BaseUrl = $"http://127.0.0.1:{port}/adshield";
    }

    /// <summary>A loopback port that nothing listens on once this returns.</summary>
    public static int FreePort()
    {
        // Binding to port 0 makes the operating system choose an unused port, and Stop releases it
        // again.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // Kill ends the Python process, and Dispose then releases its handle.
        _process.Kill();
        _process.Dispose();
    }
}

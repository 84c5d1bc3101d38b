using System;
using System.Diagnostics;
using System.IO;

/// <summary>Runs a stand-in server of stubs/ on this machine until disposed; its first output line says where it listens.</summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    public string[] Announcement { get; }

    public StandInServer(string script, string arguments)
    {
        var root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Parts.slnx")))
            root = Path.GetDirectoryName(root);
        _process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", script) + "\" " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        Announcement = _process.StandardOutput.ReadLine()?.Split(' ') ?? throw new InvalidOperationException("stand-in server did not start");
    }

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
    }
}

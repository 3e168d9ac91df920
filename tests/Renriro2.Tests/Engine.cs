using System.Collections.Concurrent;
using System.Diagnostics;

namespace Renriro2.Tests;

/// <summary>The built Renriro2, driven as a GUI drives it: commands on stdin, lines read from stdout.</summary>
public sealed class Engine : IDisposable
{
    private readonly Process process;
    /// <summary>
    /// A background reader fills this queue, so reads can time out instead of blocking on stdout.
    /// </summary>
    private readonly BlockingCollection<string> lines = new();
    public readonly string Folder;

    public Engine(string folder = null)
    {
        Folder = folder ?? NewFolder();
        // Each engine runs with its own temporary folder as working directory, so log and book
        // files never clash between tests.
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Renriro2.dll") + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            WorkingDirectory = Folder,
        };
        process = Process.Start(start);
        // Null data marks the end of the stream and is not queued.
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "renriro2-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public Engine Send(params string[] commands)
    {
        foreach (string command in commands)
            process.StandardInput.WriteLine(command);
        // The flush makes the commands reach the engine before any read waits on its answer.
        process.StandardInput.Flush();
        return this;
    }

    /// <summary>The lines up to and with the first that starts with prefix.</summary>
    public List<string> ReadUntil(string prefix, int seconds = 60)
    {
        var read = new List<string>();
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var left = deadline - DateTime.UtcNow;
            // On timeout the exception carries every line read so far, to show where the output
            // stopped.
            if (left <= TimeSpan.Zero || !lines.TryTake(out string line, left))
                throw new TimeoutException("no '" + prefix + "' after:\n" + string.Join("\n", read));
            read.Add(line);
            if (line.StartsWith(prefix))
                return read;
        }
    }

    public string Expect(string prefix, int seconds = 60) => ReadUntil(prefix, seconds).Last();

    public bool Exited(int milliseconds) => process.WaitForExit(milliseconds);

    public void Dispose()
    {
        // The engine may already have quit by the time this runs, so errors are swallowed. It is
        // killed if it is still running after 10 s.
        try
        {
            Send("quit");
            if (!process.WaitForExit(10000))
                process.Kill();
        }
        catch (Exception) { }
    }
}

/*
 * Gives each test its own temporary copy of the sample data and the built tool. It rewrites the
 * tool's XML config to point at free local ports and can start the stub server there. Run launches
 * the tool through dotnet and returns everything it printed, and Lines reads result files relative
 * to the copy. Dispose kills the server and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

namespace L3TopologyTool.Tests;

/// <summary>
/// A temporary folder holding a copy of the built tool and of sample/, with the tool started there
/// as a user starts it (stubs/ first on PATH) and, when asked, the server stand-in on free ports.
/// </summary>
public sealed class Workspace : IDisposable
{
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    /// <summary>
    /// This is the name of the folder above the test binaries, e.g. Debug for bin/Debug/net10.0/,
    /// so the tool and stub come from the same build configuration.
    /// </summary>
    private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

    public readonly string Dir = Directory.CreateTempSubdirectory("l3tool").FullName;
    public readonly int MongoPort = FreePort();
    private readonly Process server;

    public Workspace(bool startServer = true, string password = "autotest123")
    {
        Copy(Path.Combine(Root, "sample"), Path.Combine(Dir, "sample"));
        Copy(Path.Combine(Root, "src", "bin", Configuration, "net10.0"), Path.Combine(Dir, "app"));
        int httpPort = FreePort();
        Set("BaseURL", "http://127.0.0.1:" + httpPort);
        Set("MongoDBConnection", "mongodb://127.0.0.1:" + MongoPort + "/?serverSelectionTimeoutMS=5000");
        // The config is fully set before the copy to src/App.config below, so the server gets this
        // same password.
        Set("AutoPassword", password);
        if (startServer)
        {
            // The stand-in reads its account from src/App.config in its working folder.
            Directory.CreateDirectory(Path.Combine(Dir, "src"));
            File.Copy(Path.Combine(Dir, "app", "L3TopologyTool.dll.config"), Path.Combine(Dir, "src", "App.config"));
            string stub = Path.Combine(Root, "stubs", "ServerStub", "bin", Configuration, "net10.0", "ServerStub.dll");
            server = Start(Dir, stub, Path.Combine(Dir, "sample", "network.json"), httpPort.ToString(), MongoPort.ToString());
            // Blocks until the server writes its first line, so no test runs before it is up.
            server.StandardOutput.ReadLine();
        }
    }

    /// <summary>Sets an AppSettings value in the copied tool's config.</summary>
    public void Set(string key, string value)
    {
        string path = Path.Combine(Dir, "app", "L3TopologyTool.dll.config");
        XDocument config = XDocument.Load(path);
        // Single throws if the key is missing or appears more than once.
        config.Descendants("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
        config.Save(path);
    }

    /// <summary>Runs the tool with no input and returns all it printed.</summary>
    public string Run(params string[] args)
    {
        using Process tool = Start(Dir, new[] { Path.Combine(Dir, "app", "L3TopologyTool.dll") }.Concat(args).ToArray());
        // The tool gets no input. Stderr is read asynchronously while stdout is read to the end,
        // so neither full pipe can stall the process, and errors are appended after the output.
        tool.StandardInput.Close();
        Task<string> errors = tool.StandardError.ReadToEndAsync();
        string output = tool.StandardOutput.ReadToEnd();
        tool.WaitForExit();
        return output + errors.Result;
    }

    public string[] Lines(string path) => File.ReadAllLines(Path.Combine(Dir, path));

    public void Dispose()
    {
        // server is null when none was started; Kill(true) also ends its child processes.
        server?.Kill(true);
        Directory.Delete(Dir, true);
    }

    private static Process Start(string workingDirectory, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workingDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // stubs/ comes before the inherited PATH, so programs the tool starts by name are found
        // there first.
        info.Environment["PATH"] = Path.Combine(Root, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        return Process.Start(info);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRoot(string dir) =>
        File.Exists(Path.Combine(dir, "src", "L3TopologyTool.cs")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)));

    private static void Copy(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}

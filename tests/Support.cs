extern alias standin;
using System;
using System.IO;
using System.Net;
using BraneVio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Serves a scene from the Nexus stand-in and connects the ViconManager to it.
/// </summary>
static class Nexus
{
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    private static standin::Nexus.NexusServer server;

    /// <summary>
    /// Puts the vsk/ files beside the test host, where the ViconManager looks for them.
    /// </summary>
    static Nexus()
    {
        string vsk = Path.Combine(System.Windows.Forms.Application.StartupPath, "vsk");
        Directory.CreateDirectory(vsk);
        foreach (string f in Directory.GetFiles(Path.Combine(Bin, "vsk"))) File.Copy(f, Path.Combine(vsk, Path.GetFileName(f)), true);
    }

    /// <summary>
    /// Connects to a stand-in serving sceneText (null: the sample scene).
    /// </summary>
    public static void Connect(string sceneText = null)
    {
        string path = Path.Combine(Bin, "sample.scene");
        if (sceneText != null) File.WriteAllText(path = Path.GetTempFileName(), sceneText);
        server = new standin::Nexus.NexusServer(path);
        ViconManager.IP = IPAddress.Loopback;
        ViconManager.Port = server.Start(0);
        Assert.True(ViconManager.Connect());
    }

    /// <summary>
    /// A local port on which nothing listens.
    /// </summary>
    public static int ClosedPort()
    {
        System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Stops the stand-in as a server that goes away does, leaving the ViconManager as it is.
    /// </summary>
    public static void Drop()
    {
        server.Stop();
    }

    public static void Disconnect()
    {
        ViconManager.AutoPollingEnabled = false;
        ViconManager.Disconnect();
        server.Stop();
    }
}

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
    public static readonly string Bin = Path.GetDirectoryName(typeof(Nexus).Assembly.Location);
    private static standin::Nexus.NexusServer server;

    /// <summary>
    /// Connects to a stand-in serving sceneText (null: the sample scene) and binds the vsk/ files beside
    /// the tests, which the test host's start folder does not hold.
    /// </summary>
    public static void Connect(string sceneText = null)
    {
        string path = Path.Combine(Bin, "sample.scene");
        if (sceneText != null) File.WriteAllText(path = Path.GetTempFileName(), sceneText);
        server = new standin::Nexus.NexusServer(path);
        ViconManager.IP = IPAddress.Loopback;
        ViconManager.Port = server.Start(0);
        Assert.True(ViconManager.Connect());
        foreach (ViconSubject s in ViconManager.Subjects)
        {
            FileInfo vsk = new FileInfo(Path.Combine(Bin, "vsk", s.Name + ".vsk"));
            if (vsk.Exists) new ViconSkeletonDefinition(vsk).BindSubject(s);
        }
    }

    public static void Disconnect()
    {
        ViconManager.AutoPollingEnabled = false;
        ViconManager.Disconnect();
        server.Stop();
    }
}

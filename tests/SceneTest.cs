using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program afresh: the example's scene, its frames and its typed commands.
public abstract class SceneTest : IDisposable
{
    static readonly string shared = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("PHOTON_ROOMS_DIR", Path.Combine(shared, "rooms"));
        Environment.SetEnvironmentVariable("STEAM_LOBBIES_DIR", Path.Combine(shared, "lobbies"));
        Environment.SetEnvironmentVariable("STEAM_PERSONA_NAME", "Tester");
        Environment.SetEnvironmentVariable("STEAM_AVATAR", null);
        Engine.Reset();
        Console.SetOut(log);
        Example.Build();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
    }

    // Typed commands, one a line, as a user gives them to the example.
    protected static void Do(string commands) => Example.Run(new StringReader(commands));
    protected static GameObject Find(string path) => Example.Find(path);
    protected static T Get<T>(string path) => Find(path).GetComponent<T>();
    protected static object Show(string path, string component, string member) =>
        Example.Member(Array.Find(Find(path).GetComponents<Component>(), c => c.GetType().Name == component), member);

    // Start, Create, Host, then Start again to play: the local player is "Player[connId=0]".
    protected static GameObject Host()
    {
        Do("frames 2\nclick StartButton\nclick CreateButton\nclick HostButton\nframes 3\nclick StartButton\nframes 1");
        return Find("Player[connId=0]");
    }
    protected const string Body = "Player[connId=0]/Body";
}

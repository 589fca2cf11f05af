/*
 * Hosts a game, adds players with join, and checks the infection round: who gets tagged, the body
 * materials that show it, the infected overlay, and the infected grapple that pulls others.
 * Players are found as Player[connId=n], with 0 the host's local player, and the helpers read
 * ObjectStatus.tagged and the body's material name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class TagTests : SceneTest
{
    static ObjectStatus Status(int id) => Get<ObjectStatus>($"Player[connId={id}]");
    static string Mat(int id) => Get<SkinnedMeshRenderer>($"Player[connId={id}]/Body").sharedMaterial.name;
    static bool Tagged(int id) => Status(id).tagged;

    [Fact]
    public void TwoPlayersStartTheGameAfterOneSecondWithOneInfected()
    {
        Host();
        Do("frames 60");
        Assert.False(Tagged(0));
        Do("join");
        int n = 0;
        // Counts frames after the second player joins until someone is tagged, capped at 60; 50 to
        // 52 frames is the one-second start.
        for (; n < 60 && !Tagged(0) && !Tagged(1); n++) Do("frames 1");
        Assert.InRange(n, 50, 52);
        var infected = new[] { 0, 1 }.Where(Tagged).ToList();
        Assert.Equal("Infected", Mat(Assert.Single(infected)));
        Assert.DoesNotContain("Command Tag.", log.ToString());
        bool local = Tagged(0);
        Do("frames 1");
        // The overlay text and the red vignette follow whether player 0, the host's own player, is
        // the one infected.
        Assert.Equal(local, Find("InfectedText").activeSelf);
        Get<PostProcessVolume>("PostProcessVolume").profile.TryGetSettings(out Vignette v);
        Assert.Equal(local, v.color.value.Equals(new Color(0.8f, 0, 0, 1)));
    }

    [Fact]
    public void InfectedLocalPlayerInfectsOnTouchAndAllInfectedStartsANewRound()
    {
        Host();
        Do("join\nframes 60");
        Status(0).tagged = true;
        Status(1).tagged = false;
        // With tags set by hand, placing the bodies 1.5 apart lets the infected one touch the
        // other; everyone infected starts a new round that clears all tags, and 155 frames later
        // exactly one player is picked again.
        Do("frames 1\nput Player[connId=0]/Body 0 1 0\nput Player[connId=1]/Body 0 1 1.5\nframes 2");
        Assert.False(Tagged(0) || Tagged(1));
        Assert.StartsWith("Default", Mat(0));
        Assert.StartsWith("Default", Mat(1));
        Do("frames 155");
        Assert.Single(new[] { 0, 1 }, Tagged);
    }

    [Fact]
    public void InfectedPlayerPullsAnUninfectedOneAndLocksOutTheirGrapples()
    {
        Host();
        Do("join\nframes 1");
        Status(0).tagged = true;
        Do("frames 2");
        // An uninfected player in front of an infected one gets the Highlight material.
        Assert.Equal("Highlight", Mat(1));
        Do("press F\nframes 1\nrelease F");
        var victim = Get<InfectedGrapple>("Player[connId=1]/Body");
        var rope = Get<LineRenderer>("Player[connId=0]/Body/Camera/weaponHolder/InfectedRope");
        Assert.True(rope.enabled);
        // The rope's far end sits on the victim and the victim's grapple lock is set at once; a
        // frame later the victim moves toward lower z.
        Assert.Equal(Find("Player[connId=1]/Body").transform.position.z, rope.GetPosition(1).z, 1);
        Assert.True(victim.grappleDisabledDelay);
        Do("frames 1");
        Assert.True(Get<Rigidbody>("Player[connId=1]/Body").linearVelocity.z < 0);
        Do("frames 18");
        Assert.True(rope.enabled);
        // The rope still shows 19 frames in and is gone by 31.
        Do("frames 12");
        Assert.False(rope.enabled);
        Do("mouse 400 0\nframes 2");
        // Turning 400 mouse units away clears the highlight.
        Assert.Equal("Default", Mat(1));
    }

    [Fact]
    public void InfectedGrappleRefusesWhenNotInfectedOrAtAnInfectedTarget()
    {
        // Used twice: moves player 1 far off for a frame, then to z 8 in front of the host, and
        // presses F once.
        const string away = "put Player[connId=1]/Body -30 1 0\nframes 1\nput Player[connId=1]/Body 0 1 8\npress F\nframes 1\nrelease F\n";
        Host();
        Do("join\njoin\nput Player[connId=2]/Body 30 1 0\n" + away + "frames 1");
        var victim = Get<InfectedGrapple>("Player[connId=1]/Body");
        Assert.False(victim.grappleDisabledDelay);
        Assert.Equal("Default", Mat(1));
        Status(0).tagged = true;
        Status(1).tagged = true;
        Do(away);
        // With both infected, the target keeps the Infected material and is neither locked out nor
        // roped.
        Assert.Equal("Infected", Mat(1));
        Assert.False(victim.grappleDisabledDelay);
        Assert.False(Get<LineRenderer>("Player[connId=0]/Body/Camera/weaponHolder/InfectedRope").enabled);
    }
}

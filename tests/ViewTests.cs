/*
 * Checks what is shown on screen: the FPS text, which refreshes on a half-second timer, and how
 * local and remote player copies differ in camera, audio and view-model motion. The frame counts
 * assume 50 frames a second, as the 50 FPS text shows.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class ViewTests : SceneTest
{
    [Fact]
    public void FpsTextShowsTheRateEveryHalfSecond()
    {
        var text = Get<TextMeshProUGUI>("FPSText");
        Do("frames 24");
        // A half second is 25 frames, so nothing shows after 24 and the rate shows by 26; clearing
        // it then proves the next update waits until frame 50.
        Assert.Equal("", text.text ?? "");
        Do("frames 2");
        Assert.Equal("50 FPS", text.text);
        text.text = "";
        Do("frames 23");
        Assert.Equal("", text.text);
        Do("frames 3");
        Assert.Equal("50 FPS", text.text);
    }

    [Fact]
    public void FpsCounterWithoutTextLogsAndTurnsOff()
    {
        var fps = Get<FPSCounter>("FPSText");
        fps.fpsText = null;
        Do("frames 2");
        Assert.Contains("FPS Counter: No TextMeshPro component assigned!", log.ToString());
        Assert.False(fps.enabled);
    }

    [Fact]
    public void RemoteCopiesAreMutedAndTheViewModelMoves()
    {
        Host();
        Do("join\nframes 1");
        const string remote = "Player[connId=1]";
        // The remote copy's camera and listener are off and it has no prediction point, while the
        // local copy keeps them.
        Assert.False(Get<Camera>(remote + "/Body/Camera").enabled);
        Assert.False(Get<AudioListener>(remote + "/Body/Camera").enabled);
        Assert.Null(Find(remote).transform.Find("PredictionPoint"));
        Assert.True(Get<AudioListener>(Body + "/Camera").enabled);
        Assert.NotNull(Find("Player[connId=0]").transform.Find("PredictionPoint"));
        var gun = Find(Body + "/Camera/weaponHolder/GrappleGun").transform;
        var camera = Find(Body + "/Camera").transform;
        Do("frames 100");
        Assert.True(gun.localPosition.y > -0.3f + 0.0001f);
        Do("mouse 30 0\nframes 1");
        float lag = Vector3.Distance(gun.forward, camera.forward);
        // A 30-unit turn leaves the gun pointing behind the camera by more than 0.05, and 30
        // frames later the gap is under a tenth of that.
        Assert.True(lag > 0.05f);
        Do("frames 30");
        Assert.True(Vector3.Distance(gun.forward, camera.forward) < lag / 10);
        Do($"put {Body}/Camera/FastParticles 9 9 9\nframes 1");
        // FastParticles is put back 3 units in front of the camera one frame after being moved.
        Assert.Equal(new Vector3(0, 0, 3), Find(Body + "/Camera/FastParticles").transform.localPosition);
        Do($"put {remote}/Body/RightArm/RightForeArm/RightHand 5 6 7\nframes 1");
        var target = Find(remote + "/Body/RightArm/RightForeArm/RightHand/RightHandTarget").transform;
        // The remote hand target follows its hand's position, and after the hand is turned its
        // rotation settles within one frame and then holds.
        Assert.Equal(new Vector3(5, 6, 7), target.position);
        target.parent.rotation = Quaternion.Euler(30, 0, 0);
        Do("frames 1");
        var grip = target.rotation;
        Do("frames 1");
        Assert.Equal(grip, target.rotation);
    }
}

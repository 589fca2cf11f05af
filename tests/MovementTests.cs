/*
 * Hosts a game, lets the player body settle, then drives keys, mouse moves and placements through
 * Do scripts and checks the body's Rigidbody and its movement and wallRunning components. Places
 * such as x 4.5 and 7.5 for walls, x 20 for a surface that throws the body back up and x -20 for a
 * ramp come from the test scene, as the assertions on them show.
 */
using UnityEngine;
using Xunit;

public class MovementTests : SceneTest
{
    Rigidbody rb;
    movement move;

    /// <summary>
    /// Five frames after hosting let the body spawn and settle before its components are cached for
    /// the test.
    /// </summary>
    void Play()
    {
        Host();
        Do("frames 5");
        rb = Get<Rigidbody>(Body);
        move = Get<movement>(Body);
    }

    /// <summary>
    /// Places the body 4 units up at the given x with a downward speed, then runs ten frames so it
    /// has landed before the caller checks the landing effects.
    /// </summary>
    void Drop(float x, float speed)
    {
        Do($"put {Body} {x} 4 0");
        rb.linearVelocity = new Vector3(0, -speed, 0);
        Do("frames 10");
    }

    [Fact]
    public void WalkSprintCrouchAndTurnByTheSensitivity()
    {
        Play();
        Assert.Equal(LayerMask.NameToLayer("Weapon"), Find(Body + "/Camera/weaponHolder/GrappleGun/GunTip").layer);
        Assert.False(Get<MeshRenderer>(Body + "/EyeLeft").enabled);
        Do("press W\nframes 50");
        // Fifty frames of walking cover about 10 units.
        Assert.InRange(rb.position.z, 9.8f, 10.2f);
        Assert.True(move.walkingSound.isPlaying);
        Do("press LeftControl\nframes 50");
        // LeftControl makes the next 50 frames cover about 24 more units, faster than walking,
        // while LeftShift halves the body's height.
        Assert.InRange(rb.position.z, 34f, 35.5f);
        Do("release W\nrelease LeftControl\npress LeftShift\nframes 1");
        Assert.Equal(0.5f, rb.transform.localScale.y);
        Do("release LeftShift\nmouse 30 0\nframes 1\nslide SensitivitySlider 20\nmouse 10 0\nframes 1");
        // The two mouse moves must add up to a 50 degree yaw, so the slider changes how far the
        // second move turns.
        Assert.Equal(50f, rb.transform.rotation.eulerAngles.y, 2);
    }

    [Fact]
    public void PitchIsClampedAtNinetyAndSpeedAtHundred()
    {
        Play();
        Do("mouse 0 -500\nframes 2");
        // A forward y of -1 means looking straight down, so pitch stops at 90 degrees however far
        // the mouse goes, and the opposite move looks straight up.
        Assert.Equal(-1f, Find(Body + "/Camera").transform.forward.y, 3);
        Do("mouse 0 1000\nframes 2");
        Assert.Equal(1f, Find(Body + "/Camera").transform.forward.y, 3);
        Do($"put {Body} 0 50 0");
        rb.linearVelocity = new Vector3(300, 0, 0);
        Do("frames 1");
        // A speed of 300 set in the air is cut to 100 within one frame.
        Assert.InRange(rb.linearVelocity.magnitude, 99f, 100.01f);
    }

    [Fact]
    public void SpaceJumpsOncePerLanding()
    {
        Play();
        Do("press Space\nframes 3");
        Assert.InRange(rb.linearVelocity.y, 7f, 9.5f);
        Do("frames 37");
        // Space is still held, so a rising speed above 2 at frame 40 shows a second jump after
        // landing.
        Assert.True(rb.linearVelocity.y > 2);
    }

    [Fact]
    public void LandingEffectsAndBouncesFollowImpactSpeed()
    {
        Play();
        Drop(0, 20);
        // A 20-unit drop plays the landing sound and particles without the crunch, a 50-unit drop
        // adds the crunch, and at x 20 the body comes back up at 23 to 28.
        Assert.True(move.landingSound.isPlaying && move.landingParticles.isPlaying);
        Assert.False(move.bonesCrunchingSound.isPlaying);
        Drop(0, 50);
        Assert.True(move.bonesCrunchingSound.isPlaying);
        Drop(20, 20);
        Assert.InRange(rb.linearVelocity.y, 23f, 28f);
    }

    [Fact]
    public void SlideHasACooldownAndLeftShiftSlidesDownARamp()
    {
        Play();
        Do("press LeftShift\npress W\nframes 2");
        Assert.InRange(rb.linearVelocity.z, 35f, 40f);
        float speed = rb.linearVelocity.z;
        Do("release W\nframes 3\npress W\nframes 2");
        // Sliding again three frames later gives less speed, while twenty frames later a new slide
        // goes past 40, so the cooldown ends in between.
        Assert.True(rb.linearVelocity.z < speed);
        Do("release W\nframes 20\npress W\nframes 2");
        Assert.True(rb.linearVelocity.z > 40);
        Do($"release W\nput {Body} -20 5 0");
        rb.linearVelocity = Vector3.zero;
        Do("frames 40");
        // Show reads rampSliding by name from the movement component.
        Assert.True((bool)Show(Body, "movement", "rampSliding"));
        Assert.True(rb.linearVelocity.z < -2);
    }

    [Fact]
    public void WallRunTiltsTowardTheWallAndEasesBackOnLeaving()
    {
        Play();
        var camera = Get<Camera>(Body + "/Camera");
        Do($"put {Body} 4.5 5 0\npress W\nframes 50");
        Assert.True(move.wallRunning && Get<wallRunning>(Body).wallRight);
        // The run holds the height near 5, the camera rolls 15 degrees toward the wall and the
        // field of view widens to 65.
        Assert.Equal(5f, rb.position.y, 1);
        Assert.Equal(15f, camera.transform.rotation.eulerAngles.z, 0);
        Assert.Equal(65f, camera.fieldOfView, 0);
        Do("release W\nframes 1");
        Assert.True(Get<wallRunning>(Body).exitingWall);
        Do("frames 80");
        // Eighty frames after leaving, roll and field of view are back at 0 and 60.
        Assert.Equal(0f, camera.transform.rotation.eulerAngles.z, 2);
        Assert.Equal(60f, camera.fieldOfView, 1);
        float z = rb.position.z;
        rb.linearVelocity = Vector3.zero;
        Do("press W\nframes 50");
        // Walking again covers the same 10 units in 50 frames as at the start, so the wall run
        // leaves walking speed unchanged.
        Assert.InRange(rb.position.z - z, 9.8f, 10.2f);
    }

    [Fact]
    public void WallRunNeedsAirAndForwardAndTiltsLeftForALeftWall()
    {
        Play();
        // On the ground at height 1 a wall beside the body starts no run, and neither does hanging
        // in the air without W.
        Do($"put {Body} 4.5 1 0\npress W\nframes 5");
        Assert.False(move.wallRunning);
        Do($"release W\nput {Body} 7.5 5 0\nframes 5");
        Assert.False(move.wallRunning);
        Do("press W\nframes 50");
        Assert.True(Get<wallRunning>(Body).wallLeft);
        // eulerAngles run from 0 to 360, so the -15 degree tilt for a left wall reads as 345.
        Assert.Equal(345f, Get<Camera>(Body + "/Camera").transform.rotation.eulerAngles.z, 0);
    }
}

/*
 * Checks both grapple tools by feeding scripted input to a hosted scene. Left click fires
 * GrappleGun's direct pull, right click hangs the body from a swingGrapple SpringJoint, and both
 * draw through the same rope LineRenderer. Each test must call Play first: it hosts, runs five
 * frames and caches the gun, swing and rope components that the checks read. Aim then turns the
 * view onto a target, which the firing steps need.
 */
using UnityEngine;
using Xunit;

public class GrappleTests : SceneTest
{
    const string Holder = Body + "/Camera/weaponHolder/";
    GrappleGun gun;
    swingGrapple swing;
    LineRenderer rope;

    void Play()
    {
        Host();
        Do("frames 5");
        gun = Get<GrappleGun>(Holder + "GrappleGun");
        swing = Get<swingGrapple>(Body);
        rope = Get<LineRenderer>(Holder + "Rope");
    }

    /// <summary>
    /// The marker under the "Player[connId=0]" object. It is inactive until the view rests on
    /// something that can be grappled.
    /// </summary>
    static Transform Point => Find("Player[connId=0]/PredictionPoint").transform;

    // Looks up at the target 40 ahead and 30 high.
    static void Aim() => Do("mouse 0 36\nframes 2");

    [Fact]
    public void AimShowsThePointAndLeftClickFlingsOnARopeUntilRelease()
    {
        Play();
        Assert.False(Point.gameObject.activeSelf);
        Aim();
        Assert.True(Point.gameObject.activeSelf);
        Assert.Equal(37f, Point.position.z, 2);
        Do("press Mouse0\nframes 2");
        // The speed is measured toward the grapple point from (0, 1, 0). It must be 95 to 100
        // along that line, and the direction cosine must be at least 0.99, which allows about 8
        // degrees off.
        Vector3 toPoint = (gun.grapplePoint - new Vector3(0, 1, 0)).normalized, v = Get<Rigidbody>(Body).linearVelocity;
        Assert.InRange(Vector3.Dot(v, toPoint), 95f, 100f);
        Assert.InRange(Vector3.Dot(v.normalized, toPoint), 0.99f, 1f);
        Assert.True(rope.enabled);
        // There are 21 points, indices 0 to 20. Index 0 is pinned at the gun tip, and
        // RopeWaveDiesDownAsItsSpringSettles relies on these same indices.
        Assert.Equal(21, rope.positionCount);
        Assert.Equal(Find(Holder + "GrappleGun/GunTip").transform.position, rope.GetPosition(0));
        Assert.False(Get<Animator>(Body).enabled);
        Assert.NotEqual(Quaternion.identity, Find(Body + "/RightArm").transform.rotation);
        Do("release Mouse0\nframes 1");
        Assert.False(gun.isGrappling);
        Assert.False(rope.enabled);
    }

    [Fact]
    public void DirectGrappleRefusesRefiringWithinCooldownAndLetsGoAfterHalfASecond()
    {
        Play();
        Aim();
        // Firing, releasing and pressing again one frame later must be refused. The prediction
        // point stays shown, so the refusal is not for lack of a target.
        Do("press Mouse0\nframes 1\nrelease Mouse0\nframes 1\npress Mouse0\nframes 1");
        Assert.False(gun.isGrappling);
        Assert.True(Point.gameObject.activeSelf);
        // A press 17 frames after release is accepted. The grapple still holds 20 frames later but
        // has ended 6 frames after that, which brackets the half-second hold the test name gives.
        Do("release Mouse0\nframes 17\npress Mouse0\nframes 20");
        Assert.True(gun.isGrappling);
        Do("frames 6");
        Assert.False(gun.isGrappling);
    }

    [Fact]
    public void NothingFiresWithoutATargetOrWhilePausedAndPlayersAreTargets()
    {
        Play();
        Do("press Mouse0\nframes 1\nrelease Mouse0");
        Assert.False(gun.isGrappling);
        Aim();
        Do("press Escape\nframes 1\npress Mouse0\nframes 1\nrelease Mouse0");
        Assert.False(gun.isGrappling);
        // Starting, turning the view back down by 36 and adding a second player puts the point on
        // that player, at (0, 1, 7).
        Do("click StartButton\nmouse 0 -36\njoin\nframes 2");
        Assert.True(Point.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 1, 7), Point.position);
    }

    [Fact]
    public void RightClickSwingsOnASpringRopeUntilRightRelease()
    {
        Play();
        Aim();
        Do("press Mouse1\nframes 1");
        var joint = Get<SpringJoint>(Body);
        Assert.True(swing.isGrappling);
        Assert.Equal(37f, swing.grapplePoint.z, 2);
        // The stub's SpringJoint.Pull treats connectedAnchor as a world point, so it must equal
        // the grapple point for the rope to pull toward the target.
        Assert.Equal(swing.grapplePoint, joint.connectedAnchor);
        Do("frames 1");
        Assert.Equal(GrapplingRope.GrappleMode.Swinging, Get<GrapplingRope>(Holder + "Rope").currentMode);
        Assert.True(rope.enabled);
        Assert.Equal(swing.gunTip.position, rope.GetPosition(0));
        float start = Vector3.Distance(Find(Body).transform.position, swing.grapplePoint);
        Do("frames 30");
        // After 30 frames the spring must have drawn the body more than 2 units closer to the
        // point.
        Assert.True(Vector3.Distance(Find(Body).transform.position, swing.grapplePoint) < start - 2);
        Do("release Mouse1\nframes 1");
        Assert.Null(Get<SpringJoint>(Body));
        Assert.False(swing.isGrappling);
        Assert.False(rope.enabled);
    }

    [Fact]
    public void SwingMissDoesNothingAndLeftClickEndsASwing()
    {
        Play();
        Do("press Mouse1\nframes 1\nrelease Mouse1");
        Assert.False(swing.isGrappling);
        Assert.Null(Get<SpringJoint>(Body));
        Aim();
        Do("press Mouse1\nframes 1\npress Mouse0\nframes 1");
        Assert.False(swing.isGrappling);
        Assert.Null(Get<SpringJoint>(Body));
    }

    [Fact]
    public void RopeWaveDiesDownAsItsSpringSettles()
    {
        Play();
        Aim();
        Do("press Mouse1\nframes 4");
        // Index 5 of 21 points is a quarter of the way along the rope (5 / 20 = 0.25). The wave is
        // how far that point sits from the straight line's quarter point.
        float Wave() => Vector3.Distance(rope.GetPosition(5), Vector3.Lerp(rope.GetPosition(0), rope.GetPosition(20), 0.25f));
        Assert.True(Wave() > 0.05f);
        Do("frames 100");
        Assert.True(Wave() < 0.01f);
    }
}

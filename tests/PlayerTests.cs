/*
 * Checks features of the hosted player. The colour fields are seeded from the random spawn colour,
 * typed values recolour the body and highlight, and bad input or changes while infected are
 * refused. It also covers music volume and pitch, name tags, and the avatar texture: one loaded
 * from a file named by an environment variable, and the error logged when none loads. Text, Paint
 * and Highlight read an input field's text, the body's shared material colour and
 * InfectedGrapple's highlight colour.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
    static string Text(string field) => Get<TMP_InputField>(field).text;
    static Color Paint() => Get<SkinnedMeshRenderer>(SceneTest.Body).sharedMaterial.color;
    static Color Highlight() => Get<InfectedGrapple>(SceneTest.Body).highlightMaterial.color;

    [Fact]
    public void SpawnShowsTheRandomColourAndTypedValuesRecolour()
    {
        Host();
        Do("frames 50");
        var c = Get<PlayerColor>(SceneTest.Body).randomColor;
        // Fields show each channel as a rounded percentage; for example, r = 0.437 shows "44".
        Assert.Equal(Mathf.RoundToInt(c.r * 100).ToString(), Text("ColorR"));
        Assert.Equal(Mathf.RoundToInt(c.b * 100).ToString(), Text("ColorB"));
        Do("type ColorR 100\ntype ColorG 0\ntype ColorB 50\nframes 2");
        // Typed percentages 100, 0 and 50 become the channels 1, 0 and 0.5.
        Assert.Equal(new Color(1, 0, 0.5f), Paint());
        Assert.Equal(new Color(1, 0, 0.5f), Highlight());
    }

    [Fact]
    public void ColourOutOfRangeOrNotANumberOrWhileInfectedIsIgnored()
    {
        Host();
        Do("frames 50\ntype ColorR 20\ntype ColorG 40\ntype ColorB 60\nframes 2");
        var set = new Color(0.2f, 0.4f, 0.6f);
        // The three cases are 101 (above range), -1 (below range) and x (not a number). After each
        // one the good values are typed back, so every case starts from (0.2, 0.4, 0.6).
        foreach (var bad in new[] { "ColorR 101", "ColorG -1", "ColorB x" })
        {
            Do("type " + bad + "\nframes 2");
            Assert.Equal(set, Paint());
            Do("type ColorR 20\ntype ColorG 40\ntype ColorB 60");
        }
        Do("join\nframes 1");
        // Marks the host player infected by setting the flag directly rather than through play.
        Get<ObjectStatus>("Player[connId=0]").tagged = true;
        Do("frames 1\ntype ColorR 0\nframes 2");
        Assert.Equal("Infected", Get<SkinnedMeshRenderer>(SceneTest.Body).sharedMaterial.name);
        // While infected, the body switches to the green Infected material and ignores the typed
        // 0. The highlight keeps the last accepted colour.
        Assert.Equal(new Color(0.2f, 0.8f, 0.2f), Paint());
        Assert.Equal(set, Highlight());
    }

    [Fact]
    public void MusicPlaysAndFollowsTheSlider()
    {
        Host();
        var music = Get<movement>(SceneTest.Body).music;
        Assert.True(music.isPlaying);
        Do("slide MusicSlider 0.75\nframes 1");
        Assert.Equal(0.75f, music.volume);
        Assert.Equal("75", Get<TextMeshProUGUI>("VolumeText").text);
        Get<movement>(SceneTest.Body).slowMusic(0.5f);
        Assert.Equal(0.5f, music.pitch);
    }

    [Fact]
    public void NameTagShowsThePersonaAndRemoteTagsFaceTheCamera()
    {
        Host();
        Assert.Equal("Tester", Get<TextMeshPro>(SceneTest.Body + "/NameTag").text);
        Do("join\nput Player[connId=1]/Body 8 1 8\nframes 1");
        var tag = Find("Player[connId=1]/Body/NameTag").transform;
        var away = tag.position - Find(SceneTest.Body + "/Camera").transform.position;
        away.y = 0;
        // The remote tag turns only about the vertical axis. It faces along the flattened
        // camera-to-tag direction and keeps world up, each within 0.01.
        Assert.True(Vector3.Distance(away.normalized, tag.forward) < 0.01f);
        Assert.True(Vector3.Distance(Vector3.up, tag.up) < 0.01f);
    }

    [Fact]
    public void ProfilePictureIsLoadedRightWayUp()
    {
        string file = Path.GetTempFileName();
        // The header is a binary PPM for a 2 by 2 image with 8-bit channels, followed by the pixel
        // bytes in file order, top row first.
        var head = System.Text.Encoding.ASCII.GetBytes("P6 2 2 255\n");
        byte[] rgb = { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255 };
        File.WriteAllBytes(file, [.. head, .. rgb]);
        Environment.SetEnvironmentVariable("STEAM_AVATAR", file);
        Host();
        var tex = (Texture2D)Get<MeshRenderer>(SceneTest.Body + "/Avatar").material.mainTexture;
        // The file can go once Host has built the texture, because the checks read only the
        // texture.
        File.Delete(file);
        var pixels = tex.GetPixels();
        // Texture2D.GetPixels lists rows from the bottom up. The file's first row therefore comes
        // back at indices 2 and 3, and its second row at 0 and 1.
        Assert.Equal(new Color(1, 0, 0), pixels[2]);
        Assert.Equal(new Color(0, 0, 1), pixels[0]);
        Assert.Equal(Color.white, pixels[1]);
    }

    [Fact]
    public void NoAvatarLogsTheError()
    {
        Host();
        // When hosting loads no avatar, this message is logged and the avatar material keeps a
        // null texture.
        Assert.Contains("Avatar size is invalid or not retrieved.", log.ToString());
        Assert.Null(Get<MeshRenderer>(SceneTest.Body + "/Avatar").material.mainTexture);
    }
}

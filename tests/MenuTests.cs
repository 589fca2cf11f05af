/*
 * Walks the menus with scripted clicks and key presses. It covers the Start, Join and Create
 * choice screens, hosting that resumes play, and Escape pausing behind a menu camera. It also
 * covers the settings panel, which can open only while connected, and quitting. Show reads a field
 * from a scene object, here the isPaused flag of MainMenu's mainMenu.
 */
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
    [Fact]
    public void StartOfflineOpensTheHostJoinChoiceAndHostingResumesPlay()
    {
        Do("frames 2\nclick StartButton\nclick JoinButton");
        Assert.True(Find("LobbiesButton").activeSelf);
        Assert.False(Find("HostButton").activeSelf);
        Do("click CreateButton");
        Assert.True(Find("HostButton").activeSelf);
        Assert.False(Find("LobbiesButton").activeSelf);
        Host();
        Assert.False((bool)Show("MainMenu", "mainMenu", "isPaused"));
        Assert.False(Get<Canvas>("MainMenuCanvas").enabled);
        Assert.True(Get<Canvas>("PlayerUI").enabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Get<Camera>(Body + "/Camera").enabled);
    }

    [Fact]
    public void SettingsButtonOnlyWhileConnectedAndExitButtonMovesWithIt()
    {
        Do("frames 2");
        Assert.False(Find("SettingsButton").activeSelf);
        Assert.Equal(-12.57f, Find("QuitButton").transform.localPosition.y, 3);
        Host();
        Do("press Escape\nframes 1\nclick SettingsButton");
        // Once SettingsButton appears, QuitButton drops from -12.57 to -78.1, a shift of 65.53 in
        // local y.
        Assert.Equal(-78.1f, Find("QuitButton").transform.localPosition.y, 3);
        Assert.True(Get<Canvas>("SettingsUI").enabled);
        Assert.False(Get<Canvas>("MainMenuCanvas").enabled);
        Do("click BackButton");
        Assert.False(Get<Canvas>("SettingsUI").enabled);
        Assert.True(Get<Canvas>("MainMenuCanvas").enabled);
    }

    [Fact]
    public void EscapePausesAndLiftsTheMenuCameraFromTwoToTwentyTwoAbovePlayer()
    {
        Host();
        Do("frames 5\npress Escape\nframes 1");
        Vector3 player = Find(Body + "/Camera").transform.position, menu = Find("MenuCamera").transform.position;
        Assert.True((bool)Show("MainMenu", "mainMenu", "isPaused"));
        Assert.True(Get<Canvas>("MainMenuCanvas").enabled);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Get<Camera>("MenuCamera").enabled);
        Assert.False(Get<Camera>(Body + "/Camera").enabled);
        Assert.InRange(menu.y - player.y, 2f, 2.5f);
        // While paused, holding W for 60 frames leaves the player camera where it was. The menu
        // camera rises from 2–2.5 above it to 22 above and lines up with its z.
        Do("press W\nframes 60");
        Assert.Equal(player, Find(Body + "/Camera").transform.position);
        Assert.Equal(player.y + 22, Find("MenuCamera").transform.position.y, 2);
        Assert.Equal(player.z, Find("MenuCamera").transform.position.z, 2);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Do("frames 2\nclick QuitButton\nframes 5");
        Assert.True(Application.isQuitting);
        // frameCount stays at 2 although five more frames were asked for, so no frame runs after
        // the quit click.
        Assert.Equal(2, Time.frameCount);
    }
}

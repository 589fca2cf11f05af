using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
    [Fact]
    public void StartOfflineOpensTheHostJoinChoiceAndHostingResumesPlay()
    {
        Do("frames 2\nclick StartButton\nclick CreateButton");
        Assert.True(Find("HostButton").activeSelf);
        Assert.False(Find("LobbiesButton").activeSelf);
        Host();
        Assert.False((bool)Show("MainMenu", "mainMenu", "isPaused"));
        Assert.False(Get<Canvas>("MainMenuCanvas").enabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Get<Camera>(Body + "/Camera").enabled);
    }
}

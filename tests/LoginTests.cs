using PelbeLor.Library;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void BootReadsServerStatusJoinsAGuestAndLogsIn()
    {
        GameRun.BootToLoginScreen();

        Assert.True(GameRun.InScene(SceneType.kLogin));
        Assert.True(TMonoSingleton<BPNetworkManager>.Instance.IsLoggedIn);
        Assert.Equal(5000, ClientDataManager.Instance.Gold);
        Assert.Empty(Host.Errors);
    }
}

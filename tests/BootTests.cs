using System.IO;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
    [Fact]
    public void FirstStartLeavesStartSceneForTutorialAndOpensInGameView()
    {
        var host = new GameHost(TextWriter.Null);
        host.Boot();
        Assert.Equal("StartScene", SceneManager.GetActiveScene().name);

        host.Execute("wait 5");

        Assert.Equal(GameData.Instance.TutorialScene, SceneManager.GetActiveScene().name);
        Assert.Same(GameScene.CurrentHole, GameData.Instance.GetHoleFromSceneName(GameData.Instance.TutorialScene, out _, out _, out _));
        Assert.NotNull(GameUI.Instance.InGameUI);
        Assert.True(GameUI.Instance.InGameUI.isActiveAndEnabled);
        Assert.False(GameUI.IsLoadingScene);
    }
}

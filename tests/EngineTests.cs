/*
 * Checks two engine behaviours the game depends on. A TMonoSingleton outlives a scene load that
 * destroys ordinary scene objects, and its coroutines wait in game time. The Escape key opens the
 * pause popup in play, and the next press closes the newest popup.
 */
using System.Collections;
using System.IO;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The assembly attribute above runs tests one at a time, since they share Host and the game's
/// singletons.
/// </summary>
public class EngineTests
{
    private class Counter : TMonoSingleton<Counter>
    {
        public int Initialized;
        public float WaitedUntil = -1f;

        public override void Initialize()
        {
            Initialized++;
            StartCoroutine(Wait());
        }

        public override void Destroy()
        {
        }

        private IEnumerator Wait()
        {
            yield return new WaitForSeconds(2f);
            WaitedUntil = Time.time;
        }
    }

    [Fact]
    public void SingletonSurvivesSceneLoadAndItsCoroutineWaitsGameTime()
    {
        string data = Path.Combine(Path.GetTempPath(), "engine-test-" + Path.GetRandomFileName());
        Host.Reset(data, data, data);
        GameObject sceneObject = new GameObject("SceneObject");
        Counter counter = TMonoSingleton<Counter>.Create();
        // A second Create returns the instance made by the first, and Initialized stays 1 below,
        // so Initialize ran only once.
        Assert.Same(counter, TMonoSingleton<Counter>.Create());

        UnityEngine.SceneManagement.SceneManager.LoadScene("Next");
        Host.RunSeconds(1f);
        Assert.True(sceneObject == null);
        Assert.True(counter != null);
        Assert.Equal(1, counter.Initialized);
        // One second in, the two-second wait has not ended, so WaitedUntil still holds its -1
        // start value.
        Assert.Equal(-1f, counter.WaitedUntil);

        Host.RunSeconds(1.5f);
        // 1 + 1.5 = 2.5 s of game time have run; the wait ended at about 2 s, and the upper bound
        // leaves room for frame steps.
        Assert.InRange(counter.WaitedUntil, 2f, 2.1f);
    }

    [Fact]
    public void BackKeyInPlayOpensThePausePopupAndThenClosesIt()
    {
        GameRun.PlayTutorialStage();
        GameObject pause = Host.Find("UI Root/CanvasPopUp/UIPausePopUp");
        Host.Key(KeyCode.Escape, false);
        Host.RunFrames(2);
        Assert.True(pause.activeSelf);

        // The newest popup takes the next press.
        Host.Key(KeyCode.Escape, false);
        Assert.True(GameRun.RunUntil(() => !pause.activeSelf, 2f));
    }
}

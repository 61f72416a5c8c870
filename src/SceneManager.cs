/*
 * Singleton that moves the game between scenes. ChangeScene resets the loaded flags, clears
 * resources for the target and starts a coroutine chain: it plays a transition prefab, loads the
 * intermediate LoadingScene, frees memory, then loads the target asynchronously while feeding
 * progress to the transition. Once loaded it rebuilds the UI and raises OnSceneLoaded, and
 * IsSceneLoaded turns true a frame later. The transition then runs the scene's initialize methods;
 * when its end animation finishes the stored callback runs once and IsSceneLoadedCompletly turns
 * true. CurrentScene switches to the target as soon as its load starts, not when it finishes.
 */
using System;
using System.Collections;
using BPClient.Logic;
using PelbeLor.Library;
using UnityEngine;

public class SceneManager : TMonoSingleton<SceneManager>
{
	/// <summary>
	/// Still holds the old scene while LoadingScene is shown, and is the key used to read the old
	/// scene's data before the target load starts.
	/// </summary>
	private SceneType m_currentScene;

	private SceneType m_nextScene;

	/// <summary>
	/// Called at most once, at the very end of a change, then cleared; a second ChangeScene before
	/// that replaces it.
	/// </summary>
	private Action m_loadedCallback;

	private bool m_isSceneLoaded;

	private bool m_isSceneLoadedCompletly;

	public event Action<SceneType> OnSceneLoaded;

	public SceneType CurrentScene
	{
		get
		{
			return this.m_currentScene;
		}
	}

	public bool IsSceneLoaded
	{
		get
		{
			return this.m_isSceneLoaded;
		}
	}

	public bool IsSceneLoadedCompletly
	{
		get
		{
			return this.m_isSceneLoadedCompletly;
		}
	}

	public override void Initialize()
	{
		this.m_currentScene = SceneType.kLogo;
		this.m_nextScene = SceneType.kInvalid;
		// Binds the handler to the UpdateManager instance that exists at this moment.
		this.OnSceneLoaded = (Action<SceneType>)Delegate.Combine(this.OnSceneLoaded, new Action<SceneType>(TMonoSingleton<UpdateManager>.Instance.OnSceneLoaded));
		this.m_isSceneLoaded = false;
		this.m_isSceneLoadedCompletly = false;
	}

	public override void Destroy()
	{
	}

	public void ChangeScene(SceneType scene, Action loadedCallback = null, bool isForce = false, SceneTransitionAnimationType animationType = SceneTransitionAnimationType.kFadeInOut)
	{
		// The null check lets ChangeScene run before any UIManager exists.
		if (TMonoSingleton<UIManager>.Instance != null)
		{
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(true, false);
		}
		// CurrentScene is still the scene being left, so the cached stage map is cleared only when
		// leaving kMain.
		if (this.CurrentScene == SceneType.kMain)
		{
			TMonoSingleton<StageMapManager>.Instance.ClearCachedMap();
		}
		this.m_nextScene = scene;
		this.m_isSceneLoaded = false;
		this.m_isSceneLoadedCompletly = false;
		this.m_loadedCallback = loadedCallback;
		// Resources are cleared for the target while the old scene is still shown, before the
		// coroutine starts.
		TMonoSingleton<ResourceManager>.Instance.ChangeSceneClearResources(scene);
		// The loadedCallback argument is passed along, but the end of the chain invokes the
		// m_loadedCallback field stored above.
		base.StartCoroutine(this.ChangeSceneThroughEmptySceneCoroutine(scene, loadedCallback, isForce, animationType));
	}

	[Obsolete("ChangeSceneThroughEmptySceneCoroutine쓰세요.")]
	private IEnumerator ChangeSceneCoroutine(SceneType scene, Action loadedCallback, bool isForce, SceneTransitionAnimationType animationType)
	{
		Time.timeScale = 1f;
		TMonoSingleton<UIManager>.Instance.DisposeUIs();
		SceneData currentSceneData = TMonoSingleton<LogicDataManager>.Instance.SceneDataStorage.SceneDataDict[this.m_currentScene];
		SceneData nextSceneData = TMonoSingleton<LogicDataManager>.Instance.SceneDataStorage.SceneDataDict[scene];
		SceneTransition sceneTransition = this.GetSceneTransition(animationType);
		sceneTransition.PlayAnimation();
		while (sceneTransition.IsAnimating)
		{
			yield return null;
		}
		AsyncOperation asyncOperation;
		if (!isForce && 0 < currentSceneData.disposeBundle.Count + nextSceneData.preloadBundle.Count)
		{
			asyncOperation = this.loadLevel(nextSceneData.preloadSceneName);
		}
		else
		{
			asyncOperation = this.loadLevel(nextSceneData.sceneName);
		}
		this.m_currentScene = scene;
		while (asyncOperation.progress < 1f)
		{
			sceneTransition.SetProgressValue(asyncOperation.progress * 1f, string.Empty);
			yield return null;
		}
		GC.Collect();
		yield return Resources.UnloadUnusedAssets();
		yield return base.StartCoroutine(this.levelWasLoaded(scene));
		sceneTransition.StartTransition(nextSceneData.initializeMethods, delegate()
		{
			sceneTransition.EndAnimation(new Action(delegate()
			{
				sceneTransition.DestroyObject();
				this.setSleepMode(scene);
				if (this.m_loadedCallback != null)
				{
					this.m_loadedCallback();
					this.m_loadedCallback = null;
				}
				this.m_isSceneLoadedCompletly = true;
			}));
		});
		yield break;
	}

	private void setSleepMode(SceneType currentScene)
	{
		// Only kGame keeps the screen awake; every other scene restores the system timeout.
		if (currentScene != SceneType.kGame)
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		else
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}

	private SceneTransition GetSceneTransition(SceneTransitionAnimationType type)
	{
		// The prefab path comes from the enum name, for example kFadeInOut gives
		// "Prefabs/SceneTransition/UISceneTransition_kFadeInOut". A new instance is created on
		// each change and destroyed in the final callback.
		GameObject transitionObject = UnityEngine.Object.Instantiate(TMonoSingleton<ResourceManager>.Instance.Load<GameObject>(string.Format("Prefabs/SceneTransition/UISceneTransition_{0}", type.ToString())));
		return transitionObject.GetComponent<SceneTransition>();
	}

	private AsyncOperation loadLevel(string sceneName)
	{
		return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
	}

	private void startPreload()
	{
		// Starting by name means StopCoroutine("preload") can stop it.
		base.StartCoroutine("preload");
	}

	private IEnumerator preload()
	{
		for (;;)
		{
			break;
		}
		yield return true;
		yield break;
	}

	private IEnumerator levelWasLoaded(SceneType loadedScene)
	{
		// By now m_currentScene already equals the loaded scene, so listeners receive the target
		// scene.
		this.m_nextScene = SceneType.kInvalid;
		TMonoSingleton<UIManager>.Instance.InitUI();
		this.OnSceneLoaded(this.m_currentScene);
		// IsSceneLoaded turns true one frame after the UI is built and listeners have run.
		yield return null;
		this.m_isSceneLoaded = true;
		yield break;
	}

	public void SetCurrentScene(SceneType newScene)
	{
		// Changes only the recorded scene and loads nothing, but it decides which scene's dispose
		// bundles the next change reads.
		this.m_currentScene = newScene;
	}

	private IEnumerator ChangeSceneThroughEmptySceneCoroutine(SceneType scene, Action loadedCallback, bool isForce, SceneTransitionAnimationType animationType)
	{
		// Time scale is set back to 1 first, so a scene left paused or slowed does not carry that
		// into the transition.
		Time.timeScale = 1f;
		if (TMonoSingleton<NoticeManager>.Instance != null)
		{
			// Notices stay stopped for the whole change and are restarted in the final callback.
			TMonoSingleton<NoticeManager>.Instance.StopShow();
		}
		TMonoSingleton<UIManager>.Instance.DisposeUIs();
		SceneTransition sceneTransition = this.GetSceneTransition(animationType);
		sceneTransition.PlayAnimation();
		while (sceneTransition.IsAnimating)
		{
			yield return null;
		}
		// The synchronous load completes on the next frame; after it, GC.Collect and
		// UnloadUnusedAssets can free the old scene's assets before the target starts loading.
		UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");
		yield return null;
		GC.Collect();
		yield return Resources.UnloadUnusedAssets();
		yield return base.StartCoroutine(this.ProceedSceneThroughEmptySceneCoroutine(scene, sceneTransition, loadedCallback, isForce, animationType));
		yield break;
	}

	private IEnumerator ProceedSceneThroughEmptySceneCoroutine(SceneType scene, SceneTransition sceneTransition, Action loadedCallback, bool isForce, SceneTransitionAnimationType animationType)
	{
		// Must be read before m_currentScene changes below, so that it gets the old scene's data;
		// a scene missing from the dictionary throws here.
		SceneData currentSceneData = TMonoSingleton<LogicDataManager>.Instance.SceneDataStorage.SceneDataDict[this.m_currentScene];
		SceneData nextSceneData = TMonoSingleton<LogicDataManager>.Instance.SceneDataStorage.SceneDataDict[scene];
		AsyncOperation asyncOperation;
		// The preload scene is used when there are bundles to drop or fetch, unless forced.
		// Example: one dispose bundle and no preload bundles gives 1 > 0, so preloadSceneName is
		// loaded; with isForce true, sceneName is always loaded.
		if (!isForce && 0 < currentSceneData.disposeBundle.Count + nextSceneData.preloadBundle.Count)
		{
			asyncOperation = this.loadLevel(nextSceneData.preloadSceneName);
		}
		else
		{
			asyncOperation = this.loadLevel(nextSceneData.sceneName);
		}
		this.m_currentScene = scene;
		// Progress reaches 1 only when the load is done, so the bar is updated every frame until
		// then.
		while (asyncOperation.progress < 1f)
		{
			sceneTransition.SetProgressValue(asyncOperation.progress * 1f, string.Empty);
			yield return null;
		}
		// UI setup and OnSceneLoaded finish before the transition runs the scene's initialize
		// methods.
		yield return base.StartCoroutine(this.levelWasLoaded(scene));
		sceneTransition.StartTransition(nextSceneData.initializeMethods, delegate()
		{
			// Runs only after the initialize methods and the end animation are done, so the
			// completion flag and the callback come last.
			sceneTransition.EndAnimation(new Action(delegate()
			{
				sceneTransition.DestroyObject();
				this.setSleepMode(scene);
				if (this.m_loadedCallback != null)
				{
					this.m_loadedCallback();
					this.m_loadedCallback = null;
				}
				this.m_isSceneLoadedCompletly = true;
				if (TMonoSingleton<NoticeManager>.Instance != null)
				{
					TMonoSingleton<NoticeManager>.Instance.StartShow();
				}
			}));
		});
		yield break;
	}

	public bool isCharacterOpened;
}

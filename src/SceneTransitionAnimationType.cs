/// <summary>
/// Scene transition animations. The name is part of the prefab path
/// "Prefabs/SceneTransition/UISceneTransition_{name}".
/// </summary>
public enum SceneTransitionAnimationType
{
	kFadeInOut,
}

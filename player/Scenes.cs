// What the game's scenes and prefabs held that the code neither creates nor finds by the placeholder rules:
// the player supplies exactly that, here, in one place. Scene objects are made through GameObject.Find, so
// they are placeholders as the rest of a scene's content (placeholder rule 3 fills their references).
using UnityEngine;

internal static class Scenes
{
    public static void Supply()
    {
        // The scene transition prefab's component is abstract in code (SceneTransition).
        Resources.Load<GameObject>("Prefabs/SceneTransition/UISceneTransition_" + SceneTransitionAnimationType.kFadeInOut).AddComponent<SceneTransitionFadeInOut>();
        Host.SceneLoaded += OnSceneLoaded;
    }

    private static void OnSceneLoaded(string scene)
    {
        // Every scene holds the SceneMaster whose methods SceneData's initializeMethods name.
        GameObject.Find("SceneMaster").AddComponent<SceneMaster>();
        if (scene == "GameScene" || scene == "EditorGameScene")
        {
            // The game scene holds the board views, the board pivot (found by tag) and the touch input.
            TileBoardView board = GameObject.Find("TileBoardView").AddComponent<TileBoardView>();
            TilePrefab(board.m_tilePrefab);
            TilePrefab(board.m_cannonPrefab);
            TilePrefab(board.m_bubbleMakerPrefab);
            GameObject.Find("TileBackgroundView").AddComponent<TileBackgroundView>();
            GameObject.Find("TileWrapperBoardView").AddComponent<TileWrapperBoardView>();
            GameObject.Find("TileUnderlayBoardView").AddComponent<TileUnderlayBoardView>();
            GameObject.Find("UnderlayObjectBoardView").AddComponent<UnderlayObjectBoardView>();
            GameObject pivot = GameObject.Find("TileBoardPivot");
            pivot.tag = "TileBoardPivot";
            pivot.AddComponent<Animator>();
            GameObject.Find("TouchManager").AddComponent<TouchManager>();
        }
    }

    /// <summary>
    /// A tile prefab: the tile view (abstract in code), the collider the touch lookup hits (a tile is 81 units
    /// wide) and a kinematic body. It stays inactive as an asset would; the board activates its copies.
    /// </summary>
    private static void TilePrefab(GameObject prefab)
    {
        prefab.SetActive(false);
        prefab.AddComponent<DefaultTileView>();
        prefab.AddComponent<BoxCollider2D>().size = new Vector2(81f, 81f);
        prefab.AddComponent<Rigidbody2D>().isKinematic = true;
    }
}

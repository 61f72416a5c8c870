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
        // Effect prefabs whose children the game reads: the goal icon that flies from the start popup shows
        // the goal's sprite, the score popup shows the points in a world-space text.
        new GameObject("Icon", typeof(SpriteRenderer)).transform.SetParent(Resources.Load<GameObject>("Prefabs/Effect/" + EffectType.FlyingMissionObject).transform, false);
        new GameObject("Text", typeof(TMPro.TextMeshPro)).transform.SetParent(Resources.Load<GameObject>("Prefabs/Effect/" + EffectType.ScoreEffect).transform, false);
        // The rank row prefab held its medal sprites: index 0 for ranks past 3, 1 to 3 for the medals.
        Sprite[] medals = new Sprite[4];
        for (int i = 0; i < medals.Length; i++)
        {
            medals[i] = Resources.Load<Sprite>("Sprites/UI/RankMedal" + i);
        }
        SetField(Resources.Load<GameObject>("Prefabs/UI/UIRankUser").GetComponent<UIRankUser>(), "m_rankingMedalSprites", medals);
        Host.SceneLoaded += OnSceneLoaded;
    }

    /// <summary>The first scene's splash: ApplicationMain fades in and out the logo on the scene's canvas.</summary>
    public static void Splash(ApplicationMain main)
    {
        UnityEngine.UI.Image logo = GameObject.Find("Canvas/Logo").AddComponent<UnityEngine.UI.Image>();
        logo.sprite = Resources.Load<Sprite>("Sprites/UI/Logo");
        main.m_logos = new[] { logo };
    }

    private static void OnSceneLoaded(string scene)
    {
        // Every scene holds the SceneMaster whose methods SceneData's initializeMethods name.
        GameObject.Find("SceneMaster").AddComponent<SceneMaster>();
        // Every scene's canvases came with an EventSystem (touch input and selection of the UI; the tutorial and
        // the touch inputs read EventSystem.current), set up by the game's EventSystemTouchSensitivity.
        GameObject eventSystem = GameObject.Find("EventSystem");
        eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>();
        eventSystem.AddComponent<EventSystemTouchSensitivity>();
        // The stage editor's test play (EditorGameScene) holds the game scene's content.
        string content = scene == "EditorGameScene" ? "GameScene" : scene;
        ShopUIs(content);
        Editor(scene);
        Lists(content);
        Map(content);
        Home(content);
        Settings(content);
        if (content == "GameScene")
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
            Held<TouchManager>();
            // The item bar's row and column clear buttons (items 9 and 10, beside UIGame's five toggles) send to
            // their IngameItemButtonAction.
            foreach (string button in new[] { "HorizontalClearButton", "VerticalClearButton" })
            {
                GameObject.Find("UI Root/Canvas/UIGame/Bottom/ItemLayOut/" + button).AddComponent<IngameItemButtonAction>();
            }
            // The item bar's dim, shown while a booster is chosen (the back key then cancels the choice), was held inactive.
            GameObject.Find("UI Root/Canvas/UIGame/Bottom/ItemLayOut/ItemDisablePanel").SetActive(false);
            // The item bar's five booster toggles send their value change to UIGame: the toggle's index to
            // OnChangeInGameItem (choose, or buy at 0 stock) and the value to OnChangeToggles (off cancels the choice).
            UIGame game = GameObject.Find("UI Root/Canvas/UIGame").AddComponent<UIGame>();
            for (int i = 0; i < 5; i++)
            {
                int index = i;
                UnityEngine.UI.Toggle toggle = GameObject.Find("UI Root/Canvas/UIGame/Bottom/ItemLayOut/ItemToggle" + i).AddComponent<UnityEngine.UI.Toggle>();
                toggle.onValueChanged.AddListener(isOn => game.OnChangeInGameItem(index));
                toggle.onValueChanged.AddListener(game.OnChangeToggles);
            }
        }
        Clips(content);
        Raycasts(content);
        // Last: the scene's other content above may still find its popups by name (GameObject.Find sees active
        // objects only).
        Popups(content);
    }

    /// <summary>
    /// What the scene's shop, currency bar and gacha popup held (SceneData's uiList says which the scene has).
    /// </summary>
    private static void ShopUIs(string scene)
    {
        LogicDataManager data = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance;
        foreach (System.Collections.Generic.KeyValuePair<UIType, string> ui in UIList(scene))
        {
            if (ui.Key == UIType.kShopPopup)
            {
                Shop(GameObject.Find("UI Root/" + ui.Value).AddComponent<UIShopPopup>(), data);
            }
            else if (ui.Key == UIType.kCurrency)
            {
                // The currency bar held the LifeInfoUpdater that shows its lives and the time to the next one.
                UICurrency bar = GameObject.Find("UI Root/" + ui.Value).AddComponent<UICurrency>();
                GameObject updater = new GameObject("LifeInfoUpdater");
                updater.transform.SetParent(bar.transform, false);
                SetField(updater.AddComponent<LifeInfoUpdater>(), "m_uiCurrency", bar);
            }
            else if (ui.Key == UIType.kGachaPopup)
            {
                // The draw panels' buttons are drawn by an image, whose sprite the panels set by gacha type; the
                // result panel is hidden until a draw's result shows.
                UIGachaPopup gacha = GameObject.Find("UI Root/" + ui.Value).AddComponent<UIGachaPopup>();
                ((GameObject)GetField(gacha, "m_reusltPanel")).SetActive(false);
                foreach (string panel in new[] { "m_promotionPanel", "m_premiumPanel", "m_eventPanel", "m_normalPanel" })
                {
                    foreach (string button in new[] { "m_gachaButton", "m_freeCouponButton" })
                    {
                        UnityEngine.UI.Button drawButton = (UnityEngine.UI.Button)GetField(GetField(gacha, panel), button);
                        drawButton.image = drawButton.gameObject.AddComponent<UnityEngine.UI.Image>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The shop popup's prefab held its tiles, each set to one product: a real-money product by its IAP row
    /// (IAPID) or a stock priced in game currency by its StoreStock row (TEMPSTOCKID). A tile stands for each
    /// row: gem products on the gem tab, gold products and gold stocks on the coin tab, the other stocks
    /// (boosters, a heart) as packages. Tiles are named by their row: IAP1, Stock92. Each tab's contents sit in
    /// its scroll view, which the tabs turn on and off: the package tab was on and only its list shown (the tab
    /// OpenOrderToggle picks when no currency is named). The row templates are prefabs, not shown in the shop.
    /// </summary>
    private static void Shop(UIShopPopup shop, LogicDataManager data)
    {
        shop.m_packageScrollViewContents.SetParent(shop.m_packageScrollView, false);
        shop.m_gemScrollViewContents.SetParent(shop.m_gemScrollView, false);
        shop.m_coinScrollViewContents.SetParent(shop.m_coinScrollView, false);
        // The three tab toggles were in one toggle group, each sending its value change to its tab's handler.
        UnityEngine.UI.ToggleGroup tabs = shop.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
        foreach (System.Collections.Generic.KeyValuePair<string, UnityEngine.Events.UnityAction<bool>> tab in new System.Collections.Generic.Dictionary<string, UnityEngine.Events.UnityAction<bool>> { { "m_togglePackage", shop.OnPackageTabToggled }, { "m_toggleGem", shop.OnGemTabToggled }, { "m_toggleCoin", shop.OnCoinTabToggled } })
        {
            UnityEngine.UI.Toggle toggle = (UnityEngine.UI.Toggle)GetField(shop, tab.Key);
            toggle.group = tabs;
            toggle.onValueChanged.AddListener(tab.Value);
        }
        ((UnityEngine.UI.Toggle)GetField(shop, "m_togglePackage")).isOn = true;
        foreach (Component hidden in new Component[] { shop.m_gemScrollView, shop.m_coinScrollView, shop.m_coinStockPrefab, shop.m_gemStockPrefab, shop.m_packageStockPrefab })
        {
            hidden.gameObject.SetActive(false);
        }
        foreach (System.Collections.Generic.KeyValuePair<int, ElneFen.Logic.IAPData> iap in data.IAPDataStorage.IAPDataDict)
        {
            Transform list = iap.Value.reward.RewardType == (int)BPProtocol.RewardType.kGold ? shop.m_coinScrollViewContents : shop.m_gemScrollViewContents;
            list.Find("IAP" + iap.Key).gameObject.AddComponent<UIShopGemStock>().IAPID = iap.Key;
        }
        foreach (System.Collections.Generic.KeyValuePair<int, ElneFen.Logic.StoreStockData> stock in data.StoreStockDataStorage.StoreStockDataDict)
        {
            if (stock.Value.reward.RewardType == (int)BPProtocol.RewardType.kGold)
            {
                shop.m_coinScrollViewContents.Find("Stock" + stock.Key).gameObject.AddComponent<UIShopGemStock>().TEMPSTOCKID = stock.Key;
            }
            else
            {
                shop.m_packageScrollViewContents.Find("Stock" + stock.Key).gameObject.AddComponent<UIShopPackageStock>().TEMPSTOCKID = stock.Key;
            }
        }
    }

    /// <summary>
    /// A scene held its popups (the SceneData uiList entries under CanvasPopUp) and the tutorial overlay
    /// inactive: their Open turns them on and their close turns them off again, and the code reads their active
    /// flag as "showing" (UIBase.IsActive, back key, UIGame's tutorial check, the rank strip).
    /// </summary>
    private static void Popups(string scene)
    {
        foreach (System.Collections.Generic.KeyValuePair<UIType, string> ui in UIList(scene))
        {
            if (ui.Value.StartsWith("CanvasPopUp/") || ui.Key == UIType.kTutorial)
            {
                GameObject.Find("UI Root/" + ui.Value).SetActive(false);
            }
        }
    }

    /// <summary>
    /// The clips of the prefabs' animators that end in something: a popup's open clip (PopUp_Drop) ends in
    /// OpenAnimationEnd and its close clip (CloseTrigger, or the daily reward's Close) in aniEventDisableObject; but
    /// the goal popup's close only flies its goals (the popup hides itself after their flight). A cover's Destroy
    /// clip ends in the state whose PopUpDsiableState hides it.
    /// </summary>
    private static void Clips(string scene)
    {
        foreach (System.Collections.Generic.KeyValuePair<UIType, string> ui in UIList(scene))
        {
            if (ui.Value.StartsWith("CanvasPopUp/") && ui.Key != UIType.kStartGoalPopUp)
            {
                Animator popup = GameObject.Find("UI Root/" + ui.Value).GetComponent<Animator>();
                Host.AddClip(popup, "PopUp_Drop", 0.3f, "OpenAnimationEnd");
                Host.AddClip(popup, "CloseTrigger", 0.3f, "aniEventDisableObject");
                Host.AddClip(popup, "Close", 0.3f, "aniEventDisableObject");
            }
        }
        if (scene == "GameScene")
        {
            GameObject cover = GameObject.Find("TileWrapperBoardView").GetComponent<TileWrapperBoardView>().m_tileWrapperPrefab;
            Host.AddClip(cover.GetComponent<Animator>(), "Destroy", 0.3f, null, new PopUpDsiableState());
        }
    }

    /// <summary>
    /// What catches taps on the UI (a placeholder's graphic catches none): the canvases of the UI root with their
    /// raycasters, and the touch blockers that cover the screen, hidden until the code shows them: the dim behind the
    /// popups, UIManager's TouchDisable blocker, and the tutorial's dim and blocker.
    /// </summary>
    private static void Raycasts(string scene)
    {
        if (UIList(scene).Count == 0)
        {
            return;
        }
        foreach (string canvas in new[] { "Canvas", "CanvasPopUp", "CanvasOverUI", "TopmostCanvas" })
        {
            GameObject.Find("UI Root/" + canvas).AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }
        foreach (string blocker in new[] { "CanvasPopUp/PopUpTouchDisableBackground", "CanvasOverUI/AlphaTouchDisabled", "CanvasOverUI/UITutorial/PopUpTouchDisableBackground", "CanvasOverUI/UITutorial/AlphaTouchDisabled" })
        {
            UnityEngine.UI.Image image = GameObject.Find("UI Root/" + blocker).GetComponent<UnityEngine.UI.Image>();
            image.raycastTarget = true;
            // It fills the panel it is in, which fills its canvas.
            for (Transform t = image.transform; t.GetComponents<Canvas>().Length == 0; t = t.parent)
            {
                RectTransform rect = (RectTransform)t;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.sizeDelta = Vector2.zero;
            }
            image.gameObject.SetActive(false);
        }
    }

    /// <summary>The UIs SceneData lists for the scene (none before the data tables load).</summary>
    private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<UIType, string>> UIList(string scene)
    {
        LogicDataManager data = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance;
        if (data != null)
        {
            foreach (BPClient.Logic.SceneData sceneData in data.SceneDataStorage.SceneDataDict.Values)
            {
                if (sceneData.sceneName == scene)
                {
                    return sceneData.uiList;
                }
            }
        }
        return new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<UIType, string>>();
    }

    /// <summary>
    /// The stage editor's scenes boot themselves (the editor plays them directly; StageEditorMain is the
    /// editor's start). StageEditor held the game managers the editor and its test play read, the editor's
    /// managers, the prefab box and the values below; its canvas is found by name. Test play (EditorGameScene)
    /// holds the game scene's content, its camera, the managers its play reads and EditorGameMain.
    /// </summary>
    private static void Editor(string scene)
    {
        if (scene == "StageEditor")
        {
            // Its canvases are canvases: what is under them is laid out in rect transforms.
            GameObject.Find("Canvas").AddComponent<Canvas>();
            GameObject.Find("PopUpCanvas").AddComponent<Canvas>();
            // Its message popup was held hidden: the editor only opens it (SetMassegePopUp). The other popups of
            // PopUpCanvas hide themselves when the editor starts.
            GameObject.Find("PopUpCanvas/EditorPopUp").SetActive(false);
            Held<LocalizationManager>();
            Held<SoundManager>();
            Held<BPNetworkManager>();
            // The editor's start wakes after the managers the user's data reads, before those that read the
            // logic tables.
            GameObject.Find("StageEditorMain").AddComponent<StageEditorMain>();
            Held<TileSpriteManager>();
            Held<UserManager>();
            Held<TutorialMananger>();
            Held<TileAnimatorManager>();
            // The tile button prefab and the current tile hold the game's tile view on a kinematic body.
            GameObject tileButton = GameObject.Find("EditorPrefabBox/TileButton");
            KinematicBody(tileButton.AddComponent<TileButton>().m_tileView);
            KinematicBody(GameObject.Find("Canvas/CurrentBlockPanel/Back/Tile").AddComponent<DefaultTileView>());
            GameObject.Find("EditorPrefabBox").AddComponent<EditorPrefabBox>().TileButton = tileButton;
            // The stage lists scroll with their scrollbars; the type panel's first child is its grid, nine kinds a
            // row (the rows the editor's keys wrap on); the count buttons are images that set the current tile's
            // count and the count field starts at 0; the buttons send to the canvas's CanvasEvents.
            foreach (string list in new[] { "StageScrollView", "BonusStagePanel", "EventStagePanel" })
            {
                GameObject.Find("Canvas/" + list).AddComponent<UnityEngine.UI.ScrollRect>().verticalScrollbar = GameObject.Find("Canvas/" + list + "/Scrollbar Vertical").AddComponent<UnityEngine.UI.Scrollbar>();
            }
            GameObject.Find("Canvas/TypePanel/MainPanel").AddComponent<UnityEngine.UI.GridLayoutGroup>().constraintCount = 9;
            for (int i = 0; i < 27; i++)
            {
                byte count = (byte)i;
                GameObject button = GameObject.Find("Canvas/CountPanel/MainPanel/Scroll View/Viewport/Content/Layout/CountToggle (" + i + ")");
                button.AddComponent<UnityEngine.UI.Image>();
                button.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() => PelbeLor.Library.TMonoSingleton<StageEditorManager>.Instance.SetCurrentTileCount(count));
            }
            Colors();
            GameObject.Find("Canvas/CountPanel/MainPanel/InputField").AddComponent<TMPro.TMP_InputField>().text = "0";
            GameObject.Find("Canvas").AddComponent<CanvasEvents>();
            // Saving captures the stage into the editor's LevelImages/<type> folder, under the working folder.
            foreach (BPProtocol.PlayType type in new[] { BPProtocol.PlayType.StageTypeNormal, BPProtocol.PlayType.StageTypeBonus, BPProtocol.PlayType.Event })
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine("LevelImages", type.ToString()));
            }
            Held<EditorStageDataManager>();
            Held<EditorCaptureScreenMananger>();
            Held<StageEditorManager>();
        }
        else if (scene == "EditorGameScene")
        {
            // Its camera is the game scene's, at the size ScreenManager gives the game scene (test play sets the
            // scene type only after it asks ScreenManager for the camera).
            GameObject camera = GameObject.Find("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>().orthographicSize = 677f;
            Held<EffectManager>();
            Held<MissionManager>();
            GameObject.Find("EditorGameMain").AddComponent<EditorGameMain>();
        }
    }

    /// <summary>
    /// The editor's colour panel held a toggle per tile colour (Toggle0 to Toggle7, by TileColorInfo) in its
    /// toggle group, wired to set the current tile's colour, as the count buttons set its count.
    /// </summary>
    private static void Colors()
    {
        UnityEngine.UI.ToggleGroup colors = GameObject.Find("Canvas/ColorPanel/MainPanel").AddComponent<UnityEngine.UI.ToggleGroup>();
        for (int i = 0; i < 8; i++)
        {
            TileColorInfo color = (TileColorInfo)i;
            UnityEngine.UI.Toggle toggle = GameObject.Find("Canvas/ColorPanel/MainPanel/Toggle" + i).AddComponent<UnityEngine.UI.Toggle>();
            toggle.group = colors;
            toggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn) PelbeLor.Library.TMonoSingleton<StageEditorManager>.Instance.SetCurrentTileColor(color);
            });
        }
    }

    /// <summary>
    /// A manager the scene holds on its own object. As in Unity, one that lives on from an earlier scene stays
    /// (the new copy destroys itself in Awake); returns the live one.
    /// </summary>
    private static T Held<T>() where T : PelbeLor.Library.TMonoSingleton<T>
    {
        new GameObject(typeof(T).Name).AddComponent<T>();
        return PelbeLor.Library.TMonoSingleton<T>.Instance;
    }

    /// <summary>
    /// What scenes and prefabs held in lists (the placeholder rules leave lists and arrays empty). Main scene: the
    /// daily reward wheel's eight slots and the medal rank row's backs (the top three ranks and the rest).
    /// Character scene: the three cells of a character row (prefab UICharacterItem; a cell sits right under its
    /// row, as it finds its list four parents up), the four cells of a collection row (prefab
    /// UICharacterCollectionItem), the character lists' grade backs (one per grade, up to legend), the sort menu
    /// (an entry per CharacterSortType with its check mark and label, opened by the sort toggle) and the combine
    /// popup's three material slots, which point back at the popup. Every character prefab held its animated
    /// model on a child (the result popups play it).
    /// </summary>
    private static void Lists(string scene)
    {
        LogicDataManager data = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance;
        if (data == null || data.CharacterDataStorage == null)
        {
            return;
        }
        foreach (ElneFen.Logic.CharacterData character in data.CharacterDataStorage.CharacterDataDict.Values)
        {
            Resources.Load<GameObject>("Prefabs/Character/" + character.image).transform.Find("Model").GetComponent<Animator>();
        }
        if (scene == "MainScene")
        {
            UIDailyReward wheel = GameObject.Find("UI Root/CanvasPopUp/UIDailyReward").AddComponent<UIDailyReward>();
            System.Collections.Generic.List<UIDailyRewardItem> slots = new System.Collections.Generic.List<UIDailyRewardItem>();
            for (int i = 0; i < 8; i++)
            {
                slots.Add(wheel.transform.Find("RouletteBoard/Slot" + i).gameObject.AddComponent<UIDailyRewardItem>());
            }
            SetField(wheel, "m_dailyRewardItems", slots);
            // Its animator is the popup's own, whose close clip ends in its aniEventDisableObject (Clips).
            SetField(wheel, "m_animator", wheel.GetComponent<Animator>());
            Sprite[] rankBacks = new Sprite[4];
            for (int i = 0; i < rankBacks.Length; i++)
            {
                rankBacks[i] = Resources.Load<Sprite>("Sprites/UI/RankBack" + i);
            }
            SetField(Resources.Load<GameObject>("Prefabs/UI/UIMedalRankItem").GetComponent<UIMedalRankItem>(), "m_rankBackSprite", rankBacks);
        }
        else if (scene == "CharacterScene")
        {
            Sprite[] gradeBacks = CharacterRows();
            UICharacterCollectionItem collection = Resources.Load<GameObject>("Prefabs/UI/UICharacterCollectionItem").GetComponent<UICharacterCollectionItem>();
            if (collection.m_uiCharacterCollectionCells == null)
            {
                collection.m_uiCharacterCollectionCells = new UICharacterColletionCell[UICharacterCollectionItem.m_kMaxCollectionCellCount];
                for (int i = 0; i < collection.m_uiCharacterCollectionCells.Length; i++)
                {
                    collection.m_uiCharacterCollectionCells[i] = collection.transform.Find("Cell" + i).gameObject.AddComponent<UICharacterColletionCell>();
                }
            }
            UICharacterSelect select = GameObject.Find("UI Root/Canvas/UICharacterSelect").AddComponent<UICharacterSelect>();
            ((UICharacterList)GetField(select, "m_uiCharacterList")).GradeBackSprites = gradeBacks;
            Transform sortGroup = ((GameObject)GetField(select, "m_sortGroupGo")).transform;
            SetField(select, "m_sortCheckGos", new[] { sortGroup.Find("Collected/Check").gameObject, sortGroup.Find("Grade/Check").gameObject, sortGroup.Find("Type/Check").gameObject });
            SortLabel(select, "m_textSortColleted", sortGroup.Find("Collected"), "character.ui.sort.collected");
            SortLabel(select, "m_textSortGrade", sortGroup.Find("Grade"), "character.ui.sort.grade");
            SortLabel(select, "m_textSortType", sortGroup.Find("Type"), "character.ui.sort.type");
            ((UnityEngine.UI.Toggle)GetField(select, "m_characterSortToggle")).onValueChanged.AddListener(select.OnChangeGradeToggle);
            UICharacterCombine combine = GameObject.Find("UI Root/CanvasPopUp/UICharacterCombine").AddComponent<UICharacterCombine>();
            ((UICharacterList)GetField(combine, "m_uiCharacterList")).GradeBackSprites = gradeBacks;
            System.Collections.Generic.List<UICombineSeletedItem> materials = new System.Collections.Generic.List<UICombineSeletedItem>();
            for (int i = 0; i < 3; i++)
            {
                UICombineSeletedItem material = combine.transform.Find("Materials/Slot" + i).gameObject.AddComponent<UICombineSeletedItem>();
                Object.DestroyImmediate(((Component)GetField(material, "m_UIcharacterCombine")).gameObject);
                SetField(material, "m_UIcharacterCombine", combine);
                materials.Add(material);
            }
            SetField(combine, "m_combineSeletedItemList", materials);
        }
    }

    /// <summary>
    /// The character row prefab's three cells (a cell sits right under its row, as it finds its list four parents
    /// up), and the grade backs of a character list, one per grade up to legend.
    /// </summary>
    private static Sprite[] CharacterRows()
    {
        UICharacterItem row = Resources.Load<GameObject>("Prefabs/UI/UICharacterItem").GetComponent<UICharacterItem>();
        if (row.m_characterCells == null)
        {
            row.m_characterCells = new UICharacterCell[UICharacterSelect.m_kCharacterCellSize];
            for (int i = 0; i < row.m_characterCells.Length; i++)
            {
                row.m_characterCells[i] = row.transform.Find("Cell" + i).gameObject.AddComponent<UICharacterCell>();
            }
        }
        Sprite[] gradeBacks = new Sprite[(int)ElneFen.Logic.CharacterData.Grade.legend + 1];
        for (int i = 0; i < gradeBacks.Length; i++)
        {
            gradeBacks[i] = Resources.Load<Sprite>("Sprites/UI/GradeBack" + i);
        }
        return gradeBacks;
    }

    /// <summary>
    /// The map scene: its camera is the main one; the stage icon's collider child and the bonus stage icons (by
    /// the names the map data gives) are what a tap on the map finds by tag; the map user icon prefab held five
    /// avatar slots two levels down (inactive but the first) and a count badge that takes the tap on a stack
    /// (the badge holds the count text, the code turns it on through the text's parent); the character prefabs,
    /// which the map's own icon walks and idles, hold their animator.
    /// </summary>
    private static void Map(string scene)
    {
        LogicDataManager data = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance;
        if (scene != "MainScene" || data == null)
        {
            return;
        }
        // The camera stands before the map, as a scene's camera does (the drag finds the finger on the map's plane).
        GameObject camera = GameObject.Find("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 0f, -10f);
        GameObject stageIcon = Resources.Load<GameObject>("Prefabs/StageMap/StageIcon");
        GameObject collider = stageIcon.transform.Find("Colider").gameObject;
        collider.tag = "Stage";
        collider.GetComponent<BoxCollider2D>().size = new Vector2(90f, 90f);
        foreach (BPClient.Logic.StageMapData section in data.StageMapDataStorage.StageMapDataPack.Values)
        {
            foreach (string name in section.BonusPrefabList)
            {
                GameObject bonus = Resources.Load<GameObject>("Prefabs/StageMap/" + name);
                bonus.tag = "BonusStage";
                bonus.GetComponent<BoxCollider2D>().size = new Vector2(90f, 90f);
            }
        }
        MapUserCharIcon userIcon = Resources.Load<GameObject>("Prefabs/MapUserCharIcon").GetComponent<MapUserCharIcon>();
        if (GetField(userIcon, "m_mapUserElements") == null)
        {
            Vector3 avatar = new Vector3(0f, 122.2f, 0f);
            Transform badge = ((SpriteRenderer)GetField(userIcon, "countBackSpriteRenderer")).transform;
            badge.SetParent(userIcon.transform.Find("Count"), false);
            ((TMPro.TextMeshPro)GetField(userIcon, "m_textFriendCount")).transform.SetParent(badge, false);
            badge.tag = "FriendOverlapIcon";
            badge.localPosition = avatar;
            badge.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(MapUserCharIcon.kUserIconSize, MapUserCharIcon.kUserIconSize);
            badge.gameObject.SetActive(false);
            MapUserIconElement[] elements = new MapUserIconElement[5];
            for (int i = 0; i < elements.Length; i++)
            {
                Transform element = userIcon.transform.Find("Users/User" + i);
                element.tag = "FriendIcon";
                element.localPosition = avatar;
                element.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(MapUserCharIcon.kUserIconSize, MapUserCharIcon.kUserIconSize);
                elements[i] = element.gameObject.AddComponent<MapUserIconElement>();
                element.gameObject.SetActive(i == 0);
            }
            SetField(userIcon, "m_mapUserElements", elements);
        }
        foreach (ElneFen.Logic.CharacterData character in data.CharacterDataStorage.CharacterDataDict.Values)
        {
            Resources.Load<GameObject>("Prefabs/Character/" + character.image).GetComponent<Animator>();
        }
    }

    /// <summary>
    /// The settings popup's language panel held a row per language it offers under its content, each row's
    /// toggle in the panel's toggle group and wired to LanguagePanel.ToggleLanguage with its row: the languages
    /// whose string bags the project holds. Rows are named by their SupportLanguage.
    /// </summary>
    private static void Settings(string scene)
    {
        if (scene != "MainScene")
        {
            return;
        }
        UISettingPopup settings = GameObject.Find("UI Root/CanvasPopUp/UISettingPopup").AddComponent<UISettingPopup>();
        LanguagePanel panel = (LanguagePanel)GetField(settings, "m_languagePanel");
        Transform content = panel.transform.Find("Panel/Scroll View/Viewport/Content");
        foreach (SupportLanguage language in new[] { SupportLanguage.kEnglish, SupportLanguage.kSpanish })
        {
            LanguageContent row = content.Find(language.ToString()).gameObject.AddComponent<LanguageContent>();
            row.m_language = language;
            UnityEngine.UI.Toggle toggle = (UnityEngine.UI.Toggle)GetField(row, "m_checkImage");
            toggle.group = panel.GetComponent<UnityEngine.UI.ToggleGroup>();
            toggle.onValueChanged.AddListener(isOn => panel.ToggleLanguage(row));
        }
    }

    /// <summary>
    /// The home room (DecorationPrefab, in the home and game scenes) held its default wallpaper and flooring and
    /// its decoration box: a sprite per decoration, named by the table's SpriteID. The home screen (UserHomeScene)
    /// held the list items' state backs and name colours, the sort menus' check marks and labels, a tab toggle per
    /// decoration type (the code finds the wallpaper one by the prefab's name; Unity numbers the copies), the
    /// placing pack and the grids hidden until an item is placed, and 35-unit grid cells. The list item prefab
    /// held one state object per DecorationCurrentStatType.
    /// </summary>
    private static void Home(string scene)
    {
        LogicDataManager data = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance;
        if ((scene != "UserHomeScene" && scene != "GameScene") || data == null)
        {
            return;
        }
        DecorationManager room = GameObject.Find("DecorationPrefab").AddComponent<DecorationManager>();
        room.transform.Find("Wallpaper").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/Home/Wallpaper");
        room.transform.Find("Flooring").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/Home/Flooring");
        DecorationBox box = room.DecorationBox;
        foreach (ElneFen.Logic.DecorationData deco in data.DecorationDataStorage.DecorationDataDict.Values)
        {
            System.Collections.Generic.List<Sprite>[] lists = { box.WallpaperSprites, box.FlooringSprites, box.WallDecorationSprites, box.RugSprites, box.FurnitureSprites };
            lists[deco.Type - (int)DecorationType.kWallpaper].Add(Resources.Load<Sprite>("Sprites/Decoration/" + deco.SpriteID));
        }
        if (scene != "UserHomeScene")
        {
            return;
        }
        UIUserHome home = GameObject.Find("UI Root/Canvas/UIUserHome").AddComponent<UIUserHome>();
        int states = System.Enum.GetValues(typeof(DecorationCurrentStatType)).Length;
        home.DecortaionBack = new Sprite[states];
        GameObject item = Resources.Load<GameObject>("Prefabs/UI/UIDecorationItem");
        GameObject[] stateObjects = new GameObject[states];
        for (int i = 0; i < states; i++)
        {
            home.DecortaionBack[i] = Resources.Load<Sprite>("Sprites/UI/DecorationBack" + i);
            stateObjects[i] = item.transform.Find("State/" + (DecorationCurrentStatType)i).gameObject;
        }
        SetField(item.GetComponent<UIDecorationItem>(), "m_currentStateGos", stateObjects);
        home.DecorationNameColor = new[] { Color.white, Color.gray };
        ((UICharacterList)GetField(home, "m_uiCharacterList")).GradeBackSprites = CharacterRows();
        GameObject sortGroup = ((GameObject)GetField(home, "m_sortGroupGo"));
        SetField(home, "m_sortCheckGos", new[] { sortGroup.transform.Find("Collected/Check").gameObject, sortGroup.transform.Find("Character/Check").gameObject });
        SortLabel(home, "m_textSortColleted", sortGroup.transform.Find("Collected"), "character.ui.sort.collected");
        SortLabel(home, "m_textCharacterType", sortGroup.transform.Find("Character"), "character.ui.sort.type");
        GameObject friendSortGroup = ((GameObject)GetField(home, "m_sortFriendGroupGo"));
        SetField(home, "m_sortFriendCheckGos", new[] { friendSortGroup.transform.Find("Grade/Check").gameObject, friendSortGroup.transform.Find("Type/Check").gameObject });
        SortLabel(home, "m_textFriendSortGrade", friendSortGroup.transform.Find("Grade"), "character.ui.sort.grade");
        SortLabel(home, "m_textFriendSortType", friendSortGroup.transform.Find("Type"), "character.ui.sort.type");
        // The character on/off buttons sit in their own group, which the friend's home hides.
        Transform characterButtons = home.transform.Find("CharacterButtons");
        ((GameObject)GetField(home, "m_buttonOnCharacter")).transform.SetParent(characterButtons, false);
        ((GameObject)GetField(home, "m_buttonOffCharacter")).transform.SetParent(characterButtons, false);
        Transform toggles = home.transform.Find("CollectionPanel/TogglesLayout");
        foreach (DecorationType type in System.Enum.GetValues(typeof(DecorationType)))
        {
            int n = type - DecorationType.kWallpaper;
            SetField(toggles.Find(n == 0 ? "UIDecoItemToggle" : "UIDecoItemToggle (" + n + ")").gameObject.AddComponent<UIDecoItemToggle>(), "m_decoType", type);
        }
        // The item being placed takes the drag that moves it: its event trigger hands the drag to the home screen.
        UnityEngine.UI.Image placing = home.transform.Find("SelectPanel/CurrentItemPack/CurrentItem").GetComponent<UnityEngine.UI.Image>();
        placing.raycastTarget = true;
        UnityEngine.EventSystems.EventTrigger.Entry beginDrag = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = UnityEngine.EventSystems.EventTriggerType.BeginDrag };
        beginDrag.callback.AddListener(home.OnBeginDrag);
        UnityEngine.EventSystems.EventTrigger.Entry drag = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = UnityEngine.EventSystems.EventTriggerType.Drag };
        drag.callback.AddListener(home.OnDrag);
        placing.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>().triggers.AddRange(new[] { beginDrag, drag });
        home.transform.Find("SelectPanel/CurrentItemPack").gameObject.SetActive(false);
        home.transform.Find("SelectPanel/WallPaperGrid").gameObject.SetActive(false);
        home.transform.Find("SelectPanel/FlooringGrid").gameObject.SetActive(false);
        string[] grids = { "FurnitureGrid", "RugGrid", "WallDecorationGrid" };
        int[] cells = { 60, 60, 80 };
        for (int g = 0; g < grids.Length; g++)
        {
            Transform grid = home.transform.Find("SelectPanel/" + grids[g]);
            grid.gameObject.SetActive(false);
            for (int i = 0; i < cells[g]; i++)
            {
                grid.Find("CellRound (" + i + ")").GetComponent<RectTransform>().sizeDelta = new Vector2(35f, 35f);
            }
        }
    }

    /// <summary>
    /// A sort menu's entry label: a localized label (StringBagElement) of that key, in its entry beside the
    /// entry's check mark.
    /// </summary>
    private static void SortLabel(object ui, string field, Transform entry, string key)
    {
        Transform label = ((Component)GetField(ui, field)).transform;
        label.SetParent(entry, false);
        SetField(label.gameObject.AddComponent<StringBagElement>(), "m_key", key);
    }

    private static object GetField(object target, string name)
    {
        return target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }

    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }

    private static void KinematicBody(Component view)
    {
        view.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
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

/*
 * Runs stage tutorials keyed by stage number and check type. Initialize loads the tutorial table
 * and the player's already-read keys. A caller asks CheckTutorial whether a step applies, then
 * calls ShowTutorial. That opens the tutorial UI and lifts the target (game object, UI element or
 * board tiles) onto the tutorial layer. A coroutine then waits for the ending condition. Chained
 * steps run one after another through NextTutorialID. The last step restores layers, records the
 * key by repeat type and switches the game state to StartItemSetting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PelbeLor.Library;

public class TutorialMananger : TMonoSingleton<TutorialMananger> {
    /// <summary>
    /// Tutorial data indexed by GetKey(stage, check type), built once in Initialize.
    /// </summary>
    private Dictionary<int, BPClient.Logic.TutorialData> m_stageTutorialPack;

    /// <summary>
    /// Layer the highlighted game object had before overGameObject moved it, used to put it back.
    /// </summary>
    private int                                 m_currentLayerNum;
    public  GameObject                          TutorialCamera;
    /// <summary>
    /// Parent and sibling index of a highlighted UI element, saved before SetOverUI so
    /// returnLayerTutorialObject can restore them.
    /// </summary>
    private Transform                           m_currentUITransformParent;
    private int                                 m_currentUISiblingIndex;
    private GameObject                          m_currentGameObject;
    private List<GameObject>                    m_currentBlockList;
    private BPClient.Logic.TutorialData         m_currentTutorialData;
    /// <summary>
    /// Tile indices parsed by overBlock. They are not cleared when a tutorial ends, so
    /// CheckIsThisTileForTutorial keeps matching them until the next block tutorial.
    /// </summary>
    private List<int>                           m_currentTileList;
    private UITutorial                          m_tutorialUI;
    private bool                                m_skipTutorial;
    private bool                                m_isShowingTutorial;
    private const float                         m_touchSkipTime = 3;
    private const int                           m_kGachaTutorialStage = 4;

    private const float                         m_blockArrowMargin = 15;
    private const string                        m_kGoalBackStr = "GoalBack";
    public const int                            KtutorialLayerNumber = 9;
    /// <summary>
    /// Keys that CheckTutorial refuses. It is filled from the user's read list and by
    /// saveTutorialRepeatType.
    /// </summary>
    private List<int>                           m_seenTutorialList;
    /// <summary>
    /// Key and repeat type come from CheckTutorial and are not changed by chained steps. The key
    /// saved at the end of a chain is therefore the first step's key.
    /// </summary>
    private int                                 m_currentTutorialKey;
    private Tutorial.RepeatType                 m_currentTutorialRepeatType;
    private const string                        m_kTutorialChashingKey = "TutorialChashingKey";
    /// <summary>
    /// True when a chained next step highlights the same object, so ShowTutorial leaves the
    /// existing highlight in place.
    /// </summary>
    private bool                                m_isSameOverObject;


    public bool IsShowingTutorial
    {
        get
        {
            return m_isShowingTutorial;
        }
    }

    /// <summary>
    /// Packs both values into one int. For example, stage 12 with a check type whose value is 2
    /// gives 20012. Keys stay apart only while stage numbers are in 0..9999.
    /// </summary>
    private int GetKey(int stageNum, Tutorial.CheckType type)
    {
        return stageNum + ((int)type * 10000);
    }

    public override void Initialize()
    {
        m_stageTutorialPack = new Dictionary<int, BPClient.Logic.TutorialData>();
        m_currentTileList = new List<int>();
        m_seenTutorialList = new List<int>();

        // Entries with the default check type are left out. Two entries with the same stage and
        // type would make Add throw.
        foreach (var tutorialData in LogicDataManager.Instance.TutorialDataStorage.TutorialDataPack)
        {
            if(tutorialData.Value.CheckType == Tutorial.CheckType.kDefaultValue)
            {
                continue;
            }

            m_stageTutorialPack.Add(GetKey(tutorialData.Value.StageNum, tutorialData.Value.CheckType), tutorialData.Value);
        }

        foreach (var item in UserManager.Instance.UserProperty.ReadTutorialList)
        {
            m_seenTutorialList.Add(item);
        }
    }

    public override void Destroy() { }

    /// <summary>
    /// Must run before CheckTutorial or ShowTutorial, since both call SetActive on this object.
    /// </summary>
    public void InitTutorialCamera()
    {
        TutorialCamera = GameObject.Find("TutorialCamera");
    }

    public bool CheckTutorial(int stageNum, Tutorial.CheckType cType)
    {
        // The camera is turned off on every call, including calls that return false.
        TutorialCamera.SetActive(false);

        if (m_isShowingTutorial == true)
        {
            return false;
        }

        // Start and clear tutorials apply only to normal stages.
        if (cType == Tutorial.CheckType.kGameStart || cType == Tutorial.CheckType.kGameClear)
        {
            if (StageManager.Instance.CurrentStageType != BPProtocol.PlayType.StageTypeNormal)
            {
                return false;
            }
        }

        m_currentTutorialData = null;
        m_currentTutorialKey = GetKey(stageNum, cType);

        if (m_seenTutorialList.Contains(m_currentTutorialKey))
        {
            return false;
        }

        // The pre-stage popup tutorial on the gacha stage also needs ClientDataManager to allow
        // it.
        if (stageNum == m_kGachaTutorialStage && cType == Tutorial.CheckType.kBeforeStagePopup)
        {
            if (ClientDataManager.Instance.IsGachaTutorialAble() == false)
            {
                return false;
            }
        }

        // Leaves m_currentTutorialData null when there is no entry, and ShowTutorial then does
        // nothing beyond enabling touch.
        m_stageTutorialPack.TryGetValue(m_currentTutorialKey, out m_currentTutorialData);

        m_skipTutorial = false;

        bool isChecked = m_currentTutorialData != null;

        if (isChecked == true)
        {
            m_currentTutorialRepeatType = m_currentTutorialData.RepeatType;
        }

        return isChecked;
    }

    public void ShowTutorial(bool isNext = false)
    {
        // Touch is enabled before the null check, so it happens even when no tutorial is shown.
        UIManager.Instance.TouchEnable();

        if (m_currentTutorialData == null)
        {
            return;
        }

        TutorialCamera.SetActive(true);

        m_isShowingTutorial = true;
        m_tutorialUI = (UITutorial)UIManager.Instance.Open(UIType.kTutorial, (int)SpawnType.Clone);

        m_tutorialUI.SetTutorialUI(m_currentTutorialData);

        if (m_currentTutorialData.OverObjectName != null && (m_currentTutorialData.ObjectType != Tutorial.ObjectType.kDefaultValue))
        {
            // The object is looked up by name, and its layer or parent is changed only for a fresh
            // target. A chained step with the same target reuses the highlight already in place.
            if (m_isSameOverObject == false)
            {
                m_currentGameObject = GameObject.Find(m_currentTutorialData.OverObjectName);

                switch (m_currentTutorialData.ObjectType)
                {
                    case Tutorial.ObjectType.kGameObject:
                        overGameObject(m_currentGameObject);
                        break;

                    case Tutorial.ObjectType.kUI:
                        m_currentUITransformParent = m_currentGameObject.transform.parent;
                        m_currentUISiblingIndex = m_currentGameObject.transform.GetSiblingIndex();
                        m_tutorialUI.SetOverUI(m_currentGameObject);
                        break;

                    case Tutorial.ObjectType.kBlock:
                    case Tutorial.ObjectType.kBlocks:
                        overBlock(m_currentTutorialData.OverObjectName);
                        break;

                    // A scene-change step records itself and returns before the touch-check
                    // coroutine starts, so no wait happens for it.
                    case Tutorial.ObjectType.kSceneChange:
                        int sceneNum = 0;
                        int.TryParse(m_currentTutorialData.OverObjectName, out sceneNum);

                        m_isShowingTutorial = false;
                        TutorialCamera.SetActive(false);
                        saveTutorialRepeatType();
                        return;
                }
            }


            // The arrow is placed even when the highlight is reused. For block steps getArrowPos
            // also replaces m_currentGameObject.
            if (m_currentTutorialData.ArrowDirection != Tutorial.ArrowDirection.kInvaild)
            {
                m_tutorialUI.SetArrow(getArrowPos(), m_currentTutorialData.ArrowDirection, m_currentTutorialData.ArrowSpriteID);
            }
        }
        StartCoroutine(tutorialTouchCheck());
    }

    /// <summary>
    /// Each frame it checks whether the current step has ended: a skip, a 3-second timeout for
    /// kWaitTime, or a release matching the step's object type. Then it either moves on to the next
    /// chained step or closes the whole tutorial.
    /// </summary>
    IEnumerator tutorialTouchCheck()
    {
        float timer = 0;
        bool onObject = false;

        while (true)
        {
            m_isShowingTutorial = true;
            // Waiting one frame before any check keeps input from the frame that opened the step
            // from ending it.
            yield return null;

            if (m_skipTutorial == true)
            {
                break;
            }

            if (m_currentTutorialData.EndType == Tutorial.EndType.kWaitTime)
            {
                timer += Time.deltaTime;

                if (timer >= m_touchSkipTime)
                {
                    break;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (m_currentTutorialData.EndType == Tutorial.EndType.kObjectClick ||
                    m_currentTutorialData.EndType == Tutorial.EndType.kWaitTime)
                {
                    Vector3 mousePos = Input.mousePosition;
                    // A zero-direction raycast works as a point test at the release position.
                    RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(mousePos), Vector2.zero);

                    if (hit.collider != null)
                    {
                        // Only hits on the tutorial layer count, which means only objects this
                        // manager highlighted.
                        if (hit.collider.gameObject.layer == KtutorialLayerNumber)
                        {
                            if (m_currentTutorialData.ObjectType == Tutorial.ObjectType.kBlock)
                            {
                                // For kBlock, m_currentGameObject is the tile getArrowPos found
                                // when the arrow was placed. The release is passed on to
                                // GameManager so the click also acts as a move.
                                if (m_currentGameObject == hit.collider.gameObject)
                                {
                                    GameManager.Instance.OnInputEnd(mousePos);
                                    break;
                                }
                            }
                            else if (m_currentTutorialData.ObjectType == Tutorial.ObjectType.kBlocks)
                            {
                                for (int i = 0; i < m_currentBlockList.Count; ++i)
                                {
                                    if (m_currentBlockList[i] == hit.collider.gameObject)
                                    {
                                        onObject = true;
                                        GameManager.Instance.OnInputEnd(mousePos);
                                        break;
                                    }
                                }
                                if (onObject)
                                {
                                    break;
                                }
                            }
                            else if (m_currentTutorialData.ObjectType == Tutorial.ObjectType.kGameObject)
                            {
                                if (SceneManager.Instance.CurrentScene == SceneType.kMain)
                                {
                                    StageMapManager.Instance.TutorialObjectClick();
                                    break;
                                }
                            }
                            else
                            {
                                // Any other object type ends on any hit on the tutorial layer.
                                break;
                            }
                        }
                    }

                    if (m_currentTutorialData.ObjectType == Tutorial.ObjectType.kUI)
                    {
                        // A UI step ends only when the highlighted element is selected and a UI
                        // raycast at the release point hits its Image, or one of its child Images
                        // if it has none.
                        if (EventSystem.current.currentSelectedGameObject == m_currentGameObject)
                        {
                            PointerEventData PointerEvent = new PointerEventData(EventSystem.current);
                            PointerEvent.position = mousePos;

                            List<RaycastResult> results = new List<RaycastResult>();
                            EventSystem.current.RaycastAll(PointerEvent, results);

                            Image image = m_currentGameObject.GetComponent<Image>();

                            bool isOnObjectUI = false;

                            if (image == null)
                            {
                                Image[] images = m_currentGameObject.GetComponentsInChildren<Image>();

                                foreach (var item in images)
                                {
                                    RaycastResult result = results.Find(x => x.gameObject == item.gameObject);
                                    // RaycastResult is a struct, so a failed Find returns a
                                    // default value whose gameObject is null.
                                    if (result.gameObject != null)
                                    {
                                        isOnObjectUI = true;
                                    }
                                }
                            }
                            else
                            {
                                RaycastResult result = results.Find(x => x.gameObject == image.gameObject);
                                if (result.gameObject != null)
                                {
                                    isOnObjectUI = true;
                                }
                            }
                            if (isOnObjectUI)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // End types other than click and wait-time end on any release.
                    break;
                }
            }
        }

        m_isSameOverObject = false;

        // A skip bypasses the touch-disable delay and any chained steps, and goes straight to
        // closing.
        if (m_skipTutorial == false)
        {
            m_tutorialUI.DisableTutorialTouch(false, m_currentTutorialData.DisableTouchTime > 0.5f);

            if (m_currentTutorialData.NextTutorialID != 0)
            {
                int nextKey = m_currentTutorialData.NextTutorialID;
                BPClient.Logic.TutorialData data = null;
                // The next step is looked up by ID in the full table, not by the stage/type key. A
                // missing ID leaves data null, and the next line then fails.
                LogicDataManager.Instance.TutorialDataStorage.TutorialDataPack.TryGetValue(nextKey, out data);

                // The highlight is kept only when the next step targets the same name and this
                // step has no touch-disable time.
                if (m_currentTutorialData.OverObjectName != data.OverObjectName || m_currentTutorialData.DisableTouchTime != 0.0f)
                {
                    returnLayerTutorialObject();
                }
                else
                {
                    m_isSameOverObject = true;
                }

                yield return Yielders.WaitForSeconds(m_currentTutorialData.DisableTouchTime);

                m_tutorialUI.Close();
                m_currentTutorialData = data;
                ShowTutorial(true);

                // This coroutine stops here, and ShowTutorial starts a new one for the next step.
                yield break;
            }
            else
            {
                yield return Yielders.WaitForSeconds(m_currentTutorialData.DisableTouchTime);
            }
        }

        m_tutorialUI.Close();

        if (m_currentTutorialData.OverObjectName != null && (m_currentTutorialData.ObjectType != Tutorial.ObjectType.kDefaultValue))
        {
            returnLayerTutorialObject();
        }

        saveTutorialRepeatType();
        m_tutorialUI.Close();

        GameManager.Instance.ChangeGameState(GameState.StartItemSetting);

        TutorialCamera.SetActive(false);
        m_isShowingTutorial = false;
    }

    /// <summary>
    /// Undoes the highlight made in ShowTutorial for the current object type.
    /// </summary>
    void returnLayerTutorialObject()
    {
        switch (m_currentTutorialData.ObjectType)
        {
            case Tutorial.ObjectType.kGameObject:
                returnGameObjectLayer(m_currentGameObject);
                break;

            case Tutorial.ObjectType.kUI:
                m_currentGameObject.transform.SetParent(m_currentUITransformParent);

                // The saved sibling index is restored only for the element named GoalBack; other
                // UI elements get their parent back but not their order.
                if (m_currentGameObject.name.Equals(m_kGoalBackStr))
                {
                    m_currentGameObject.transform.SetSiblingIndex(m_currentUISiblingIndex);
                }
                break;

            case Tutorial.ObjectType.kBlock:
            case Tutorial.ObjectType.kBlocks:
                returnBlockLayer();
                break;
        }
    }

    /// <summary>
    /// kNone keys are blocked and also saved to the user's read list. kOnce keys are blocked only
    /// in this manager's list, which Initialize rebuilds from the saved list. Other repeat types
    /// add nothing, so the tutorial can show again.
    /// </summary>
    private void saveTutorialRepeatType()
    {
        if (m_currentTutorialRepeatType == Tutorial.RepeatType.kNone)
        {
            m_seenTutorialList.Add(m_currentTutorialKey);
            UserManager.Instance.AddReadTutorial(m_currentTutorialKey);
        }
        else if (m_currentTutorialRepeatType == Tutorial.RepeatType.kOnce)
        {
            m_seenTutorialList.Add(m_currentTutorialKey);
        }

        m_currentTutorialRepeatType = Tutorial.RepeatType.kInvaild;
        m_currentTutorialKey = 0;
    }

    private void overGameObject(GameObject go)
    {
        m_currentLayerNum = go.layer;

        BPUtillity.SetLayerRecursively(go, KtutorialLayerNumber);
    }

    private void returnGameObjectLayer(GameObject go)
    {
        BPUtillity.SetLayerRecursively(go, m_currentLayerNum);
    }

    /// <summary>
    /// Parses a comma- or space-separated list of tile indices. For example, "12, 13 14" gives 12,
    /// 13 and 14. A non-numeric entry makes int.Parse throw.
    /// </summary>
    private void overBlock(string blockID)
    {
        char[] delimiterChars = { ',', ' ' };
        string[] tmpList = blockID.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);

        m_currentTileList.Clear();

        for (int i = 0; i < tmpList.Length; ++i)
        {
            m_currentTileList.Add(int.Parse(tmpList[i]));
        }

        m_currentBlockList = GameManager.Instance.m_tileBoard.ChangeLayerTargetTiles(m_currentTileList, KtutorialLayerNumber);
    }

    private void returnBlockLayer()
    {
        // Block objects are put on layer 0, not on the layer they had before.
        for (int i = 0;  i < m_currentBlockList.Count; ++i)
        {
            BPUtillity.SetLayerRecursively(m_currentBlockList[i], 0);
        }
        m_currentBlockList.Clear();
    }

    public bool CheckIsThisTileForTutorial(int tileIndex)
    {
        if (m_currentTileList.Contains(tileIndex))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts from the target's position and moves the arrow to an edge based on ArrowDirection.
    /// For a sprite 2 units wide at x=1 with kLeft, the arrow goes to 1 + 2 × 0.5 = 2. For UI the
    /// offset uses 1 minus the rect's pivot, so a left-pivoted rect (pivot x 0) gets its full width
    /// added.
    /// </summary>
    private Vector3 getArrowPos()
    {
        Vector3 arrowPos = Vector3.zero;
        Vector2 objectSize = Vector2.zero;
        Vector2 gameObjectPivot = new Vector2(0.5f, 0.5f);

        if (m_currentTutorialData.ObjectType == Tutorial.ObjectType.kGameObject)
        {
            SpriteRenderer spriteRenderer = m_currentGameObject.transform.GetComponent<SpriteRenderer>();
            arrowPos = m_currentGameObject.transform.position;
            objectSize = new Vector2(spriteRenderer.sprite.bounds.size.x * m_currentGameObject.transform.localScale.x, spriteRenderer.sprite.bounds.size.y * m_currentGameObject.transform.localScale.y);
        }
        else if (m_currentTutorialData.ObjectType == Tutorial.ObjectType.kUI)
        {
            RectTransform rectTransform = m_currentGameObject.transform.GetComponent<RectTransform>();

            gameObjectPivot = Vector2.one - rectTransform.pivot;
            arrowPos = rectTransform.position;
            objectSize = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
        }
        else if (m_currentTutorialData.ObjectType == Tutorial.ObjectType.kBlock
                || m_currentTutorialData.ObjectType == Tutorial.ObjectType.kBlocks)
        {
            // If no tile is found, arrowPos stays at zero and only the margin offset is applied.
            m_currentGameObject = GameManager.Instance.m_tileBoard.GetTutorialTileObject(m_currentTutorialData.BlockArrowPosition);
            if(m_currentGameObject != null)
            {
                arrowPos = m_currentGameObject.transform.position;
                
            }
            objectSize = new Vector2(m_blockArrowMargin, m_blockArrowMargin);
        }

        switch (m_currentTutorialData.ArrowDirection)
        {
            case Tutorial.ArrowDirection.kLeft:
                arrowPos.x += objectSize.x * gameObjectPivot.x;
                break;
            case Tutorial.ArrowDirection.kRight:
                arrowPos.x -= objectSize.x * gameObjectPivot.x;
                break;
            case Tutorial.ArrowDirection.kDown:
                arrowPos.y += objectSize.y * gameObjectPivot.y;
                break;
            // kUp keeps the object's own position.
            case Tutorial.ArrowDirection.kUp:
                break;
            // kBlock places the arrow one margin right and one margin down from the tile: 15 units
            // on each axis.
            case Tutorial.ArrowDirection.kBlock:
                arrowPos.x += objectSize.x;
                arrowPos.y -= objectSize.y;
                break;
        }
        return arrowPos;
    }

    /// <summary>
    /// The running touch-check loop sees m_skipTutorial on its next frame and goes straight to the
    /// close-down path.
    /// </summary>
    public void SkipTutorial()
    { 
        m_skipTutorial = true;
        StopCoroutine(tutorialTouchCheck());
    }
}

/*
 * Manages one vertical map page that is reused for different map indices. Initialize caches
 * children and hides the page. The SetStageMap coroutine shows it, rebuilds decorations and bonus
 * icons from the map data, and grows or shrinks the pooled StageIcon list to the data's count. It
 * then numbers stages after those on earlier maps, loads the background and places the page at
 * index times map height. UpdateStageIconList refreshes every icon and the clouds, which cover the
 * page while its first stage is beyond the playable range. DisableMap hides the page, remembers
 * the background sprite name and resets the index to -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BPClient.Logic;
using PelbeLor.Library;
using UnityEngine;

public class StageMap : MonoBehaviour
{
    /// <summary>
    /// Reused across maps: entries are added or removed to match the data, not rebuilt.
    /// </summary>
    public List<StageIcon> m_stageList;
    private List<GameObject> m_objectPrefabList;
    private Animator m_animator;
    private Transform m_stageIconsTrans;
    private GameObject m_clouds;
    private Transform m_objectPrefabsTrans;
    private Transform m_bonusStagesTrans;
    private SpriteRenderer m_bgSpirteRenderer;

    readonly private int m_kIsCloudOpen = Animator.StringToHash("IsCloudOpen");

    /// <summary>
    /// -1 means no map is shown; SetStageMap sets it and DisableMap resets it.
    /// </summary>
    private int m_stageMapIndex = -1;

    /// <summary>
    /// Name of the background sprite that was showing when DisableMap cleared it.
    /// </summary>
    private string m_preSpriteName;

    private List<BonusStageIcon> m_bonusStageIconList;

    public int StageCount
    {
        get { return this.m_stageList.Count; }
    }

    public Sprite BgSprite
    {
        get
        {
            return this.m_bgSpirteRenderer.sprite;
        }
    }

    public int StageMapIndex
    {
        get
        {
            return this.m_stageMapIndex;
        }
    }

    public string PreSpriteName
    {
        get
        {
            return this.m_preSpriteName;
        }
    }

    public BonusStageIcon BonusStageIcon
    {
        get
        {
            // Returns the first bonus icon; the list indexer throws if the current map has none.
            return this.m_bonusStageIconList[0];
        }
    }

    public void Initialize()
    {
        this.m_stageList = new List<StageIcon>();
        this.m_objectPrefabList = new List<GameObject>();
        this.m_bonusStageIconList = new List<BonusStageIcon>();
        this.m_clouds = transform.FindChild("Clouds").gameObject;
        this.m_animator = this.m_clouds.GetComponent<Animator>();

        this.m_stageIconsTrans = transform.FindChild("StageIcons");
        // Decoration prefabs are parented without keeping world position, so their own local
        // transforms apply.
        this.m_objectPrefabsTrans = transform.FindChild("ObjectPrefabs");    // All objects should locate itself on local.
        this.m_bonusStagesTrans = transform.FindChild("BonusStages");

        this.m_bgSpirteRenderer = transform.FindChild("BG").GetComponent<SpriteRenderer>();

        // The page stays hidden until SetStageMap activates it.
        this.gameObject.SetActive(false);
    }

    public void UpdateStageIconList()
    {
        foreach (var stageIcon in this.m_stageList)
        {
            stageIcon.UpdateStageInfo();
        }

        UpdateClouds();
    }

    public IEnumerator SetStageMap(int stageMapIndex, bool isScrollLoad = true)
    {
        // The page is activated even when the index has no data; in that case nothing else
        // changes.
        this.gameObject.SetActive(true);

        if (LogicDataManager.Instance.StageMapDataStorage.StageMapDataPack.TryGetValue(stageMapIndex, out var stageMapData) == true)
        {
            this.m_stageMapIndex = stageMapIndex;
            this.gameObject.name = string.Format("StageMap{0}", this.StageMapIndex);

            // Object Release
            foreach (GameObject gameObject in this.m_objectPrefabList)
            {
                GameObject.Destroy(gameObject);
            }

            foreach (var bonusStage in this.m_bonusStageIconList)
            {
                GameObject.Destroy(bonusStage.gameObject);
            }

            // Destroy takes effect later, so the lists are cleared here to drop the references
            // right away.
            this.m_objectPrefabList.Clear();
            this.m_bonusStageIconList.Clear();

            // Instantiate Object
            for (int i = 0; i < stageMapData.ObjectPrefabList.Count; i++)
            {
                // Resource Path
                GameObject objectPrefab = GameObject.Instantiate(ResourceManager.Instance.Load<GameObject>(string.Format("Prefabs/Objects/{0}", stageMapData.ObjectPrefabList[i])));

                objectPrefab.transform.SetParent(this.m_objectPrefabsTrans, false);
                this.m_objectPrefabList.Add(objectPrefab);
            }

            for (int i = 0; i < stageMapData.BonusPrefabList.Count; i++)
            {
                GameObject bonusPrefab = GameObject.Instantiate(ResourceManager.Instance.Load<GameObject>(string.Format("Prefabs/StageMap/{0}", stageMapData.BonusPrefabList[i])));

                bonusPrefab.transform.SetParent(this.m_bonusStagesTrans);
                // Parenting keeps world position, but this local position from data then overrides
                // it.
                bonusPrefab.transform.localPosition = new Vector3(stageMapData.BonusPrefabXPosList[i], stageMapData.BonusPrefabYPosList[i], 0f);

                BonusStageIcon bonusStageIcon = bonusPrefab.GetComponent<BonusStageIcon>();
                // The bonus number is the map index + 1, e.g. map 0 holds bonus stage 1.
                bonusStageIcon.Initialize(stageMapIndex + 1);
                bonusStageIcon.UpdateStageInfo();

                this.m_bonusStageIconList.Add(bonusStageIcon);
            }

            // Resizes the pool to the data's count: 10 icons with 8 positions removes the last 2,
            // and 8 icons with 10 positions adds 2.
            if (this.m_stageList.Count > stageMapData.StagePositionXList.Count)
            {
                int deleteCount = this.m_stageList.Count - stageMapData.StagePositionXList.Count;

                for (int i = 0; i < deleteCount; i++)
                {
                    StageIcon stageIcon = this.m_stageList[this.m_stageList.Count - 1];
                    this.m_stageList.RemoveAt(this.m_stageList.Count - 1);
                    GameObject.Destroy(stageIcon.gameObject);
                }
            }
            else
            {
                int createCount = stageMapData.StagePositionXList.Count - this.m_stageList.Count;

                for (int i = 0; i < createCount; i++)
                {
                    var stagePrefab = GameObject.Instantiate(ResourceManager.Instance.Load<GameObject>("Prefabs/StageMap/StageIcon"));
                    stagePrefab.transform.SetParent(this.m_stageIconsTrans);
                    this.m_stageList.Add(stagePrefab.GetComponent<StageIcon>());
                }
            }

            // First stage number is 1 plus the stage counts of all earlier maps, e.g. earlier maps
            // of 10 and 12 give 23. This needs data for every index below stageMapIndex.
            int baseStageNumber = 1;

            for (int i = 0; i < stageMapIndex; i++)
            {
                baseStageNumber += LogicDataManager.Instance.StageMapDataStorage.StageMapDataPack[i].StagePositionXList.Count;
            }


            // Update StageTransform
            for (int i = 0; i < stageMapData.StagePositionXList.Count; i++)
            {
                this.m_stageList[i].transform.localPosition = new Vector3(stageMapData.StagePositionXList[i], stageMapData.StagePositionYList[i], 0f);

                // Sprite lists repeat by modulo, e.g. with 3 enabled sprites, position 4 uses
                // sprite 1.
                this.m_stageList[i].Initialize(baseStageNumber + i,
                    SpriteManager.Instance.GetStageIconSprite(stageMapData.EnableStageIconList[i % stageMapData.EnableStageIconList.Count]),
                    SpriteManager.Instance.GetStageIconSprite(stageMapData.DisableStageIconList[i % stageMapData.DisableStageIconList.Count]));
                this.m_stageList[i].UpdateStageInfo();
            }

            // Scroll loads on devices that are not low on memory start the background load without
            // waiting for it; other loads wait for it to finish.
            if(isScrollLoad == true && SystemManager.Instance.IsLowMemoryDevice == false)
            {
                StartCoroutine(StageMapManager.Instance.LoadBgSprite(stageMapIndex, stageMapData.BgResourceStr, this.m_bgSpirteRenderer, isScrollLoad));
            }
            else
            {
                yield return StartCoroutine(StageMapManager.Instance.LoadBgSprite(stageMapIndex, stageMapData.BgResourceStr, this.m_bgSpirteRenderer, isScrollLoad));
            }

            // Position
            transform.LocalPositionSetY(stageMapIndex * StageMapManager.kMapHeight);
        }
    }

    /// <summary>
    /// Uses the first stage, so the list must not be empty. With isClear the test also counts
    /// equality, e.g. first stage 11 and max 11 gives false normally but true with isClear. The
    /// result is returned to the caller.
    /// </summary>
    public bool UpdateClouds(bool isClear = false)
    {
        bool isActive = false;

        if (isClear == false)
        {
            isActive = this.m_stageList[0].StageNumber > ClientDataManager.Instance.MaxPlayAbleStage;
        }
        else
        {
            isActive = this.m_stageList[0].StageNumber >= ClientDataManager.Instance.MaxPlayAbleStage;
        }

        this.m_clouds.SetActive(isActive);

        return isActive;
    }

    public void PlayCloudOpen()
    {
        // Sets the animator flag, then passes a clouds-off callback and 1.8 to SleepEndEvent.
        this.m_animator.SetBool(m_kIsCloudOpen, true);

        StartCoroutine(BPUtillity.SleepEndEvent(() =>
        {
            this.m_clouds.SetActive(false);
        }, 1.8f));
    }

    public void DisableMap()
    {
        this.gameObject.SetActive(false);
        
        if(this.m_bgSpirteRenderer.sprite != null)
        {
            // The name is saved before the sprite reference is cleared below.
            this.m_preSpriteName = this.m_bgSpirteRenderer.sprite.name;
        }

        this.m_bgSpirteRenderer.sprite = null;
        this.m_stageMapIndex = -1;
    }
}

/*
 * Owns one storage object per data table and hands each out through a read-only property. The two
 * early tables are built in Initialize and every other table only in LoadLogicData, so a property
 * of the second group returns null until that call has run. Each storage is built from the same
 * folder prefix.
 */
using BPClient.Logic;
using ElneFen.Logic;
using PelbeLor.Library;

/// <summary>
/// Loads and holds the logic data tables.
/// The scene data and the string bag load when the manager is created, because scene changes and
/// the server status check read them before the login scene runs LoadLogicData; the other tables
/// load in LoadLogicData. Every table is local data: a plist TextAsset under Resources/LogicData.
/// </summary>
public class LogicDataManager : TMonoSingleton<LogicDataManager>
{
	#region Field
	/// <summary>
	/// Resources folder of the tables, put in front of each table name.
	/// </summary>
	private const string m_kLocalDataPath = "LogicData/";

	/// <summary>
	/// Built in Initialize, so these two are usable before LoadLogicData; StringBagStorage's
	/// constructor takes only the path, unlike every other storage here.
	/// </summary>
	private SceneDataStorage m_sceneDataStorage;
	private StringBagStorage m_stringBagStorage;

	/// <summary>
	/// Null until LoadLogicData runs; every field from here down is assigned there and nowhere else
	/// in this class.
	/// </summary>
	private CharacterDataStorage m_characterDataStorage;
	private SkillDataStorage m_skillDataStorage;
	private GameConstantsDataStorage m_gameConstantsDataStorage;
	private StageMapDataStorage m_stageMapDataStorage;
	private BonusStageDataStorage m_bonusStageDataStorage;
	private ItemInfoDataStorage m_itemInfoDataStorage;
	private StoreStockDataStorage m_storeStockDataStorage;
	private IAPDataStorage m_iapDataStorage;
	private GachaStockDataStorage m_gachaStockDataStorage;
	private CharacterCombineDataStorage m_characterCombineDataStorage;
	private CharacterCollectionDataStorage m_characterCollectionDataStorage;
	private DecorationDataStorage m_decorationDataStorage;
	private NpcDecorationDataStorage m_npcDecorationDataStorage;
	private MissionDataStorage m_missionDataStorage;
	private AchievementDataStorage m_achievementDataStorage;
	private TutorialDataStorage m_tutorialDataStorage;
	private DailyRewardDataStorage m_dailyRewardDataStorage;
	private EventPopupDataStorage m_eventPopupDataStorage;
	private MagicHatDefaultSpawnTableStorage m_magicHatDefaultSpawnTableStorage;
	private DefaultGiveDataStorage m_defaultGiveDataStorage;
	private SocialConfigDataStorage m_socialConfigDataStorage;
	private PackageTableDataStorage m_packageTableDataStorage;
	private RandomTableDataStorage m_randomTableDataStorage;
	#endregion

	#region Property
	/// <summary>
	/// These two are valid from Initialize on; the properties below them return their field as it
	/// stands, so reading one before LoadLogicData gives null, not an error.
	/// </summary>
	public SceneDataStorage SceneDataStorage { get { return m_sceneDataStorage; } }
	public StringBagStorage StringBagStorage { get { return m_stringBagStorage; } }

	public CharacterDataStorage CharacterDataStorage { get { return m_characterDataStorage; } }
	public SkillDataStorage SkillDataStorage { get { return m_skillDataStorage; } }
	public GameConstantsDataStorage GameConstantsDataStorage { get { return m_gameConstantsDataStorage; } }
	public StageMapDataStorage StageMapDataStorage { get { return m_stageMapDataStorage; } }
	public BonusStageDataStorage BonusStageDataStorage { get { return m_bonusStageDataStorage; } }
	public ItemInfoDataStorage ItemInfoDataStorage { get { return m_itemInfoDataStorage; } }
	public StoreStockDataStorage StoreStockDataStorage { get { return m_storeStockDataStorage; } }
	public IAPDataStorage IAPDataStorage { get { return m_iapDataStorage; } }
	public GachaStockDataStorage GachaStockDataStorage { get { return m_gachaStockDataStorage; } }
	public CharacterCombineDataStorage CharacterCombineDataStorage { get { return m_characterCombineDataStorage; } }
	public CharacterCollectionDataStorage CharacterCollectionDataStorage { get { return m_characterCollectionDataStorage; } }
	public DecorationDataStorage DecorationDataStorage { get { return m_decorationDataStorage; } }
	public NpcDecorationDataStorage NpcDecorationDataStorage { get { return m_npcDecorationDataStorage; } }
	public MissionDataStorage MissionDataStorage { get { return m_missionDataStorage; } }
	public AchievementDataStorage AchievementDataStorage { get { return m_achievementDataStorage; } }
	public TutorialDataStorage TutorialDataStorage { get { return m_tutorialDataStorage; } }
	public DailyRewardDataStorage DailyRewardDataStorage { get { return m_dailyRewardDataStorage; } }
	public EventPopupDataStorage EventPopupDataStorage { get { return m_eventPopupDataStorage; } }
	public MagicHatDefaultSpawnTableStorage MagicHatDefaultSpawnTableStorage { get { return m_magicHatDefaultSpawnTableStorage; } }
	public DefaultGiveDataStorage DefaultGiveDataStorage { get { return m_defaultGiveDataStorage; } }
	public SocialConfigDataStorage SocialConfigDataStorage { get { return m_socialConfigDataStorage; } }
	public PackageTableDataStorage PackageTableDataStorage { get { return m_packageTableDataStorage; } }
	public RandomTableDataStorage RandomTableDataStorage { get { return m_randomTableDataStorage; } }
	#endregion

	#region Mono
	/// <summary>
	/// Each call builds fresh instances, so a second call replaces the earlier scene data and
	/// string bag rather than reusing them.
	/// </summary>
	public override void Initialize()
	{
		m_sceneDataStorage = new SceneDataStorage(m_kLocalDataPath, true);
		m_stringBagStorage = new StringBagStorage(m_kLocalDataPath);
	}

	public override void Destroy()
	{
	}
	#endregion

	#region Public Method
	/// <summary>
	/// Builds every other table; a second call loads them again.
	/// </summary>
	public void LoadLogicData()
	{
		// Builds the tables one by one in this order. A constructor that throws ends the method
		// there and leaves every later field unassigned: null on a first call, or the previous
		// instance on a later call.
		m_characterDataStorage = new CharacterDataStorage(m_kLocalDataPath, true);
		m_skillDataStorage = new SkillDataStorage(m_kLocalDataPath, true);
		m_gameConstantsDataStorage = new GameConstantsDataStorage(m_kLocalDataPath, true);
		m_stageMapDataStorage = new StageMapDataStorage(m_kLocalDataPath, true);
		m_bonusStageDataStorage = new BonusStageDataStorage(m_kLocalDataPath, true);
		m_itemInfoDataStorage = new ItemInfoDataStorage(m_kLocalDataPath, true);
		m_storeStockDataStorage = new StoreStockDataStorage(m_kLocalDataPath, true);
		m_iapDataStorage = new IAPDataStorage(m_kLocalDataPath, true);
		m_gachaStockDataStorage = new GachaStockDataStorage(m_kLocalDataPath, true);
		m_characterCombineDataStorage = new CharacterCombineDataStorage(m_kLocalDataPath, true);
		m_characterCollectionDataStorage = new CharacterCollectionDataStorage(m_kLocalDataPath, true);
		m_decorationDataStorage = new DecorationDataStorage(m_kLocalDataPath, true);
		m_npcDecorationDataStorage = new NpcDecorationDataStorage(m_kLocalDataPath, true);
		m_missionDataStorage = new MissionDataStorage(m_kLocalDataPath, true);
		m_achievementDataStorage = new AchievementDataStorage(m_kLocalDataPath, true);
		m_tutorialDataStorage = new TutorialDataStorage(m_kLocalDataPath, true);
		m_dailyRewardDataStorage = new DailyRewardDataStorage(m_kLocalDataPath, true);
		m_eventPopupDataStorage = new EventPopupDataStorage(m_kLocalDataPath, true);
		m_magicHatDefaultSpawnTableStorage = new MagicHatDefaultSpawnTableStorage(m_kLocalDataPath, true);
		m_defaultGiveDataStorage = new DefaultGiveDataStorage(m_kLocalDataPath, true);
		m_socialConfigDataStorage = new SocialConfigDataStorage(m_kLocalDataPath, true);
		m_packageTableDataStorage = new PackageTableDataStorage(m_kLocalDataPath, true);
		// A new table needs its field, its property and a line here, or a line in Initialize if it
		// must exist before login.
		m_randomTableDataStorage = new RandomTableDataStorage(m_kLocalDataPath, true);
	}
	#endregion
}

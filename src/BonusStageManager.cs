/*
 * Loads bonus stage specs from a protobuf-serialized TextAsset and answers lookups by stage
 * number. Initialize uses the inspector-assigned asset, or takes it from the "stagedata" asset
 * bundle when that field is unset. It then deserializes the asset into
 * ProtoBufClientData.StageSpec items and wraps and initializes each one as a StageSpec.
 */
using System.IO;
using System.Collections.Generic;
using ProtoBufClientData;
using PelbeLor.Library;
using UnityEngine;

public class BonusStageManager : TMonoSingleton<BonusStageManager> {

	#region Field
	private List<StageSpec> m_bonusStageSpecs = new List<StageSpec>();

	public TextAsset m_stageDataTextAsset;
	#endregion

	#region Property
	public List<StageSpec> BonusStageSpecs { get { return m_bonusStageSpecs; } }

	public int MapMaxIndex
	{
		get
		{
			// This is the count of the stage map data pack, not of the bonus specs.
			return LogicDataManager.Instance.StageMapDataStorage.StageMapDataPack.Count;
		}
	}
	#endregion

	#region Public Method
	public void SaveData()
	{
	}
	
	public bool LoadData(TextAsset textAsset)
	{
		using (MemoryStream memstream = new MemoryStream(textAsset.bytes))
		{
			ProtoBufClientData_Compiler model = new ProtoBufClientData_Compiler();
			var list = (List<ProtoBufClientData.StageSpec>)model.Deserialize(memstream, null, typeof(List<ProtoBufClientData.StageSpec>));

			// Each item is appended, so a second LoadData keeps earlier specs and can add
			// duplicate numbers.
			foreach (var item in list) {
				var stageSpec = new StageSpec (item);
				stageSpec.Initialize ();

				m_bonusStageSpecs.Add (stageSpec);
			}
		}

		return true;
	}
	
	public StageSpec GetStageSpec(int stageNum)
	{
		// This is a linear search, and the first spec with the number wins. When no spec has that
		// number, it logs a warning and returns null.
		var stageSpec = m_bonusStageSpecs.Find(spec => spec.Number == stageNum);
		
		if (stageSpec == null)
		{
			Logger.LogWarning("stage Num : " + stageNum + " doesn't exists!", "#000000");
		}
		
		return stageSpec;
	}
	
	public override void Initialize()
	{
		if( m_stageDataTextAsset == null ){
			m_stageDataTextAsset = AssetBundleDownLoader.Instance.GetAsset<TextAsset>("stagedata","BonusStageData");
		}

		LoadData(m_stageDataTextAsset);
	}

	public override void Destroy()
	{
	}

	public void SetStageSpecs(List<StageSpec> specs)
	{
		// The list is taken by reference, so later LoadData calls append to the caller's list.
		m_bonusStageSpecs = specs;
	}
	
	#endregion

}

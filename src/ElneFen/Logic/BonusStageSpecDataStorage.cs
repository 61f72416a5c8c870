/*
 * Reads a protobuf-serialized list of StageSpec records from a bytes file on disk and indexes them
 * by each record's Number. The constructor appends the fixed file name to the given path and loads
 * at once, so the dictionary is ready when construction returns; a later Load call replaces it
 * entirely.
 */
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;
using System.IO;
using ProtoBuf;
using ProtoBufClientData;

namespace ElneFen.Logic
{
	/// <summary>
	/// Reserved StageSpec Datas
	/// </summary>
	public class BonusStageSpecDataStorage : ILogicDataStorage
	{
		private const string m_kStageByteFileName = "BonusStageData.bytes";
		
		private Dictionary<int, ProtoBufClientData.StageSpec> m_stageSpecDataDict;

		/// <summary>
		/// Stage Row DataDict 
		/// </summary>
		public Dictionary<int, ProtoBufClientData.StageSpec> StageSpecDataDict
		{
			get { return m_stageSpecDataDict; }
		}

		public BonusStageSpecDataStorage(string path)
		{
			Load (path + m_kStageByteFileName);	
		}

		/// <summary>
		/// Load bonus stage byte file
		/// </summary>
		/// <param name="path"> byte file path</param>
		public void Load(string path)
		{
			m_stageSpecDataDict = new Dictionary<int, ProtoBufClientData.StageSpec>();

			using (var bytes = new MemoryStream(File.ReadAllBytes(path)))
			{
				ProtoBufClientData_Compiler model = new ProtoBufClientData_Compiler();
				List<ProtoBufClientData.StageSpec> dataList = (List<ProtoBufClientData.StageSpec>)model.Deserialize(bytes, null, typeof(List<ProtoBufClientData.StageSpec>));
				
				// Add throws on a repeated Number, so every StageSpec in the file must carry a
				// distinct number or the load stops partway.
				dataList.ForEach(x => { m_stageSpecDataDict.Add(x.Number, x); } );
			}
		}
	}
}

/*
 * Reads StageData.bytes from a file under path and deserializes it with
 * ProtoBufClientData_Compiler into a list of StageSpec, indexed by each spec's Number. Unlike the
 * PList storages it implements ILogicDataStorage directly and reads the file system in every case.
 */
using System.IO;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBufClientData;

namespace ElneFen.Logic
{
    public class StageSpecDataStorage : ILogicDataStorage
    {
        private const string m_kStageByteFileName = "StageData.bytes";
        private Dictionary<int, ProtoBufClientData.StageSpec> m_stageSpecDataDict;

        public StageSpecDataStorage(string path)
        {
            Load(path + m_kStageByteFileName);
        }

        public Dictionary<int, ProtoBufClientData.StageSpec> StageSpecDataDict
        {
            get { return m_stageSpecDataDict; }
        }

        public void Load(string path)
        {
            m_stageSpecDataDict = new Dictionary<int, ProtoBufClientData.StageSpec>();

            using (var memStream = new MemoryStream(File.ReadAllBytes(path)))
            {
                var compiler = new ProtoBufClientData_Compiler();
                var stageSpecList = (List<ProtoBufClientData.StageSpec>)compiler.Deserialize(memStream, null, typeof(List<ProtoBufClientData.StageSpec>));
                // A repeated Number makes Add throw, leaving the dictionary partly filled.
                stageSpecList.ForEach(x => m_stageSpecDataDict.Add(x.Number, x));
            }
        }
    }
}

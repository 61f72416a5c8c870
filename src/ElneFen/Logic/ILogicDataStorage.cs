namespace ElneFen.Logic
{
	/// <summary>
	/// A logic data table that loads itself from the named file or asset.
	/// </summary>
	public interface ILogicDataStorage
	{
		void Load(string path);
	}
}

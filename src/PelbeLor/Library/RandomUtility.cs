namespace PelbeLor.Library
{
	public static class RandomUtility
	{
		/// <summary>
		/// A random integer from min to max, both included.
		/// </summary>
		public static int GenerateRange(int min, int max)
		{
			return UnityEngine.Random.Range(min, max + 1);
		}
	}
}

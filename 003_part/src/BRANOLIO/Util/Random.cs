/*
 * Wraps System.Random behind IRandom, so equal seeds give the same sequence of numbers.
 */
namespace BRANOLIO.Util
{
	/// <summary>
	/// Seeded random numbers.
	/// </summary>
	public class Random : IRandom
	{
		private readonly global::System.Random m_Random;

		public Random(int seed)
		{
			m_Random = new global::System.Random(seed);
		}

		public int Next(int maxValue)
		{
			// maxValue 0 returns 0; a negative maxValue throws.
			return m_Random.Next(maxValue);
		}
	}
}

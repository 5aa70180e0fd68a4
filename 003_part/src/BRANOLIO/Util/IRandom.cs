namespace BRANOLIO.Util
{
	/// <summary>
	/// A source of random numbers.
	/// </summary>
	public interface IRandom
	{
		/// <summary>
		/// Returns a number from 0 up to, not including, maxValue.
		/// </summary>
		int Next(int maxValue);
	}
}

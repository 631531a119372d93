/*
 * Translation hook whose _ method returns the given text unchanged.
 */
namespace TaltaTor.Library
{
	public static class Localize
	{
		public static string _(string value)
		{
			return value;
		}
	}
}

/*
 * Shared float constants: the square root of two and pi over four.
 */
namespace Swing {
	public static class Constants {
		public const float sqrt2 = 1.41421356f;
		public const float piOver4 = 0.785398163f;
	}
}

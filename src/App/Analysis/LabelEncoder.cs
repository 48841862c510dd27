/*
 * Builds short text labels for method signatures by writing the signature hash in base 36 and
 * appending its cost, and tests whether two signatures share a hash while their text differs.
 */
using App.Core;

namespace App.Analysis
{
	internal static class LabelEncoder
	{
		private const string Alphabet = "abcdefghijklmnopqrstuvwxyz0123456789";
		public static string Label(MethodSignature signature)
		{
			return ToBase36(signature.Hash()) + "_" + signature.Cost().ToString();
		}
		/// <summary>
		/// A negative hash is read as unsigned, so -1 encodes 4294967295 instead of failing.
		/// </summary>
		public static string ToBase36(int value)
		{
			uint remaining = (uint)value;
			if(remaining == 0u)
			{
				return Alphabet[0].ToString();
			}
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			while(remaining != 0u)
			{
				builder.Insert(0, Alphabet[(int)(remaining % (uint)Alphabet.Length)]);
				remaining /= (uint)Alphabet.Length;
			}
			return builder.ToString();
		}
		public static bool SharesSlotButDiffers(MethodSignature left, MethodSignature right)
		{
			return left.Hash() == right.Hash() && !left.ToString().Equals(right.ToString(), System.StringComparison.Ordinal);
		}
	}
}

/*
 * Static helpers over enum types: stepping a value with wraparound, parsing names with or without
 * a fallback, and reading names, counts and values through System.Enum.
 */
namespace SonicDash.Utils
{
	using System;

	public class EnumUtilities
	{
		public static T AdjustValue<T>(T initialValue, int adjustBy) where T : struct, IConvertible
		{
			var numbs = Enum.GetNames(typeof(T)).Length;
			var index = (int)(object)initialValue;
			// Treats the value as an index into 0..count-1. With 4 names, value 1 and adjustBy -3,
			// (1 - 3) % 4 gives -2, and adding 4 gives 2.
			index = (index + adjustBy) % numbs;
			if (index < 0)
			{
				index += numbs;
			}
			return (T)(object)index;
		}

		public static void AdjustValue<T>(ref T enumValue, int adjustBy) where T : struct, IConvertible
		{
			enumValue = AdjustValue(enumValue, adjustBy);
		}

		public static T Parse<T>(string enumName)
		{
			// Enum.Parse throws when the name is null, empty or not a member.
			return (T)Enum.Parse(typeof(T), enumName);
		}

		public static T SafeParse<T>(string enumName)
		{
			try
			{
				return (T)Enum.Parse(typeof(T), enumName);
			}
			catch (Exception)
			{
				// In those same cases, returns the numeric value zero cast to T instead of
				// throwing.
				return (T)(object)0;
			}
		}

		public static int GetCount<T>()
		{
			return Enum.GetNames(typeof(T)).Length;
		}

		public static string[] GetNames<T>()
		{
			return Enum.GetNames(typeof(T));
		}

		public static T[] GetValues<T>()
		{
			return Enum.GetValues(typeof(T)) as T[];
		}

		public static T[] ToArray<T>()
		{
			return Enum.GetValues(typeof(T)) as T[];
		}
	}
}

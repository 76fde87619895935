using System;
using UnityEngine;

namespace SonicDash.Utils
{
/// <summary>
/// 32 flags in one int. Masks select bits directly (set, isSet); indices name bit positions
/// (setIndex, isIndexSet), as for enums whose members are not themselves flags.
/// </summary>
[Serializable]
public struct BitFlags32
{
	[SerializeField]
	int m_flags;

	public BitFlags32(int flags)
	{
		m_flags = flags;
	}

	public static implicit operator BitFlags32(int flags)
	{
		return new BitFlags32(flags);
	}

	public static implicit operator int(BitFlags32 flags)
	{
		return flags.m_flags;
	}

	public int ToInt()
	{
		return m_flags;
	}

	public void clear()
	{
		m_flags = 0;
	}

	public void set(int mask, bool value = true)
	{
		m_flags = value ? (m_flags | mask) : (m_flags & ~mask);
	}

	/// <summary>True when every bit of the mask is set.</summary>
	public bool isSet(long mask)
	{
		return (m_flags & (int)mask) == (int)mask;
	}

	public bool isAnySet(int mask)
	{
		return (m_flags & mask) != 0;
	}

	public void setIndex(int index, bool value)
	{
		set(1 << index, value);
	}

	public bool isIndexSet(int index)
	{
		return isSet(1 << index);
	}

	public int numberOfSetBits()
	{
		int count = 0;
		for (int i = 0; i < 32; i++)
		{
			if ((m_flags & (1 << i)) != 0)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>The mask of the n-th set bit counting from the lowest (n from 0); 0 when there are fewer.</summary>
	public int getMaskFromNthSetBit(int n)
	{
		for (int i = 0; i < 32; i++)
		{
			if ((m_flags & (1 << i)) != 0 && n-- == 0)
			{
				return 1 << i;
			}
		}
		return 0;
	}

	/// <summary>Every member of a non-flags enum selected: the bit at each member's value is set.</summary>
	public static BitFlags32 AllSelectedNonFlags<TEnum>() where TEnum : struct, IConvertible
	{
		BitFlags32 flags = new BitFlags32();
		foreach (object value in Enum.GetValues(typeof(TEnum)))
		{
			int index = Convert.ToInt32(value);
			if (index >= 0 && index < 32)
			{
				flags.setIndex(index, true);
			}
		}
		return flags;
	}

	public override string ToString()
	{
		return Convert.ToString(m_flags, 2);
	}
}
}

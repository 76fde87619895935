using System;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Progress;
using SonicDash.Sprites;
using SonicDash.Vip;
using UnityEngine;

/// <summary>
/// Stores a snapshot of the current Team
/// Can be serialised to the version that needs to be stored to the server for multiplayer games
/// Also contains some quick-access functions for team level and experience
/// </summary>
public class TeamSnapshot
{
	/// <summary>
	/// All per-slot arrays share this length. It must match the three Slot entries in each group of
	/// BitPack.
	/// </summary>
	private const int MAX_SLOTS = 3;
	private CharacterDefines.Type[] m_characterSlot;
	private int[] m_characterSlotLevel;
	private int[] m_spriteSlot;
	private int[] m_spriteSlotLevel;
	private bool m_hasVIP;
	private float m_level;

    public TeamSnapshot()
	{
        m_characterSlot = new CharacterDefines.Type[ MAX_SLOTS ];
        m_characterSlotLevel = new int[ MAX_SLOTS ];
        m_spriteSlot = new int[ MAX_SLOTS ];
        m_spriteSlotLevel = new int[ MAX_SLOTS ];
		for ( int i = 0; i < MAX_SLOTS; ++i )
		{
			m_characterSlot[ i ] = CharacterDefines.Type.None;
			m_characterSlotLevel[ i ] = 0;

			m_spriteSlot[ i ] = 0;
			m_spriteSlotLevel[ i ] = 0;
		}

		m_hasVIP = false;
		m_level = 1;
	}

#region Packed Data Representation
	/// <summary>
	/// Each enum value is used as an index into format1 and into the offset tables, so the values
	/// must run 0, 1, 2 ... in the same order as format1's entries.
	/// </summary>
	enum BitPack
	{
		//==========================
		// SECTION 1
		// Version
		Version,
		// Combined Flags
		VipFlag,
		Flags,

		//============================
		// SECTION 2 (*64)
		// Level
		Level = 3,

		//=============================
		// SECTION 3 (*32)
		// Character Slots
		CharacterSlot0,
		CharacterSlot1,
		CharacterSlot2,


		//=============================
		// SECTION 4 (*16)
		// Character Levels
		CharacterSlotLevel0,
		CharacterSlotLevel1,
		CharacterSlotLevel2,

		//=============================
		// SECTION 5 (*8)
		// Sprite slots
		SpriteSlot0,
		SpriteSlot1,
		SpriteSlot2,

		//=============================
		// SECTION 6 (*4)
		// Sprite Levels
		SpriteSlotLevel0,
		SpriteSlotLevel1,
		SpriteSlotLevel2,
	}
	/// <summary>
	/// One field of the packed format and its width in bits.
	/// </summary>
	private struct BitPackEntry
	{
		public BitPack field;
		public int bits;
	}

	//bit field size pairs for the bit packing, MUST match the above order
	private static readonly BitPackEntry[] format1 = {
		new BitPackEntry { field = BitPack.Version,	 bits = 3  },

		new BitPackEntry { field = BitPack.VipFlag,	 bits = 1  },
		new BitPackEntry { field = BitPack.Flags,	 bits = 4  },

		new BitPackEntry { field = BitPack.Level,	 bits = 12 },

		new BitPackEntry { field = BitPack.CharacterSlot0,	 bits = 6 },
		new BitPackEntry { field = BitPack.CharacterSlot1,	 bits = 6 },
		new BitPackEntry { field = BitPack.CharacterSlot2,	 bits = 6 },

		new BitPackEntry { field = BitPack.CharacterSlotLevel0,	 bits = 6 },
		new BitPackEntry { field = BitPack.CharacterSlotLevel1,	 bits = 6 },
		new BitPackEntry { field = BitPack.CharacterSlotLevel2,	 bits = 6 },

		new BitPackEntry { field = BitPack.SpriteSlot0,	 bits = 8 },
		new BitPackEntry { field = BitPack.SpriteSlot1,	 bits = 8 },
		new BitPackEntry { field = BitPack.SpriteSlot2,	 bits = 8 },

		new BitPackEntry { field = BitPack.SpriteSlotLevel0,	 bits = 5 },
		new BitPackEntry { field = BitPack.SpriteSlotLevel1,	 bits = 5 },
		new BitPackEntry { field = BitPack.SpriteSlotLevel2,	 bits = 5 },
	};

	//Safe implmentation of a bit packer in c#
	//effectively allocates and manages a list of us(long) integers
	//to fill them in with the packed values in the order created
	class BitPackBuffer
	{
		private int[] bitShift;
		private int[] dataIndex;
		private BitPackEntry[] format;
		private long[] data;

		/// <summary>
		/// Fields are placed one after another. A field that would cross bit 64 starts the next
		/// long at bit 0. With format1, Version takes bits 0-2, VipFlag bit 3, Flags bits 4-7,
		/// Level bits 8-19, the character slots 20-37, the character levels 38-55 and SpriteSlot0
		/// bits 56-63 of the first long. SpriteSlot1 and SpriteSlot2 take bits 0-15 of the second
		/// long, and the sprite levels take bits 16-30. There are only two longs.
		/// </summary>
		public BitPackBuffer( BitPackEntry[] packFormat, long data0 = 0, long data1 = 0 )
		{
			//create storage for look-up and shifting
			bitShift = new int[ packFormat.Length ];
			dataIndex = new int[ packFormat.Length ];
			data = new long[ 2 ] { 0, 0 };

			//keep a refrence for write()
			format = packFormat;

			int currentBit = 0;
			int currentDataIndex = 0;
			//build look-up and shifting data
			for ( int i = 0; i < packFormat.Length; i++ )
			{
				if ( currentBit + packFormat[ i ].bits > 64 )
				{
					currentDataIndex += 1;
					currentBit = 0;
				}

				bitShift[ i ] = currentBit;
				dataIndex[ i ] = currentDataIndex;

				currentBit += packFormat[ i ].bits;
			}

			//init data for writing
			data[ 0 ] = data0;
			data[ 1 ] = data1;
		}

		//returns the buffer filled with all the packed data
		//64-bit long[2] array
		public long[] Data { get { return data; } }

		//writes a value into the pack, masked to the field's bit width
		public void write( BitPack field, int value )
		{
			// Values wider than the field lose their upper bits. A 6-bit field given 70 stores 6.
			// Writes are ORed in, so each field must be written only once into a zeroed buffer.
			long temp = (long)value;

			//clear uppper bits
			long mask = ( (int)1 << format[ (int)field ].bits ) - 1;
			temp = temp & mask;

			//shift on to the correct start bit
			temp = temp << bitShift[ (int)field ];

			//apply it to the corosponding int
			data[ dataIndex[ (int)field ] ] = data[ dataIndex[ (int)field ] ] | temp;

		}

		//reads a packed value back out of the packet, if the right information is provided
		public int read( BitPack field )
		{
			//get sign field int
			long temp = data[ dataIndex[ (int)field ] ];

			//shift off stuff we don't care about
			temp = temp >> bitShift[ (int)field ];

			//clear upper bits
			long mask = ( (int)1 << format[ (int)field ].bits ) - 1;
			temp = temp & mask;

			//return the value cast to an int, should be exactly the same
			return (int)temp;
		}
	}

#endregion

#region Public Getters

	public bool HasVip { get { return m_hasVIP; } }

	public CharacterDefines.Type CharacterForSlot( int i )
	{ 
		return m_characterSlot[ i ]; 
	}

	public int CharacterLevelForSlot( int i )
	{
		return m_characterSlotLevel[ i ];
	}

	public int SpriteForSlot( int i )
	{
		return m_spriteSlot[ i ];
	}

	public int SpriteLevelForSlot( int i )
	{
		return m_spriteSlotLevel[ i ];
	}

	// gets total XP
    public int XP
	{
		get
		{
			int nearestLevel = Mathf.FloorToInt( m_level );
			float fraction = m_level - nearestLevel;

			int startXp = MonoSingleton<ProgressLadderManager>.Instance.GetXpForLevel( nearestLevel );
			int endXp = MonoSingleton<ProgressLadderManager>.Instance.GetXpForLevel( nearestLevel + 1);

			int fracXp = Mathf.FloorToInt( fraction * ( endXp - startXp ) );

			return startXp + fracXp;
		}
	}
	// gets XP level
    public float XPLevelFloat
	{
		get { return m_level; }
	}
	// gets rounded level
    public int XPLevel
	{
		get { return Mathf.FloorToInt( m_level ); }
	}

	public float GlobalMultiplier
	{
		get { return MonoSingleton<ProgressLadderManager>.Instance.GetGlobalMultiplierForLevel( XPLevel ); }
	}

#endregion

	//snapshots the current team from the MonoSingletons
	public void SnapshotCurrentTeam()
	{
		m_hasVIP = MonoSingleton<VipManager>.Instance.IsVip;

		int xp = PlayerState.Instance.XP;
		int dashLevel =  PlayerState.Instance.GetXPLevel;
		//clamp within level
		int xpStart = MonoSingleton<ProgressLadderManager>.Instance.GetXpForLevel( dashLevel );
		int xpEnd = MonoSingleton<ProgressLadderManager>.Instance.GetXpForLevel( dashLevel + 1 );
		
		xp = (xp >= xpEnd) ? xpEnd - 1 : xp;
		xp = (xp < xpStart) ? xpStart : xp;

		int displayXP = xp - xpStart;
		int displayXPNext = xpEnd - xpStart;

		if(displayXPNext <= 0)
		{
			displayXP = 0;
			displayXPNext = 1;
		}

		double xpProg = (double)displayXP / (double)displayXPNext;
		float prog = Mathf.FloorToInt( ( float )( xpProg * 10.0f ) ) / 10.0f;

		m_level = dashLevel + prog;  // might be a loss in accuracy
		
		// Sane clamps
		if( m_level < 1f )
		{
			m_level = 1.0f;
		}

		for ( int i = 0; i < MAX_SLOTS; ++i )
		{
			m_characterSlot[ i ] = MonoSingleton<Team>.Instance.GetCharacterType( i );
			// A slot holding None keeps its earlier level value, which is 0 for a fresh snapshot.
			if ( m_characterSlot [ i ] != CharacterDefines.Type.None ) 
			{
				m_characterSlotLevel [ i ] = (int)PlayerState.Instance.GetCharacterState( m_characterSlot[ i ] ).UpgradableLevel;
			}
		}

		for ( int i = 0; i < MAX_SLOTS; ++i )
		{
			SpriteInstance sprite = SpriteInventory.Instance.GetSpriteInSlot( i );
			
			// When the slot's sprite is null, the running sprite in that slot is used instead. If
			// both are null, the slot keeps its earlier values.
			if ( sprite == null )
			{
				sprite = SpriteInventory.Instance.GetRunningSpriteInSlot ( i );
			}
			
			if ( sprite != null )
			{
				m_spriteSlot [ i ] = sprite.Parent.UniqueId;
				m_spriteSlotLevel [ i ] = sprite.GetAbstractLevel ();
			}

		}

	}

	//converts for storing on the server
	public CTNetTypes.PlayerSnapshot toServerSnapshot()
	{
		//create pack-buffer
		BitPackBuffer buffer = new BitPackBuffer ( format1 );

		//pack all the fields
		buffer.write ( BitPack.Version, 1 );

		buffer.write ( BitPack.VipFlag, m_hasVIP ? 1 : 0 );
		buffer.write ( BitPack.Flags, 0 ); //future unimplemented flags

		// level is just XP
		int packableLevel = Mathf.RoundToInt( ( m_level - 1f ) * 10f ); // XP level into range 0-999
		buffer.write ( BitPack.Level, packableLevel );


		for ( int i = 0; i < MAX_SLOTS; ++i ) 
		{
			buffer.write (BitPack.CharacterSlot0 + i, (int)m_characterSlot[ i ] );
			buffer.write (BitPack.CharacterSlotLevel0 + i, m_characterSlotLevel[ i ] );

			buffer.write (BitPack.SpriteSlot0 + i, m_spriteSlot[ i ] );
			buffer.write (BitPack.SpriteSlotLevel0 + i, m_spriteSlotLevel[ i ] );
		}

		//format that nicly
		CTNetTypes.PlayerSnapshot snapshot = new CTNetTypes.PlayerSnapshot ();

		snapshot.PlayerData1 = buffer.Data [ 0 ];
		snapshot.PlayerData2 = buffer.Data [ 1 ];

		//and finally return it
		return snapshot;
	}

    /// <summary>
    /// This is used for loading back old-stored data
    /// Currently only implements one format, so this will be more important when new data is added
    /// </summary>
    /// <param name="version">The version ID for the stored data</param>
    /// <param name="buffer">A valid struct decodable buffer for the byte-packed data</param>
    private void fromPackedBuffer( int version, BitPackBuffer buffer )
	{
		switch (version) 
		{
		case 1:
			m_hasVIP = buffer.read ( BitPack.VipFlag ) == 1 ? true : false;
			
			int packedLevel = buffer.read ( BitPack.Level );
			// Reverses the packing, so 113 becomes 12.3.
			m_level = 1.0f + ( ( float )packedLevel / 10.0f ); // unpack the level
			
			for ( int i = 0; i < MAX_SLOTS; ++i ) 
			{
				m_characterSlot[ i ] = ( CharacterDefines.Type )buffer.read (BitPack.CharacterSlot0 + i );
				m_characterSlotLevel[ i ] = buffer.read (BitPack.CharacterSlotLevel0 + i );
				
				m_spriteSlot[ i ] = buffer.read (BitPack.SpriteSlot0 + i );
				m_spriteSlotLevel[ i ] = buffer.read (BitPack.SpriteSlotLevel0 + i );
			}
			break;

		default:
			break;
		}
	}

	//static constructor for converting a server stored snapshot into a usable TeamSnapshot
	public static TeamSnapshot fromServerSnapshot( CTNetTypes.PlayerSnapshot snapshot )
	{
		//get the version bifield from the data
		long data = snapshot.PlayerData1;
		// The version occupies the low 3 bits, matching format1's first field.
		int version = (int)( data & 7 );

		//certain decoding cases might not accept a decodable buffer
		TeamSnapshot ret = new TeamSnapshot ();
		
		BitPackBuffer buffer = null;
		switch (version) 
		{
			case 0:
				//version 0 is sort of a fake version, since we don't support it, but this matches the gameservers logic
				break;

		case 1:
				buffer = new BitPackBuffer( format1, snapshot.PlayerData1, snapshot.PlayerData2 );
				break;

		default:
				break;

		}

		//decode into a snapshot if valid
		if ( buffer != null )
		{
			ret.fromPackedBuffer( version, buffer );
		}

		//default returns an empty snapshot
		return ret;
	}
}

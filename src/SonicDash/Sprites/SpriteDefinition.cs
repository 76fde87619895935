using SonicDash.Constants;

namespace SonicDash.Sprites
{
	/// <summary>
	/// Names a sprite in the database by its type and name. It is stored in the player state
	/// (PackedSpriteState), so it is a value type and its properties are what gets saved.
	/// </summary>
	[PlayerStateStruct]
	public struct SpriteDefinition
	{
		public SpriteDefinition( SpriteDefines.SpriteType type, string name ) : this()
		{
			Type = type;
			Name = name;
		}

		public SpriteDefines.SpriteType Type
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		//! A default definition (as an empty save slot holds) names no sprite.
		public bool IsValid()
		{
			return !string.IsNullOrEmpty( Name );
		}
	}
}

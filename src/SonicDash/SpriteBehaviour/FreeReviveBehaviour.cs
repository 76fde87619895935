using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Free revives for a run; the value is the number of revives. ResetRevives fills them at the
	/// start of each run.
	/// </summary>
	public class FreeReviveBehaviour : BaseSpriteBehaviour
	{
		public int InitialNumRevives
		{
			get;
			private set;
		}

		public int RevivesRemaining
		{
			get;
			private set;
		}

		public void ResetRevives( SpriteInstance sprite )
		{
			InitialNumRevives = (int)GetValue( sprite );
			RevivesRemaining = InitialNumRevives;
		}

		public bool HasFreeRevive()
		{
			return RevivesRemaining > 0;
		}

		public void UseFreeRevive()
		{
			if ( RevivesRemaining > 0 )
			{
				--RevivesRemaining;
			}
		}
	}
}

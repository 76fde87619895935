using SonicDash.Player;

namespace SonicDash
{
    /// <summary>
    /// Keeps PlayerStateWriter.TransationActive set from construction until Dispose, so it is meant
    /// to be used in a using block. Ring counts are captured once, at construction.
    /// </summary>
    public class NonCriticalPlayerStateWriter : System.IDisposable
    {
        private int m_intialFreeRedStarRingCount;
        private int m_initialPurchasedRedStarRingCount;
        private int m_initialGoldRingCount;
        
        public PlayerState.EditablePlayerState PlayerState { get; private set; }

        public NonCriticalPlayerStateWriter()
        {
            PlayerStateWriter.TransationActive = true;
            PlayerState = new PlayerState.EditablePlayerState( SonicDash.PlayerState.Instance );
                        
            m_intialFreeRedStarRingCount = PlayerState.RedStarRingsFree;
            m_initialPurchasedRedStarRingCount = PlayerState.RedStarRingsPurchased;
            m_initialGoldRingCount = PlayerState.GoldRings;
        }

        public void Dispose()
        {
            PlayerStateWriter.TransationActive = false;
        }
    }

    /// <summary>
    /// A value type: calls that change the level act only on the copy they are made on. The level
    /// has no bounds and can go below 0.
    /// </summary>
    [PlayerStateStruct]
    public struct CharacterState
    {
        public int UpgradableLevel
        {
            get;
            private set;
        }

        public void IncreaseUpgradeLevel()
        {
            ++UpgradableLevel;
        }

        public void DecreaseUpgradeLevel()
        {
            --UpgradableLevel;
        }

        public void SetUpgradeLevel(int level)
        {
            UpgradableLevel = level;
        }

    }

    /// <summary>
    /// The fields are stored as they are set; they are not checked here.
    /// </summary>
    [PlayerStateStruct]
    public struct PackedSpriteState
    {
        public SonicDash.Sprites.SpriteDefinition Sprite
        {
            get;
            set;
        }

        public int PackedData
        {
            get;
            set;
        }
    }
}

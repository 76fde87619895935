/*
 * Wraps an edit of the player state in a disposable scope. The constructor sets the static
 * TransationActive flag, wraps PlayerState.Instance in an EditablePlayerState and records the
 * starting ring counts. Dispose hands the whole writer to PlayerStateManager.PostTransaction and
 * then to the FTUE telemetry before clearing the flag. Optional IAP, score and message data can be
 * attached in between for those receivers. NonCriticalPlayerStateWriter sets and clears the same
 * flag but posts nothing, and the two structs hold a per-character upgrade level and a packed
 * sprite value.
 */
using CTNetTypes;
using System;
using SonicDash.Player;

namespace SonicDash
{
	/// <summary>
	/// Writer is used to create a transaction in the player state manager.
	/// It hands a writable version of the player state to the writting block.
	/// I know this is a weird way to work but it makes it much easier to
	/// use as opposed to recording a bunch of playerstate changes which would
	/// be super complicated do to indexing and dictionaries.
	/// </summary>
	public class PlayerStateWriter : IDisposable
	{
		string m_transactionDescription;
		IAPTransactionInfo m_iapData;
		HiScoreReport m_hiScoreData;
		EventScoreReport m_eventScoreData;
		MessageClaim m_messageClaim;
		/// <summary>
		/// These counts are read before any edit through PlayerState, so code receiving the posted
		/// writer can compare them with the edited values.
		/// </summary>
		int m_intialFreeRedStarRingCount;
		int m_initialPurchasedRedStarRingCount;
		int m_initialGoldRingCount;

		public PlayerStateWriter(string transactionDescription )
		{
			TransationActive = true;
			m_transactionDescription = transactionDescription;
			PlayerState = new PlayerState.EditablePlayerState(SonicDash.PlayerState.Instance);
			m_intialFreeRedStarRingCount = PlayerState.RedStarRingsFree;
			m_initialPurchasedRedStarRingCount =PlayerState.RedStarRingsPurchased;
			m_initialGoldRingCount = PlayerState.GoldRings;
		}

		/// <summary>
		/// One static flag serves both writer types. Each constructor sets it and each Dispose
		/// clears it, so it reflects the most recent open or close rather than a count of open
		/// writers.
		/// </summary>
		public static bool TransationActive
		{
			get;
			set;
		}

		public PlayerState.EditablePlayerState PlayerState
		{
			get;
			private set;
		}

		public string TransactionDescription
        {
			get { return m_transactionDescription; }
        }
		public IAPTransactionInfo IapData
		{
			get { return m_iapData; }
		}

		public HiScoreReport HiScoreData
        {
			get { return m_hiScoreData; }
        }

		public EventScoreReport EventScoreData
        {
			get { return m_eventScoreData; }
        }

		public MessageClaim MessageClaim
        {
			get { return m_messageClaim; }
        }

		public int InitialFreeRedStarRingCount
		{
			get { return m_intialFreeRedStarRingCount; }
		}

		public int InitialPurchasedRedStarRingCount
		{
			get { return m_initialPurchasedRedStarRingCount; }
		}

		public int InitialGoldRingCount
		{
			get { return m_initialGoldRingCount; }
		}

		/// <summary>
		/// The transaction is posted only here, so the writer must be disposed, for example by a
		/// using block, for the post to happen. The flag is cleared after both receivers return.
		/// </summary>
		public void Dispose()
		{
			PlayerStateManager.Instance.PostTransaction(this);
			FTUE.FTUEManager.Instance.PostTelemetryEvents(this);
		    TransationActive = false;
		}

		/// <summary>
		/// Attached data is read back through the matching property when the writer is posted. A
		/// second call replaces the first.
		/// </summary>
		public void AttachIAPData(IAPTransactionInfo transactionInfo)
		{
			m_iapData = transactionInfo;
		}

		public void AttachEventScoreData(EventScoreReport eventScoreData)
		{
			m_eventScoreData = eventScoreData;
		}

		public void AttachHiScoreData(HiScoreReport hiScoreData)
		{
			m_hiScoreData = hiScoreData;
		}

		public void AttachMessageClaim(MessageClaim claim)
        {
			m_messageClaim = claim;
        }
	}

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

        /// <summary>
        /// Only clears the shared flag; nothing is posted.
        /// </summary>
        public void Dispose()
        {
            PlayerStateWriter.TransationActive = false;
        }
    }

    /// <summary>
    /// The level mutators change the struct value they are called on, so calling them on a copy
    /// leaves the original unchanged. No bounds are applied to the level.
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

using CTNetTypes;

/// <summary>
/// The live events side of the server: the player's league rank, entering an event, and fetching
/// the events and one event's data ("EventDefinitionsUpdated" with the EventsFetchResponse,
/// "EventDataUpdated" with the EventDataResponse, null when the call failed).
/// </summary>
public class ServerDispatchEvents : MonoSingleton<ServerDispatchEvents>
{
	private int m_playerRank = 0;
	private int m_goalsReached = 0;

	public int PlayerRank
	{
		get { return m_playerRank; }
	}

	/// <summary>Event reward stages reached since the session began.</summary>
	public int GoalsReached
	{
		get { return m_goalsReached; }
	}

	/// <summary>Raises "EventPlayerRankChanged" when the rank moves.</summary>
	public void SetPlayerRank(int rank)
	{
		if (rank != m_playerRank)
		{
			m_playerRank = rank;
			HLEventDispatch.GenerateEvent("EventPlayerRankChanged");
		}
	}

	public void AddGoalsReached(int count)
	{
		m_goalsReached += count;
	}

	/// <summary>
	/// Asks the server to enter the event; "EnterEventResponse" carries the status (0 entered).
	/// </summary>
	public void EnterEvent(int eventId)
	{
		EventEnterRequest request = new EventEnterRequest();
		request.EventId = eventId;
		StartCoroutine(CTNetEventEnter.send(request, EnterEventCallback));
	}

	public void RequestEvents()
	{
		StartCoroutine(CTNetGetEvents.send(EventsCallback));
	}

	public void RequestEventData(int eventId)
	{
		EventDataRequest request = new EventDataRequest();
		request.EventId = eventId;
		StartCoroutine(CTNetEventData.send(request, EventDataCallback));
	}

	private void EnterEventCallback(int status, object value)
	{
		EventEnterResponse response = value as EventEnterResponse;
		if (response != null)
		{
			SetPlayerRank(response.PlayerRank);
		}
		HLEventDispatch.GenerateEvent("EnterEventResponse", status);
	}

	private void EventsCallback(int status, object value)
	{
		HLEventDispatch.GenerateEvent("EventDefinitionsUpdated", value as EventsFetchResponse);
	}

	private void EventDataCallback(int status, object value)
	{
		EventDataResponse response = value as EventDataResponse;
		if (response != null)
		{
			SetPlayerRank(response.PlayerRank);
		}
		HLEventDispatch.GenerateEvent("EventDataUpdated", response);
	}
}

/*
 * Exercises HLEventDispatch by registering this behaviour for five named events at startup, then
 * raising each of them once from Update after a short delay. A log line is written before each
 * raise, and each Event_ handler logs the arguments it received. The events carry zero to three
 * strings. The last event passes a five-element object array, and its handler declares five string
 * parameters.
 */
using UnityEngine;

public class HLEventDispatch_Test : MonoBehaviour 
{
	/// <summary>
	/// Counts this behaviour's Update calls, not engine frames, so the delay starts at its first
	/// Update.
	/// </summary>
	int m_frameCount = 0;
	bool m_eventsCalled = false;

	void Start()
	{
		// Register the events we want to listen for (part A)
		HLEventDispatch.RegisterInterest( "NoParams", this );
		HLEventDispatch.RegisterInterest( "OneParams", this );
		HLEventDispatch.RegisterInterest( "TwoParams", this );
		HLEventDispatch.RegisterInterest( "ThreeParams", this );
		HLEventDispatch.RegisterInterest( "ArrayParams", this );
	}
	
	void Update()
	{	
		m_frameCount++;
		
		// The count is raised before this check, so the events fire on the tenth Update call, when
		// the count reaches 10. m_eventsCalled then keeps them from firing again.
		if( m_frameCount < 10 || m_eventsCalled ) 
		{
			return;
		}
		
		// Generate the events we've been listening for (part B)
		Debug.Log("Calling Event - Event_NoParams");
		HLEventDispatch.GenerateEvent( "NoParams" );
		
		Debug.Log("Calling Event - Event_OneParams with 'Elephant'");
		HLEventDispatch.GenerateEvent( "OneParams", "Elephant" );
		
		Debug.Log("Calling Event - Event_TwoParams with 'Monkey' and 'Apple'");
		HLEventDispatch.GenerateEvent( "TwoParams", "Monkey", "Apple" );
		
		Debug.Log("Calling Event - Event_ThreeParams with 'Car', 'Bus' and 'Bike'");
		HLEventDispatch.GenerateEvent( "ThreeParams", "Car", "Bus", "Bike" );
		
		Debug.Log("Calling Event - Event_ArrayParams with 'a', 'b', 'c', 'd', and 'e'");
		object[] array = new object[] { "a", "b", "c", "d", "e" };
		HLEventDispatch.GenerateEvent( "ArrayParams", array );
		
		m_eventsCalled = true;
	}



	// Specify the event functions that will be called (part C)
	void Event_NoParams()
	{
		Debug.Log("Event Called - Event_NoParams");
	}
	
	void Event_OneParams(string paramMessage)
	{
		Debug.Log( string.Format("Event Called - Event_OneParams '{0}'", paramMessage) );
	}

	void Event_TwoParams(string paramMessage1, string paramMessage2)
	{
		Debug.Log( string.Format( "Event Called - Event_TwoParams '{0} {1}'", paramMessage1, paramMessage2) );
	}
	
	void Event_ThreeParams(string paramMessage1, string paramMessage2, string paramMessage3)
	{
		Debug.Log( string.Format("Event Called - Event_ThreeParams '{0} {1} {2}'", paramMessage1, paramMessage2, paramMessage3) );
	}
	
	void Event_ArrayParams(string paramMessage1, string paramMessage2, string paramMessage3, string paramMessage4, string paramMessage5)
	{
		Debug.Log( string.Format("Event Called - Event_ArrayParams '{0} {1} {2} {3} {4}'", paramMessage1, paramMessage2, paramMessage3, paramMessage4, paramMessage5 ) );
	}
}

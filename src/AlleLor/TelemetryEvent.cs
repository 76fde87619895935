using System.Collections.Generic;

namespace AlleLor {
//--------------------------------------------------------------------------------------------------
// A named analytics event with string parameters, handed to Analytics.SendTelemetryEvent
public class TelemetryEvent {

	private string m_eventType;
	private Dictionary<string, string> m_parameters = new Dictionary<string, string>();

	public TelemetryEvent(string type) {
		m_eventType = type;
	}

	public string EventType {
		get { return m_eventType; }
	}

	/// <summary>
	/// Kept in the order they were added; adding a name again replaces its value.
	/// </summary>
	public Dictionary<string, string> Parameters {
		get { return m_parameters; }
	}

	public void AddParameter(string name, string value) {
		m_parameters[name] = value;
	}
}

}// namespace AlleLor

/// <summary>
/// Codes for failures on the client side of a CTNet call, passed to the senders' callbacks in
/// place of a server CTNet.Status. They sit above every server code; an HTTP error is reported as
/// DeadRequest plus the HTTP status.
/// </summary>
public class HLNetEvent
{
	public class Status
	{
		public const int NullArgument = 100;
		public const int NullRequest = 101;
		public const int Exception = 102;
		public const int ParseResponse = 103;
		public const int ParseResponseStatus = 104;
		public const int ParseBarResponse = 105;
		public const int DeadRequest = 1000;
	}
}

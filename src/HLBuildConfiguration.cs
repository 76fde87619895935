/// <summary>
/// Which kind of build this is: development builds pin versions and log more, QA and
/// distribution builds talk to their own servers.
/// </summary>
public static class HLBuildConfiguration
{
	public enum Build
	{
		Development,
		QA,
		Distribution
	}

	public static Build Current = Build.Development;
}

namespace SonicDash.Constants
{
    /// <summary>
    /// The kind of run the player starts: a plain run, a mission run or a live event's run.
    /// </summary>
    public enum RunType
    {
        FreeRun,
        Mission,
        Event
    }
}

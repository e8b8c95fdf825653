namespace TallaRen.MilestonePlugin.Enums
{
    /// <summary>
    /// The states an alarm sent to the server can carry, by their numbers on the server.
    /// </summary>
    public enum EAlarmState
    {
        New = 1,
        InProgress = 4,
        OnHold = 9,
        Closed = 11
    }
}

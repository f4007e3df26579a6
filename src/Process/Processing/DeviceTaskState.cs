namespace TasksLib.Process
{
    /// <summary>
    /// DeviceTask.Status of a run that has ended: Complete once the device finished, CompleteActual while its results
    /// are authorized (the state the authorized results list reads).
    /// </summary>
    public enum DeviceTaskState
    {
        Complete = 1,
        CompleteActual = 2
    }
}

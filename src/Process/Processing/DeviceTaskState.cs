namespace TasksLib.Process
{
    /// <summary>
    /// DeviceTask.Status of a run that has ended: Complete while results are left unchecked, CompleteActual once none
    /// is (the state the authorized results list reads).
    /// </summary>
    public enum DeviceTaskState
    {
        Complete = 1,
        CompleteActual = 2
    }
}

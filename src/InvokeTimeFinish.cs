/// <summary>
/// What a timer of the GlobalTimePlanner runs once its time is up.
/// </summary>
public delegate void InvokeTimeFinish();

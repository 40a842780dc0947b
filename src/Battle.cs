/// <summary>
/// A step to run later, without arguments: the tutorial and the GUI hand it, wrapped in an
/// InvokeTimeFinish, to a GlobalTimePlanner timer.
/// </summary>
public delegate void Battle();

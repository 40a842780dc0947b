using System;

/// <summary>An error the game raises when its own data is inconsistent.</summary>
public class UnityException : Exception
{
    public UnityException() { }

    public UnityException(string message) : base(message) { }
}

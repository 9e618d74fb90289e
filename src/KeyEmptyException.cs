using System;

/// <summary>
/// A non-optional variable key was left blank; keyPath names the parameter that holds it.
/// </summary>
public class KeyEmptyException : Exception
{
    public readonly string keyPath;

    public KeyEmptyException(string keyPath)
        : base($"Key at {keyPath} is empty")
    {
        this.keyPath = keyPath;
    }
}

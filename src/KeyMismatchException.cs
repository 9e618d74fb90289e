using System;

/// <summary>
/// A variable key is supplied or read with a type other than the one already recorded for it.
/// </summary>
public class KeyMismatchException : Exception
{
    public readonly string keyName;
    public readonly string keyPath;

    public KeyMismatchException(string keyName, string keyPath, Type valueType, Type expectedType, string message)
        : base(message)
    {
        this.keyName = keyName;
        this.keyPath = keyPath;
    }
}

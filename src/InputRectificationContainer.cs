using System.Collections.Generic;
using BGC.Scripting;

/// <summary>
/// Shared state of one rectifier pass over a battery: the keys later stages still need, and the
/// type first recorded for each key.
/// </summary>
public class InputRectificationContainer
{
    public readonly List<string> unsatisfiedVariables = new List<string>();
    public readonly Dictionary<string, KeyInfo> typeMapping = new Dictionary<string, KeyInfo>();
}

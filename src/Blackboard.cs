using System;
using System.Collections.Generic;

/// <summary>
/// Named values shared by the game (Game.Blackboard) or by the tasks of a behaviour tree. Values
/// are converted on read: the volumes are stored as strings and read as float, the quality is
/// stored as int or string and read as int.
/// </summary>
public class Blackboard
{
    private Dictionary<string, object> variables = new Dictionary<string, object>();

    /// <summary>
    /// With overwrite false a value already stored under the name is kept.
    /// </summary>
    public void SetVariable(string name, object value, bool overwrite)
    {
        if (overwrite || !variables.ContainsKey(name))
            variables[name] = value;
    }

    /// <summary>
    /// Gives default(T) for a missing name. Strings are converted with the current culture, the
    /// one float.ToString() wrote them with.
    /// </summary>
    public T GetVariable<T>(string name)
    {
        object value;
        if (!variables.TryGetValue(name, out value) || value == null)
            return default(T);
        if (value is T)
            return (T)value;
        return (T)Convert.ChangeType(value, typeof(T));
    }
}

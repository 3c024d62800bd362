using System;
using UnityEngine.Events;

namespace TheStrive.DataClasses.Events
{
    /// <summary>
    /// Version of UnityEvent that accepts a float parameter
    /// </summary>
    [Serializable]
    public class FloatEvent:UnityEvent<float>
    {
    }
}

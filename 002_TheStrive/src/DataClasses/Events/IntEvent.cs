using System;
using UnityEngine.Events;

namespace TheStrive.DataClasses.Events
{
    /// <summary>
    /// Version of UnityEvent that accepts a int parameter
    /// </summary>
    [Serializable]
    public class IntEvent:UnityEvent<int>
    {
    }
}

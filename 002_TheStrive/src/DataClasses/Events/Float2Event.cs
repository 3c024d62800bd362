/*
 * Serializable UnityEvent carrying two floats, so it can be edited in the Inspector.
 */
using System;
using UnityEngine.Events;

namespace TheStrive.DataClasses.Events
{
    [Serializable]
    public class Float2Event:UnityEvent<float, float>
    {
    }
}

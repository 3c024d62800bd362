/*
 * Marker attribute with no data, usable on serialized fields as a PropertyAttribute.
 */
using UnityEngine;

namespace TheStrive.Helper {
    public class ReadOnlyAttribute : PropertyAttribute{}
}

/*
 * Inspector-serialized scene references: a respawn point with the camera bounds to apply there,
 * and the camera bounds on either side of a screen transition.
 */
using System;
using UnityEngine;

namespace TheStrive.DataClasses
{
    [Serializable]
    public struct RespawnInformation
    {
        #region Serialized Variables

        [SerializeField] public Transform respawnPoint;
        [SerializeField] public PolygonCollider2D targetCameraRestraint;
        #endregion
    }

    [Serializable]
    public struct ScreenTransition
    {
        [SerializeField] public PolygonCollider2D leftScreenCameraRestraint;
        [SerializeField] public PolygonCollider2D rightScreenCameraRestraint;
    }
}

/*
 * Slides one object along the segment from moveStartPoint to moveEndPoint in step with the
 * camera's progress between two border points. CalcValues derives the border axis, its
 * perpendicular and the move axis from the reference transforms; it runs only from OnValidate and
 * OnDrawGizmos, so at runtime Update works with the serialized values from the editor's last
 * validation. Each frame Update projects the camera position onto the border axis, giving 0 at the
 * lower border and 1 at the upper, and lerps the object to the same fraction of its move segment.
 */
using System;
using TheStrive.Helper;
using UnityEngine;

namespace TheStrive.Environment.Deco
{
    public class PartialParallax : MonoBehaviour
    {
        [Header("Settings")] 
        [SerializeField] private DrawMode drawMode = DrawMode.Always;
        [SerializeField] private bool grabMainCamTransformAtRuntime = true;

        [Header("References")] 
        [SerializeField] private Transform camera;
        [SerializeField] private Transform objectToParallax;
        [SerializeField] private Transform moveStartPoint;
        [SerializeField] private Transform moveEndPoint;
        [SerializeField] private Transform cameraLowerBorder; 
        [SerializeField] private Transform cameraUpperBorder;
        
        [Header("Info")]
        [SerializeField] [ReadOnly] private bool movePointsAssigned;
        [SerializeField] [ReadOnly] private Vector2 movementAxis;
        [SerializeField] [ReadOnly] private float movementAxisLength;
        
        [Space(5)] [SerializeField] [ReadOnly] private bool cameraBordersAssigned;
        [SerializeField] [ReadOnly] private Vector2 cameraMovementAxis;
        /// <summary>
        /// Vector2.Perpendicular turns the border axis 90 degrees counterclockwise, e.g. (0, 10)
        /// becomes (-10, 0).
        /// </summary>
        [SerializeField] [ReadOnly] private Vector2 cameraMovementAxisNormal;
        [SerializeField] [ReadOnly] private float cameraMovementAxisLength;
        
        [Space(5)] 
        [SerializeField] [ReadOnly] private float angleBetweenAxes;

        private bool ValidArguments => movePointsAssigned && cameraBordersAssigned;
        private bool ValidReferences => camera && objectToParallax;
        private bool CanPerformMove => ValidArguments && ValidReferences;

        private void OnDrawGizmos()
        {
            //calculate so that we can visualize important arguments for setting this up in the editor
            CalcValues();
            
            if (drawMode == DrawMode.Always)
            {
                DrawGizmos();
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (drawMode == DrawMode.Selected)
            {
                DrawGizmos();
            }
        }

        private void DrawGizmos()
        {
        }

        private void OnValidate()
        {
            CalcValues();
        }

        private void CalcValues()
        {
            movePointsAssigned = moveStartPoint && moveEndPoint;
            if (movePointsAssigned)
            {
	            //axis of move line
                movementAxis = moveEndPoint.position - moveStartPoint.position;
                movementAxisLength = movementAxis.magnitude;
            }            

            cameraBordersAssigned = cameraLowerBorder && cameraUpperBorder;
            if (cameraBordersAssigned)
            {
	            //normal axis of camera lines
                cameraMovementAxis = cameraUpperBorder.position - cameraLowerBorder.position;
                cameraMovementAxisLength = cameraMovementAxis.magnitude;
                cameraMovementAxisNormal = Vector2.Perpendicular(cameraMovementAxis);
            }            

            if (ValidArguments)
            {
                angleBetweenAxes = Vector2.SignedAngle(movementAxis, cameraMovementAxis);
            }
        }

        private void Awake()
        {
            if (grabMainCamTransformAtRuntime)
            {
                UnityEngine.Camera mainCamera = UnityEngine.Camera.main;
                // If no camera is tagged main, the camera set in the inspector is kept.
                if (!ReferenceEquals(mainCamera, null))
                {
                    camera = mainCamera.transform;
                }
            }
        }

        void Update()
        {
            if (CanPerformMove)
            {
	            //get how far we are in the camera's border lines
                float progressOnCamMovementLine = GetCameraProgressOnLine();
                
                // Strict bounds: outside the borders, and exactly on them, the object stays where
                // it was last placed; the -1 returned when references are missing also fails here.
                if (progressOnCamMovementLine > 0 && progressOnCamMovementLine < 1)
                {
                    objectToParallax.position = GetObjectToParallaxPosition(progressOnCamMovementLine);
                }
            }
        }

        private float GetCameraProgressOnLine()
        {
	        //pre requisites:
	        //2 lines, Line1 L1(x) = P1 + V1 * x, Line2 L2(x) = P2 + V2 * x
	        //for anything to happen, V1 and V2 must not be parallel

            if (CanPerformMove)
            {
	            //initialize arguments from raw values:
                Vector2 v1 = cameraMovementAxis;
                Vector2 p2 = cameraLowerBorder.position;
                Vector2 v2 = cameraMovementAxisNormal;

                // A line through the camera along the normal crosses the border axis at progress t
                // along v1. As v2 is perpendicular to v1, t is the camera's projection onto the
                // axis: borders at (0, 0) and (0, 10) with the camera at (3, 4) give -40 / -100 =
                // 0.4. If both borders coincide, v1 and v2 are zero and the result is NaN, which
                // fails the range check in Update.
                Vector2 adjustedPoint = camera.position;

                //formula here: https://de.wikipedia.org/wiki/Schnittpunkt#Schnittpunkt_zweier_Geraden
                return ((p2.x - adjustedPoint.x) * v2.y + (adjustedPoint.y - p2.y) * v2.x) / (v1.y * v2.x - v1.x * v2.y);
            }

            return -1f;
        }

        private Vector2 GetObjectToParallaxPosition(float progress)
        {
            // Lerp clamps progress to 0..1, though Update passes only values strictly inside it.
            return Vector2.Lerp(moveStartPoint.position, 
                moveEndPoint.position, 
                progress);
        }

        private enum DrawMode
        {
            None,
            Selected,
            Always
        }
    }
}

/*
 * Runs the camera scripts frame by frame on the test host. The first test checks three things:
 * following copies only x and y from the target, fades go through the camera's animator and come
 * back as the manager's events, and the confiner takes the new shape. The second test checks that
 * a missing confiner is only logged. The third traces the parallax object's progress as the camera
 * moves between two border heights.
 */
using Cinemachine;
using PC2D;
using TheStrive.Camera;
using TheStrive.Environment.Deco;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Camera follow, fades and confiner, partial parallax.</summary>
    public class CameraTests : EngineTest
    {
        [Fact]
        public void TheCameraFollowsKeepingZFadesThroughItsEventsAndSwapsTheConfiner()
        {
            var target = new GameObject("target");
            target.transform.position = new Vector3(3, 4, 9);
            var camera = new GameObject("camera");
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<CameraFollow>().target = target.transform;
            var confiner = camera.AddComponent<CinemachineConfiner>();
            var manager = camera.AddComponent<CameraManager>();
            var ended = new System.Collections.Generic.List<string>();
            manager.fadeOutComplete.AddListener(() => ended.Add("out"));
            manager.fadeInComplete.AddListener(() => ended.Add("in"));
            var shape = new GameObject("Screen2").AddComponent<PolygonCollider2D>();

            Host.Step();
            manager.FadeOut();
            // Each completion message is sent by hand after its fade, which gives the out-then-in
            // order that the ended list is checked against.
            camera.SendMessage("OnFadeOutComplete");
            manager.FadeIn();
            camera.SendMessage("OnFadeInComplete");
            manager.ChangeCameraRestraints(shape);

            // The target is at (3, 4, 9) and the camera at z -10. One step leaves the camera at
            // (3, 4, -10), so x and y follow the target while the camera keeps its own z.
            Assert.Equal((3f, 4f, -10f), (camera.transform.position.x, camera.transform.position.y, camera.transform.position.z));
            Assert.Equal(new[] { "FadeOut", "FadeIn" }, camera.GetComponent<Animator>().told);
            Assert.Equal(new[] { "out", "in" }, ended);
            Assert.Same(shape, confiner.m_BoundingShape2D);
        }

        [Fact]
        public void WithoutAConfinerTheSwapIsOnlyLogged()
        {
            var manager = new GameObject("camera").AddComponent<CameraManager>();

            manager.ChangeCameraRestraints(null);

            Assert.True(Logged("cinemachine confiner could not be found"));
        }

        private static Transform Point(string name, float x, float y)
        {
            var point = new GameObject(name).transform;
            point.position = new Vector3(x, y, 0);
            return point;
        }

        [Fact]
        public void TheParallaxObjectFollowsTheCamerasProgressOnlyBetweenTheBorders()
        {
            var camera = new GameObject("main camera");
            camera.AddComponent<UnityEngine.Camera>();
            var moved = Point("moved", 0, 0);
            // The fields are set while the object is inactive, and Validate runs before SetActive,
            // so the script first wakes with its points already in place.
            var parallax = Inactive("parallax").AddComponent<PartialParallax>();
            Set(parallax, "objectToParallax", moved);
            Set(parallax, "moveStartPoint", Point("start", 0, 0));
            Set(parallax, "moveEndPoint", Point("end", 10, 0));
            Set(parallax, "cameraLowerBorder", Point("lower", 0, 0));
            Set(parallax, "cameraUpperBorder", Point("upper", 0, 10));
            Host.Validate(parallax);
            parallax.gameObject.SetActive(true);

            // The borders span y 0 to 10 and the move runs from x 0 to x 10. Camera y 5 is
            // halfway, giving x 5; the camera's x plays no part.
            camera.transform.position = new Vector3(3, 5, -10);
            Host.Step();
            Assert.Equal(new Vector2(5, 0), (Vector2)moved.position);
            // y 12 lies above the upper border, and the object stays at x 5 instead of going on to
            // the end point at x 10.
            camera.transform.position = new Vector3(3, 12, -10);
            Host.Step();
            Assert.Equal(new Vector2(5, 0), (Vector2)moved.position);
            // Back inside the borders, y 2.5 is a quarter of the way up, so the object goes to x
            // 2.5.
            camera.transform.position = new Vector3(-4, 2.5f, -10);
            Host.Step();
            Assert.Equal(new Vector2(2.5f, 0), (Vector2)moved.position);
        }
    }
}

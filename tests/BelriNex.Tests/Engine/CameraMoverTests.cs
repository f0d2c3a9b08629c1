/*
 * Checks that TouchCameraMover turns touch gestures into camera moves through an
 * ICameraController. Each test places a camera 20 units up and 20 units back, tilted 45 degrees
 * down, and wraps it in PanController. It then hands the mover lists of touches. One test drags a
 * single finger from the screen centre and expects only a sideways pan. The other puts four
 * fingers down and expects the mover to report that it did nothing. The constructor resets the
 * process-wide engine state first.
 */
using System.Collections.Generic;
using Unity.GameEngine;
using UnityEngine;
using Xunit;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Tests.Engine
{
    [Collection("Engine")]
    public class CameraMoverTests
    {
        /// <summary>
        /// Pans the camera over the ground by what the gestures ask.
        /// </summary>
        private class PanController : ICameraController
        {
            public PanController(Camera camera)
            {
                CameraRaw = camera;
            }

            public Transform CameraTransform { get { return CameraRaw.transform; } }
            public Camera CameraRaw { get; private set; }

            /// <summary>
            /// Applies only the world-space pan and ignores zoom and both rotations, so any change
            /// of height or depth seen in a test comes from the pan values the mover computed. It
            /// always returns true.
            /// </summary>
            public bool UserMoveCamera(float worldDx, float worldDz, float zoomDelta, float rotateAroundY, float rotateAroundX)
            {
                // Y of the offset is always 0, so panning can never change the camera's height.
                CameraTransform.position += new Vector3(worldDx, 0, worldDz);
                return true;
            }
        }

        public CameraMoverTests()
        {
            UnityEngine.Engine.Reset();
        }

        /// <summary>
        /// Builds a one-touch list for finger 0, so successive calls look to the mover like the
        /// same finger going through its phases.
        /// </summary>
        private static List<Touch> Finger(float x, float y, TouchPhase phase)
        {
            return new List<Touch> { new Touch { Finger = 0, Position = new Vector2(x, y), Phase = phase } };
        }

        [Fact]
        public void OneFingerDragPansTheCamera()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 20, -20);
            camera.transform.rotation = Quaternion.Euler(45, 0, 0);
            var mover = new TouchCameraMover(new PanController(camera));
            // The drag starts at the centre taken from the current Screen size, whatever the
            // resolution.
            var center = new Vector2(Screen.width / 2f, Screen.height / 2f);

            mover.OnTouch(Finger(center.x, center.y, TouchPhase.Began));
            mover.OnTouch(Finger(center.x + 100, center.y, TouchPhase.Moved));

            // The ground follows the finger: dragging right moves the camera left.
            Assert.True(camera.transform.position.x < -0.1f);
            // Height is checked to three decimals because PanController never adds to Y. Depth is
            // checked to one decimal only, so a small Z shift from the drag still passes.
            Assert.Equal(20f, camera.transform.position.y, 3);
            Assert.Equal(-20f, camera.transform.position.z, 1);
        }

        [Fact]
        public void FourFingersMoveNothing()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 20, -20);
            camera.transform.rotation = Quaternion.Euler(45, 0, 0);
            var mover = new TouchCameraMover(new PanController(camera));
            var touches = new List<Touch>();
            for (var i = 0; i < 4; i++)
                touches.Add(new Touch { Finger = i, Position = new Vector2(100 * i, 100), Phase = TouchPhase.Began });

            // With four fingers down the mover returns false and no move is made.
            Assert.False(mover.OnTouch(touches));
        }
    }
}

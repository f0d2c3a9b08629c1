/*
 * Holds the 3D camera controller, the FPS analyzer and a cached background component, and gives
 * the game one place to drive camera, background and scene setup. The constructor wraps the main
 * camera and picks anti-aliasing from screen width. One camera mover is created on first request
 * and then reset and reused, and Update forwards each frame to the camera controller.
 */
using System.IO;
using UnityEngine;
using Common.Geometry;
using Unity.GameEngine;

namespace BelriNex.Unity.Game
{
	// Класс для обработки графических событий
	public class GameGraphics
	{
		public const bool FakeTouches = true;
		public CameraController Camera3D;
		BackgroundEnvironment _bgScript;
		public readonly FpsAnalyzer Fps;

		public GameGraphics(bool focusState)
		{
			Fps = new FpsAnalyzer(!focusState);
			Camera3D = new CameraController(Camera.main);
			// Wider screens get less multisampling: 1920 gives 0, 1280 gives 2, and exactly 1100
			// gives 4 because the test is strictly greater.
			QualitySettings.antiAliasing = Screen.width >= 1600 ? 0: Screen.width > 1100 ? 2 : 4;
		}

        public CameraMover CameraMover { get; private set; }

		public void StartGame()
		{
			UnityEngine.Object.Instantiate(Share.PrefabLinks.MainScenePrefab);
		}

		public void DisableBackgrounds()
		{
			SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.None);
		}
        public void SwitchBackgroundTo(BackgroundEnvironment.BackgroundType type)
        {
            // The component is fetched once and cached; if the lookup fails, the switch is skipped
            // and the lookup is tried again on the next call.
            if (_bgScript == null)
            {
                _bgScript  = Share.PrefabLinks.GetComponent<BackgroundEnvironment>();

                //Check whether _bgScript was assigned successfully 
                if(_bgScript == null)
                {
                    Debug.LogError("Undefined component BackgroundEnvironment");
                    return;
                }
            }

            _bgScript.EnableBackground(type);            
		}
        public void SaveTextureToFile( Texture2D texture, string fileName )
        {
            var bytes = texture.EncodeToPNG();
            // FileMode.Create replaces any existing file of the same name under the data path.
            var file = File.Open(Application.dataPath + "/" + fileName, FileMode.Create);
            var binary = new BinaryWriter( file );
            binary.Write( bytes );
            file.Close();
        }

		public void Scroll(float scroll)
		{
			MouseCameraMover.Zoom(Camera3D, scroll);
		}
        public CameraMover MakeCameraMover(bool locked = false)
        {
            // Every caller shares this one mover, so its LockDirection is overwritten on each
            // call.
            if (CameraMover == null)
            {
                CameraMover = new TouchCameraMover(Camera3D);
            }
            else
            {
                CameraMover.Reset();
            }
            CameraMover.LockDirection = locked;
            return CameraMover;
        }
        public CameraMover MakeCameraMover(bool lockRotate, bool lockTilt)
		{
			// This passes false, which clears LockDirection before the rotate and tilt locks are
			// set.
			var mover = MakeCameraMover(false);
			mover.LockRotate = lockRotate;
			mover.LockTilt = lockTilt;
			return mover;
		}

		public void ResetCamera()
		{
			// камера центируется относительно центра базы
			if (Share.Client != null)
			{
		        if ( Share.ConfigCity.Building != null ) {
					Camera3D.UpdateMaxSize(Share.ConfigCity.Building.CitySize);
				}
			}
			Camera3D.CameraTransform.localRotation = DefaultCameraRotation;
			Camera3D.CameraTransform.localPosition = new Vector3(0, CameraMover.CameraHeightStart, 0);
		}

        public static Quaternion DefaultCameraRotation
        {
            // Pitches down 55 degrees about X and turns 45 degrees about Y.
            get { return Quaternion.Euler( 55, 45, 0 ); }
        }

		public void ResetCamera(FVector centerCameraTo, FSize baseSize)
		{
			ResetCamera();
			// This applies baseSize after the city size set by the call above.
			Camera3D.UpdateMaxSize(baseSize);
			Camera3D.MoveFast(centerCameraTo);
		}

		public void Update()
		{
			if (Camera3D != null)
				Camera3D.Update();
		}
	}
}

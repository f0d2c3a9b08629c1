/*
 * Camera mover for touch input: the state key is the number of active pointers, and one, two or
 * three fingers select a matching mover state while any other count yields none.
 */
using UnityEngine;

namespace Unity.GameEngine
{
	public class TouchCameraMover : CameraMover
	{
		public TouchCameraMover(ICameraController cameraController) : base(cameraController)
		{
		}

		protected override int StateHash()
		{
			return Info.Count;
		}

		protected override ICameraMoverState CreateState(int count)
		{
			switch(count)
			{
				case 1:
					return new CameraMoverOneFinger(Info);
				case 2:
					return new CameraMoverTwoFinger(Info);
				case 3:
					return new CameraMoverThreeFinger(Info);
				default:
					return null;
			}
		}
	}
}

/*
 * Camera mover for mouse input, where the state hash is a bitmask of pointer ids and the
 * right-mouse state wins over one-finger movement when both bits are set.
 */
using UnityEngine;

namespace Unity.GameEngine
{
	public class MouseCameraMover : CameraMover
	{
		public MouseCameraMover(ICameraController cameraController) : base(cameraController)
		{
			
		}

		public static void Zoom(ICameraController cameraController, float scroll)
		{
			// Scroll is scaled by screen height, so 0.1 on a 1000-pixel screen moves the camera by
			// -5 on the third axis.
			cameraController.UserMoveCamera(0, 0, -Screen.height*scroll*0.05f);
		}

		protected override int StateHash()
		{
			int res = 0;
			for(int i = 0; i != Info.Count; i++)
			{
				// Ids are folded into 0..31, so id 0 sets value 1 and id 1 sets value 2, which
				// CreateState maps to the right-mouse state.
				res |= 1 << (Info[i].Id & 31);
			}
			return res;
		}

		protected override ICameraMoverState CreateState(int mask)
		{
			if((mask & 2) != 0)
				return new CameraMoverRightMouse(Info);
			
			if((mask & 1) != 0)
				return new CameraMoverOneFinger(Info);
			
			return null;
		}
	}
}

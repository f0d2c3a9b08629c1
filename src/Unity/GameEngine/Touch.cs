/*
 * Engine touch record of finger id, screen position, phase and a mouse flag; ToString prints them
 * in braces, with ",mouse" appended only for mouse touches.
 */
using UnityEngine;

namespace Unity.GameEngine
{
	public struct Touch
	{
		public int Finger;
		public Vector2 Position;
		public TouchPhase Phase;
		public bool ItsMouse;

		public override string ToString()
		{
			return string.Format("{{{0},{1},{2}{3}}}", Finger, Position, Phase, ItsMouse ? ",mouse" : string.Empty);
		}
	}
}

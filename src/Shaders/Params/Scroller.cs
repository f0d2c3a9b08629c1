namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Прокрутка текстуры.
	/// </summary>
	[System.Serializable]
	public class Scroller
	{
		/// <summary>
		/// Позиция, размер и тайлинг текстуры.
		/// </summary>
		public TextureTransform Transform = new TextureTransform(1f, 1f, 0f, 0f);

		/// <summary>
		/// Скорости прокрутки по разным осям.
		/// </summary>
		public Vector2 ScrollSpeeds = new Vector2(1f, 1f);

		/// <summary>
		/// Общий множитель скорости прокрутки для этих осей.
		/// </summary>
		public float SpeedScale = 1f;

		/// <summary>
		/// Creates a scroller.
		/// </summary>
		public Scroller ()
		{}

		/// <summary>
		/// Возвращает смещение по прошествии указанного времени.
		/// </summary>
		/// <param name="scrollSpeeds">Скорости скроллов текстуры.</param>
		/// <param name="tiling">Тайлинг текстуры.</param>
		/// <param name="prevOffset">Первоначальное смещение текстуры.</param>
		/// <param name="timePos">Время в секундах, как будто смещение шло с этой скоростью.</param>
		public static Vector2 GetOffset(Vector2 scrollSpeeds, Vector2 tiling, Vector2 prevOffset, float timePos)
		{
			// The offset moves against the speed, scaled by tiling: speed 0.1 with tiling 2 over
			// 0.5 s subtracts 0.1.
			Vector2 offset = prevOffset - Vector2.Scale(scrollSpeeds, tiling) * timePos;
			// Wraps into -0.5..0.5 so the offset stays small as time grows; 0.7 becomes -0.3 and
			// 1.2 becomes 0.2.
			offset -= new Vector2(Mathf.Round(offset.x), Mathf.Round(offset.y));
			return offset;
		}

		/// <summary>
		/// Возвращает смещение по прошествии указанного времени.
		/// </summary>
		/// <param name="scrollSpeeds">Скорости скроллов текстуры.</param>
		/// <param name="prevTransform">Первоначальное трансформирование текстуры.</param>
		/// <param name="timePos">Время в секундах, как будто смещение шло с этой скоростью.</param>
		public static Vector2 GetOffset(Vector2 scrollSpeeds, TextureTransform prevTransform, float timePos)
		{
			return GetOffset(scrollSpeeds, prevTransform.Tiling, prevTransform.Offset, timePos);
		}

		/// <summary>
		/// Изменяет трансформ в соответствии с прошедшим временем и возвращает результирующий вектор преобразования.
		/// Именно этот метод вызывают, чтобы обработать скроллеры.
		/// </summary>
		public Vector4 Scroll()
		{
			// Advances the stored offset by one frame, so it should run once per frame; extra
			// calls scroll faster.
			Transform.Offset = GetOffset(ScrollSpeeds * SpeedScale, Transform, Time.deltaTime);

			return Transform.TransformVector;
		}
	}
}

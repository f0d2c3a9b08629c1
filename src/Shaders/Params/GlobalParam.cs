namespace Shaders.Params
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Информация об одном глобальном параметре ШЕЙДЕРА.
	/// Может содержать делегат, чтобы устанавливать параметр автоматически.
	/// Не MonoBehaviour для правильной сериализации (чтобы в редакторе всё было норм).
	/// </summary>
	[Serializable]
	public class GlobalParam
	{
		/// <summary>
		/// Тип делегата, что хранится в классе.
		/// </summary>
		public enum GetterMode
		{
			/// <summary>
			/// Нет делегата.
			/// </summary>
			None,
			/// <summary>
			/// Целое число.
			/// </summary>
			Int,
			/// <summary>
			/// Вещ.число.
			/// </summary>
			Float,
			/// <summary>
			/// Цвет.
			/// </summary>
			Color,
			/// <summary>
			/// V4
			/// </summary>
			Vector4,
			/// <summary>
			/// V3
			/// </summary>
			Vector3,
			/// <summary>
			/// V2
			/// </summary>
			Vector2,
			/// <summary>
			/// Матрица
			/// </summary>
			Matrix,
			/// <summary>
			/// Текстура
			/// </summary>
			Texture,
			/// <summary>
			/// Текстура со сдвигом
			/// </summary>
			TextureWithTransform,
			/// <summary>
			/// ComputeBuffer.
			/// </summary>
			ComputeBuffer
		}

		/// <summary>
		/// Нельзя установить параметр шейдера, потому что не указан тип делегата
		/// (данные параметра не записаны).
		/// </summary>
		public class CantDoAuto : InvalidOperationException {
			/// <summary>
			/// No data instance.
			/// </summary>
			public CantDoAuto()
				: base("Getter mode is not specified (probably because getter itself is not provided).")
			{}
		}

		/// <summary>
		/// Нужно имя для этого действия.
		/// </summary>
		public class NoName : InvalidOperationException
		{
			/// <summary>
			/// No name instance.
			/// </summary>
			public NoName()
				: base("Texture's property name is not set.")
			{}
		}

		/// <summary>
		/// Cash for shader property ID.
		/// </summary>
		private int _id;

		/// <summary>
		/// Paired with _id: while false, the ID getter recomputes it from _name on the next read.
		/// </summary>
		private bool _isIdStored = false;

		/// <summary>
		/// Cash for texture's transform parameter ID.
		/// </summary>
		private int _texTransformId;

		/// <summary>
		/// Same for _texTransformId; any name change clears it, even after a direct assignment.
		/// </summary>
		private bool _isTexTransformIdStored = false;

		/// <summary>
		/// Selects which single getter field below is live; SetAuto and UnsetAuto throw CantDoAuto
		/// while it is None.
		/// </summary>
		[SerializeField]
		GetterMode _getterMode = GetterMode.None;

		/// <summary>
		/// At most one getter is non-null at a time, since every SetGetter overload clears the
		/// others first.
		/// </summary>
		[SerializeField]
		Func<int> _getterInt = null;
		[SerializeField]
		Func<float> _getterFloat = null;
		[SerializeField]
		Func<Color> _getterColor = null;
		[SerializeField]
		Func<Vector4> _getterV4 = null;
		[SerializeField]
		Func<Vector3> _getterV3 = null;
		[SerializeField]
		Func<Vector2> _getterV2 = null;
		[SerializeField]
		Func<Matrix4x4> _getterMatrix = null;
		[SerializeField]
		Func<Texture> _getterTexture = null;
		[SerializeField]
		Func<TextureWithTransform> _getterTexTrans = null;
		[SerializeField]
		Func<ComputeBuffer> _getterBuffer = null;

		/// <summary>
		/// Shader's property name.
		/// </summary>
		[SerializeField]
		string _name = string.Empty;

		/// <summary>
		/// Neutral values that UnsetAuto writes back, chosen by mode.
		/// </summary>
		[NonSerialized]
		static readonly Color _defaultColor = new Color(1f, 1f, 1f, 1f);
		[NonSerialized]
		static readonly Vector4 _defaultVector = new Vector4(0f, 0f, 0f, 0f);
		[NonSerialized]
		static readonly Matrix4x4 _defaultMatrix = Matrix4x4.identity;
		/// <summary>
		/// Tiling 1,1 and offset 0,0, with no texture.
		/// </summary>
		[NonSerialized]
		static readonly TextureWithTransform _defaultTexTrans = new TextureWithTransform { Texture = null, Transform = new Vector4(1f, 1f, 0f, 0f) };

		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим целое число.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam New(string name, Func<int> func)
		{
			// Every factory sets the name first, then the getter, so the mode always matches the
			// delegate's return type.
			return new GlobalParam(name).SetGetter(func);
		}

		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим вещественное число.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam New(string name, Func<float> func)
		{
			return new GlobalParam(name).SetGetter(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим цвет.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam New(string name, Func<Color> func)
		{
			return new GlobalParam(name).SetGetter(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим вектор 4-мя аргументами.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam NewVector4(string name, Func<Vector4> func)
		{
			// Vector getters use named factories; the value from this lambda goes out unchanged.
			return new GlobalParam(name).SetGetterVector4(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим вектор 3-мя аргументами.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam NewVector3(string name, Func<Vector3> func)
		{
			// The Vector3 is sent as x, y, z with w = 0.
			return new GlobalParam(name).SetGetterVector3(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим вектор 2-мя аргументами.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam NewVector2(string name, Func<Vector2> func)
		{
			// The Vector2 is sent as x, y with z and w both 0.
			return new GlobalParam(name).SetGetterVector2(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим матрицу.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam New(string name, Func<Matrix4x4> func)
		{
			return new GlobalParam(name).SetGetter(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим текстуру.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam New(string name, Func<Texture> func)
		{
			return new GlobalParam(name).SetGetter(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим текстуру со сдвигом.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam New(string name, Func<TextureWithTransform> func)
		{
			// Texture goes under the name and its transform under name + "_ST", e.g.
			// "_gGrassWindNoise" and "_gGrassWindNoise_ST".
			return new GlobalParam(name).SetGetter(func);
		}
		/// <summary>
		/// Создаёт параметр глобального шейдера, с геттером, возвращающим буфер.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="name">Shader's property name.</param>
		/// <param name="func">Setter/Getter.</param>
		public static GlobalParam New(string name, Func<ComputeBuffer> func)
		{
			// Buffers are set by name, not by cached ID, so this parameter needs a non-empty name.
			return new GlobalParam(name).SetGetter(func);
		}

		/// <summary>
		/// Параметры текстуры.
		/// </summary>
		/// <param name="name">Shader's texture property name.</param>
		public GlobalParam(string name)
		{
			// Goes through _nameSetter so both ID caches start invalid.
			_nameSetter(name);
		}

		/// <summary>
		/// ID параметра.
		/// </summary>
		/// <value>The I.</value>
		public int ID {
			get {
				// Cached after the first read, so PropertyToID runs once per name.
				if (_isIdStored)
					return _id;

				// отловим ошибку
				if (_name == string.Empty)
					throw new NoName();

				// а иначе - считаем
				_id = Shader.PropertyToID(_name);
				_isIdStored = true;
				return _id;
			}
			set {
				// Assigning an ID drops the name, so TexTransformID reads and ComputeBuffer sets
				// throw afterwards unless their own values were supplied.
				_nameSetter(string.Empty);
				// Must follow _nameSetter, which clears this flag.
				_isIdStored = true;
				_id = value;
			}
		}

		/// <summary>
		/// Calculates parameter ID (and texture transform ID, if needed).
		/// </summary>
		/// <returns>Property number.</returns>
		public int CalcID()
		{
			// Eager form of the ID getter for warming the cache before the first Set; unlike the
			// getter it always recomputes.
			if (_name == string.Empty)
				throw new NoName();

			_isIdStored = true;
			_id = Shader.PropertyToID(_name);

			// The "_ST" ID is only precomputed for TextureWithTransform; other modes derive it
			// lazily if TexTransformID is ever read.
			if (_getterMode == GetterMode.TextureWithTransform)
			{
				_isTexTransformIdStored = true;
				_texTransformId = Shader.PropertyToID(_name + "_ST");
			}
			else {
				_isTexTransformIdStored = false;
			}

			return _id;
		}

		/// <summary>
		/// Устанавливает свойство имени.
		/// Сбрасывает ID'шник, чтобы он пересчитался в следующий раз.
		/// </summary>
		/// <param name="value">The string to set.</param>
		void _nameSetter(string value)
		{
			// Any rename invalidates both cached IDs, including one assigned through
			// TexTransformID.
			_isIdStored = false;
			_isTexTransformIdStored = false;

			_name = value;
		}

		/// <summary>
		/// Shader's property name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
				return _name;
			}
			set {
				_nameSetter(value);
			}
		}

		/// <summary>
		/// Gets or sets the transform ID of the texture.
		/// </summary>
		/// <value>The transform ID.</value>
		public int TexTransformID {
			get {
				// Derived lazily as _name + "_ST" unless assigned directly.
				if (_isTexTransformIdStored)
					return _texTransformId;

				// отловим ошибку
				if (_name == string.Empty)
					throw new NoName();

				// а иначе - считаем
				_texTransformId = Shader.PropertyToID(_name + "_ST");
				_isTexTransformIdStored = true;

				return _texTransformId;
			}
			set {
				// A directly assigned ID lasts until the next name change.
				_texTransformId = value;
				_isTexTransformIdStored = true;
			}
		}

		/// <summary>
		/// Какой вид делегата используется в этом параметре.
		/// </summary>
		/// <value>Getter mode.</value>
		public GetterMode GetterUsed {
			get {
				return _getterMode;
			}
		}

		/// <summary>
		/// Устанавливает параметр как целое число.
		/// </summary>
		/// <param name="value">Value.</param>
		public void Set(int value)
		{
			// Every Set goes through ID, so the first call on an uncached parameter throws NoName
			// when the name is empty.
			Shader.SetGlobalInt(ID, value);
		}
		/// <summary>
		/// Устанавливает параметр как вещественное число.
		/// </summary>
		/// <param name="value">Value.</param>
		public void Set(float value)
		{
			Shader.SetGlobalFloat(ID, value);
		}
		/// <summary>
		/// Устанавливает параметр как цвет.
		/// </summary>
		/// <param name="value">Value.</param>
		public void Set(Color value)
		{
			Shader.SetGlobalColor(ID, value);
		}
		/// <summary>
		/// Устанавливает параметр как вектор из 4-х частей.
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetVector4(Vector4 value)
		{
			Shader.SetGlobalVector(ID, value);
		}
		/// <summary>
		/// Устанавливает параметр как вектор из трёх частей.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="last">Last value part.</param>
		public void SetVector3(Vector3 value, float last = 0f)
		{
			// Example: SetVector3((1, 2, 3)) sends (1, 2, 3, 0).
			SetVector4(new Vector4(value.x, value.y, value.z, last));
		}
		/// <summary>
		/// Устанавливает параметр как вектор из двух частей.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="last">Last value part.</param>
		public void SetVector2(Vector2 value, float last = 0f)
		{
			// Both z and w take last: SetVector2((1, 2), 5) sends (1, 2, 5, 5).
			SetVector4(new Vector4(value.x, value.y, last, last));
		}
		/// <summary>
		/// Устанавливает параметр как матрицу.
		/// </summary>
		/// <param name="value">Value.</param>
		public void Set(Matrix4x4 value)
		{
			Shader.SetGlobalMatrix(ID, value);
		}
		/// <summary>
		/// Устанавливает параметр как текстуру.
		/// </summary>
		/// <param name="tex">Value.</param>
		public void Set(Texture tex)
		{
			Shader.SetGlobalTexture(ID, tex);
		}
		/// <summary>
		/// Устанавливает параметр как текстуру с её трансформацией.
		/// </summary>
		/// <param name="texData">Value.</param>
		public void Set(TextureWithTransform texData)
		{
			// The texture goes under ID and its tiling/offset vector under TexTransformID; both
			// IDs must resolve.
			Shader.SetGlobalTexture(ID, texData.Texture);
			Shader.SetGlobalVector(TexTransformID, texData.Transform);
		}
		/// <summary>
		/// Устанавливает параметр как текстуру с её трансформацией.
		/// </summary>
		/// <param name="tex">Texture.</param>
		/// <param name="transform">Transform value.</param>
		public void Set(Texture tex, Vector4 transform)
		{
			Shader.SetGlobalTexture(ID, tex);
			Shader.SetGlobalVector(TexTransformID, transform);
		}
		/// <summary>
		/// Устанавливает параметр как буфер.
		/// Буфер для свойства должен быть задан.
		/// </summary>
		/// <param name="buffer">Buffer.</param>
		public void Set(ComputeBuffer buffer)
		{
			// Not routed through ID: an assigned ID without a name is not enough here.
			if (_name == string.Empty)
				throw new InvalidOperationException("Can't set compute buffer because property name is not provided.");
			
			Shader.SetGlobalBuffer(_name, buffer);
		}

		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunction(Func<int> func)
		{
			// The delegate runs on every call; a null delegate throws NullReferenceException at
			// Invoke.
			Set(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunction(Func<float> func)
		{
			Set(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunction(Func<Color> func)
		{
			Set(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunctionVector4(Func<Vector4> func)
		{
			SetVector4(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunctionVector3(Func<Vector3> func)
		{
			SetVector3(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunctionVector2(Func<Vector2> func)
		{
			SetVector2(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunction(Func<Matrix4x4> func)
		{
			Set(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunction(Func<Texture> func)
		{
			Set(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunction(Func<TextureWithTransform> func)
		{
			Set(func.Invoke());
		}
		/// <summary>
		/// Делегат получения не задействован и не понадобится.
		/// Устанавливает параметр в соответствии с переданным делегатом.
		/// </summary>
		/// <param name="func">Daelegate.</param>
		public void SetWithFunction(Func<ComputeBuffer> func)
		{
			Set(func.Invoke());
		}

		/// <summary>
		/// Очищает геттеры.
		/// </summary>
		void _clearGetters()
		{
			_getterMode = GetterMode.None;
			_getterInt = null;
			_getterFloat = null;
			_getterColor = null;
			_getterV4 = null;
			_getterV3 = null;
			_getterV2 = null;
			_getterMatrix = null;
			_getterTexture = null;
			_getterTexTrans = null;
			_getterBuffer = null;
		}

		/// <summary>
		/// Устанавливает делегат получения целого числа.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetter(Func<int> func)
		{
			// Replacing the getter also switches the mode, so SetAuto and UnsetAuto follow the
			// latest call; returns this so New can chain it.
			_clearGetters();
			_getterMode = GetterMode.Int;
			_getterInt = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения вещественного числа.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetter(Func<float> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Float;
			_getterFloat = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения цвета.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetter(Func<Color> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Color;
			_getterColor = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения вектора 4-мя параметрами.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetterVector4(Func<Vector4> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Vector4;
			_getterV4 = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения вектора 3-мя параметрами.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetterVector3(Func<Vector3> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Vector3;
			_getterV3 = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения вектора 2-мя параметрами.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetterVector2(Func<Vector2> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Vector2;
			_getterV2 = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения матрицы.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetter(Func<Matrix4x4> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Matrix;
			_getterMatrix = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения текстуры.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetter(Func<Texture> func)
		{
			_clearGetters();
			_getterMode = GetterMode.Texture;
			_getterTexture = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения текстуры со сдвигом.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetter(Func<TextureWithTransform> func)
		{
			_clearGetters();
			_getterMode = GetterMode.TextureWithTransform;
			_getterTexTrans = func;

			return this;
		}
		/// <summary>
		/// Устанавливает делегат получения буфера.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="func">Get function.</param>
		public GlobalParam SetGetter(Func<ComputeBuffer> func)
		{
			_clearGetters();
			_getterMode = GetterMode.ComputeBuffer;
			_getterBuffer = func;

			return this;
		}

		/// <summary>
		/// Устанавливает параметр глобального шейдера.
		/// Автоматически выбирает нужный метод.
		/// </summary>
		public void SetAuto()
		{
			switch (_getterMode)
			{
				case GetterMode.Int:
					// Each mode reads only its own getter field; the others are null after
					// _clearGetters.
					SetWithFunction(_getterInt);
					break;
				case GetterMode.Float:
					SetWithFunction(_getterFloat);
					break;
				case GetterMode.Color:
					SetWithFunction(_getterColor);
					break;
				case GetterMode.Vector4:
					SetWithFunctionVector4(_getterV4);
					break;
				case GetterMode.Vector3:
					SetWithFunctionVector3(_getterV3);
					break;
				case GetterMode.Vector2:
					SetWithFunctionVector2(_getterV2);
					break;
				case GetterMode.Matrix:
					SetWithFunction(_getterMatrix);
					break;
				case GetterMode.Texture:
					SetWithFunction(_getterTexture);
					break;
				case GetterMode.TextureWithTransform:
					SetWithFunction(_getterTexTrans);
					break;
				case GetterMode.ComputeBuffer:
					SetWithFunction(_getterBuffer);
					break;
				default:
					// Reached only when no SetGetter overload has been called on this instance.
					throw new CantDoAuto();
			}
		}

		/// <summary>
		/// Обнуляет параметр глобального шейдера.
		/// Требует, чтобы один из делегатов был использован (пусть и пустой).
		/// </summary>
		public void UnsetAuto()
		{
			// Writes neutral values by mode without invoking the getter, so a null getter is fine
			// here as long as a mode was set.
			switch (_getterMode)
			{
				case GetterMode.Int:
					Set(0);
					break;
				case GetterMode.Float:
					Set(0f);
					break;
				case GetterMode.Color:
					// Colours reset to white, not black.
					Set(_defaultColor);
					break;
				case GetterMode.Vector4:
					SetVector4(_defaultVector);
					break;
				case GetterMode.Vector3:
					// Vector3 and Vector2 modes also clear all four components to zero.
					SetVector4(_defaultVector);
					break;
				case GetterMode.Vector2:
					SetVector4(_defaultVector);
					break;
				case GetterMode.Matrix:
					Set(_defaultMatrix);
					break;
				case GetterMode.Texture:
					Set((Texture)null);
					break;
				case GetterMode.TextureWithTransform:
					// Clears the texture and restores tiling 1,1 and offset 0,0 under the "_ST"
					// ID.
					Set(_defaultTexTrans);
					break;
				case GetterMode.ComputeBuffer:
					// Still needs a non-empty name, like every buffer set.
					Set((ComputeBuffer)null);
					break;
				default:
					throw new CantDoAuto();
			}
		}
	}
}

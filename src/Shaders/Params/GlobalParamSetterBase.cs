namespace Shaders.Params
{
	using UnityEngine;
	using WELVALIO.Extensions;

	/// <summary>
	/// Base for components that set global shader parameters.
	/// This class works with setters (funcs) instead of property values.
	/// </summary>
	[ExecuteInEditMode]
	public abstract class GlobalParamSetterBase : MonoBehaviour
	{
		#region Feilds

		[System.NonSerialized]
		private int _numParamsAwake;

		[System.NonSerialized]
		private bool _numParamsAwakeCalculated;

		[System.NonSerialized]
		private int _numParamsUpdate;

		[System.NonSerialized]
		private bool _numParamsUpdateCalculated;

		[System.NonSerialized]
		private int _numKeywords;

		[System.NonSerialized]
		private bool _numKeywordsCalculated;

		#endregion


		#region Properties

		/// <summary>
		/// Cached length of ParamsAwake.
		/// </summary>
		/// <value>The number of parameters.</value>
		protected int NumParamsAwake
		{
			get {
				if (_numParamsAwakeCalculated)
					return _numParamsAwake;

				// Cached on first read; replacing ParamsAwake afterwards keeps the old count, so
				// subclasses assign the arrays in their constructors.
				_numParamsAwake = ParamsAwake.Length;
				_numParamsAwakeCalculated = true;

				return _numParamsAwake;
			}
		}

		/// <summary>
		/// Cached length of ParamsUpdate.
		/// </summary>
		/// <value>The number of parameters.</value>
		protected int NumParamsUpdate
		{
			get {
				if (_numParamsUpdateCalculated)
					return _numParamsUpdate;

				_numParamsUpdate = ParamsUpdate.Length;
				_numParamsUpdateCalculated = true;

				return _numParamsUpdate;
			}
		}

		/// <summary>
		/// Cached length of Keywords.
		/// </summary>
		/// <value>The number of keywords.</value>
		protected int NumKeywords
		{
			get {
				if (_numKeywordsCalculated)
					return _numKeywords;

				// Keywords default to an empty array, so no keyword is touched unless a subclass
				// fills it.
				_numKeywords = Keywords.Length;
				_numKeywordsCalculated = true;

				return _numKeywords;
			}
		}

		#endregion


		#region Protected params

		/// <summary>
		/// Параметры, которые устанавливаются в 'Awake'.
		/// NonSerialized, чтобы редактор не пытался сам сериализовать.
		/// </summary>
		[System.NonSerialized]
		protected GlobalParam[]	ParamsAwake = new GlobalParam[0];

		/// <summary>
		/// Параметры, которые нужно обновлять в 'Update'.
		/// NonSerialized, чтобы редактор не пытался сам сериализовать.
		/// </summary>
		[System.NonSerialized]
		protected GlobalParam[]	ParamsUpdate = new GlobalParam[0];

		/// <summary>
		/// Ключевые слова, которые тоже нужно ставить.
		/// NonSerialized, чтобы редактор не пытался сам сериализовать.
		/// </summary>
		[System.NonSerialized]
		protected string[] Keywords = new string[0];

		#endregion


		#region Actions

		/// <summary>
		/// Включает ключевые слова, но не устанавливает параметры.
		/// </summary>
		public GlobalParamSetterBase SetKeywords ()
		{
			for (int i = 0, maxi = NumKeywords; i < maxi; i++)
				Shader.EnableKeyword(Keywords[i]);

			return this;
		}

		/// <summary>
		/// Устанавливает все параметры, что не меняются со временем (т.е. кроме помеченных "Update").
		/// </summary>
		public GlobalParamSetterBase SetValues()
		{
			int	numParams = NumParamsAwake;
			// Empty list: the extension is not called at all.
			if (numParams == 0)
				return this;

			ParamsAwake.SetAuto(numParams);
			return this;
		}

		/// <summary>
		/// Устанавливает параметры, что меняются (именно ИЗМЕНЯЮТСЯ) со временем.
		/// </summary>
		public void UpdateValues()
		{
			int	numParams = NumParamsUpdate;
			if (numParams == 0)
				return;

			ParamsUpdate.SetAuto(numParams);
		}

		/// <summary>
		/// Посчитать ID-шники параметров, чтобы потом без перерасчёта их устанавливать.
		/// </summary>
		public GlobalParamSetterBase CalcIDs()
		{
			// Resolves IDs for both lists up front so the per-frame Update does not look names up.
			int numParams = NumParamsAwake;
			if (numParams != 0)
				ParamsAwake.CalcIDs(numParams);

			numParams = NumParamsUpdate;
			if (numParams != 0)
				ParamsUpdate.CalcIDs(numParams);

			return this;
		}

		/// <summary>
		/// Устанавливает ключевые слова и все параметры.
		/// </summary>
		public GlobalParamSetterBase SetAll()
		{
			SetKeywords();
			return SetValues();
		}

		/// <summary>
		/// Отключает ключевые слова.
		/// </summary>
		public GlobalParamSetterBase UnsetKeywords()
		{
			for (int i = 0, maxi = NumKeywords; i < maxi; i++)
				Shader.DisableKeyword(Keywords[i]);

			return this;
		}

		/// <summary>
		/// Устанавливает пустые параметры.
		/// </summary>
		public GlobalParamSetterBase UnsetValues()
		{
			// Each parameter gets its mode's neutral value, e.g. floats 0 and colours white.
			ParamsAwake.UnsetAuto();
			ParamsUpdate.UnsetAuto();

			return this;
		}

		/// <summary>
		/// Unset all.
		/// </summary>
		public GlobalParamSetterBase UnsetAll()
		{
			UnsetKeywords();
			return UnsetValues();
		}

		#endregion


		#region MonoBehaviour methods

		/// <summary>
		/// Called by Unity to enable scripts.
		/// </summary>
		public void Awake()
		{
			// IDs first, so SetAll finds them cached; a parameter with an empty name throws NoName
			// here.
			CalcIDs();
			SetAll();
		}

		/// <summary>
		/// Called by Unity to enable scripts.
		/// </summary>
		public void OnEnable()
		{
			// Runs right after Awake on first activation, so values are pushed twice then; later
			// re-enables push the current field values.
			SetAll();
		}

		/// <summary>
		/// Update instance.
		/// </summary>
		public void Update()
		{
			UpdateValues();
		}

		/// <summary>
		/// Called by Unity to disable scripts.
		/// </summary>
		public void OnDestroy()
		{
			// There is no OnDisable, so a disabled component leaves its keywords and values in
			// place until it is destroyed.
			UnsetAll();
		}

		#endregion
	}
}

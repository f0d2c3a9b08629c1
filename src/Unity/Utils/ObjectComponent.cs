using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Utils
{
	/// <summary>
	/// A named root object holding one model. Setting Source puts a new instance of that prefab in
	/// place of the old model; SetModel takes a ready instance.
	/// </summary>
	public class ObjectComponent : I3DModelComponent, IDestroyableComponent
	{
		private GameObject _source;

		public ObjectComponent(string name, GameObject source = null)
		{
			Root = new GameObject(name);
			Source = source;
		}

		public GameObject Root { get; private set; }

		public GameObject Model { get; private set; }

		public event Action ModelUpdated;

		/// <summary>
		/// Setting the prefab the model already comes from keeps the model.
		/// </summary>
		public GameObject Source
		{
			get { return _source; }
			set
			{
				if(value == _source && Model != null)
					return;
				_source = value;
				SetModel(value != null ? Object.Instantiate(value) : null);
			}
		}

		/// <summary>
		/// Destroys the old model and parents model under Root, keeping its local placement.
		/// </summary>
		public void SetModel(GameObject model)
		{
			if(Model != null && Model != model)
				Object.Destroy(Model);
			Model = model;
			if(model != null)
				model.transform.SetParent(Root.transform, false);
			if(ModelUpdated != null)
				ModelUpdated();
		}

		public bool ModelVisible()
		{
			if(Model == null)
				return false;
			foreach(var r in Model.GetComponentsInChildren<Renderer>())
			{
				if(r.isVisible)
					return true;
			}
			return false;
		}

		public virtual void Destroy()
		{
			if(Root != null)
				Object.Destroy(Root);
			Root = null;
			Model = null;
		}
	}
}

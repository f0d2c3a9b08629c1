namespace Unity.Utils
{
	/// <summary>
	/// A part of a game object's view kept in a Container.
	/// </summary>
	public interface IComponent
	{
	}

	public interface IUpdatableComponent
	{
		void Update();
	}

	/// <summary>
	/// A part that frees what it holds when its container drops it.
	/// </summary>
	public interface IDestroyableComponent
	{
		void Destroy();
	}
}

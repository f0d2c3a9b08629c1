using BelriNex.Model.User;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// A scene that shows a base: it gives the view containers of its buildings and obstacles and
    /// redraws an obstacle's progress.
    /// </summary>
    public interface IUserHomeScene
    {
        Container<IComponent> GetBuildingContainer(Building building);

        Container<IComponent> GetObstacleContainer(Obstacle obstacle);

        void SyncProgress(Container<IComponent> container, Obstacle obstacle);
    }
}

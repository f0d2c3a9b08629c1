/*
 * Visitor that stores in Result the display name of the worker's building or obstacle description,
 * whichever Visit overload the worker dispatches to.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui
{
	class WorkerDisplayNameVisitor : IWorkerVisitor
	{
		public string Result;

		public void Visit(WorkerBuilding worker)
		{
			Result = ShareUtils.DisplayName(worker.Building.Description);
		}

		public void Visit(WorkerObstacle worker)
		{
			Result = ShareUtils.DisplayName(worker.Obstacle.Description);
		}
	}
}

/*
 * Helpers over workers and completable jobs: they match a worker to its target by reference, work
 * out time left, and price immediate completion.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public static class WorkerUtils
    {
        public static bool WorkingOn(this IWorker worker, Building building)
        {
            // Only a building worker can match a building; any other kind of worker gives false.
            var wb = worker as WorkerBuilding;
            return wb != null && wb.Building == building;
        }

        public static bool WorkingOn(this IWorker worker, Obstacle obstacle)
        {
            var wo = worker as WorkerObstacle;
            return wo != null && wo.Obstacle == obstacle;
        }

        /// <summary>
        ///     Calculates time left before completion of this job
        /// </summary>
        /// <returns>Time left</returns>
        public static System.TimeSpan DurationLeft(this ICompletable completable)
        {
            // The result is negative once FinishTime has passed.
            return completable.FinishTime - completable.Now;
        }

        /// <summary>
        /// A free job costs zero gems; otherwise the building config prices the time left.
        /// </summary>
        public static Cost ImmediateCompleteCost(this ICompletable completable)
        {
            if (completable.FreeComplete)
                return new Cost(ResourceId.Gems, 0);
            var timeLeft = completable.DurationLeft();
            return completable.BuildingConfig.ImmediateCost(timeLeft);
        }

        public static int ImmediateCompleteCostValue(this ICompletable completable)
        {
            return completable.ImmediateCompleteCost().Value;
        }

        /// <summary>
        /// Returns the same visitor, so a caller can read its results right after dispatch.
        /// </summary>
        public static TVisitor AcceptEx<TVisitor>(this IWorker worker, TVisitor visitor) where TVisitor : IWorkerVisitor
        {
            worker.Accept(visitor);
            return visitor;
        }
    }
}

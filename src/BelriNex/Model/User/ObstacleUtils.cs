/*
 * Extension helpers that find the worker attached to an obstacle through its parent's Workers and
 * derive collection state from it. They give a zero TimeSpan when no worker, or for
 * CollectDuration no WorkerObstacle, is found.
 */
using System;
namespace BelriNex.Model.User
{
  public static class ObstacleUtils
  {
    public static IWorker Worker(this Obstacle obstacle)
    {
      return obstacle.Parent.Workers.Find(obstacle);
    }

    public static TimeSpan CollectTimeLeft(this Obstacle obstacle)
    {
      IWorker worker = obstacle.Worker();
      return worker != null ? worker.DurationLeft() : new TimeSpan();
    }

    public static TimeSpan CollectDuration(this Obstacle obstacle)
    {
      WorkerObstacle job = obstacle.Worker() as WorkerObstacle;
      return job != null ? job.Duration : new TimeSpan();
    }

    public static bool InCollectProgress(this Obstacle obstacle)
    {
      return obstacle.Worker() != null;
    }

    public static bool IsFlyingObstacle(this Obstacle obstacle)
    {
      return !obstacle.Description.FixedPosition;
    }
  }
}

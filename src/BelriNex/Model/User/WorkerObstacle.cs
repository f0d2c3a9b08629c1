/*
 * A timed job that clears one obstacle. It takes its duration from the obstacle's collect time and
 * is never free to complete. Cancel refunds the collect cost. Complete picks at most one reward
 * from the description's list using the obstacle's Reward value, gives it, and removes the
 * obstacle along with the Cost that was chosen.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class WorkerObstacle : WorkerBase
    {
        public const int Id = 2;

        public WorkerObstacle(Obstacle obstacle, DateTime? startTime)
            : base(obstacle.Parent.Workers, startTime)
        {
            Obstacle = obstacle;
        }

        public Obstacle Obstacle { get; private set; }

        public override int Type { get { return Id; } }
        public override bool FreeComplete { get { return false; } }

        public override TimeSpan Duration { get { return Obstacle.Description.CollectTime; } }

        public override void Cancel()
        {
            // The refund and notification happen only when the worker was still active.
            if (Owner.Remove(this))
            {
                Owner.Resources.Give(Obstacle.Description.CollectCost, ResourceChangeReason.CancelRemoveObstacle);
                Owner.SetModified(UserBlock.Header);
                Owner.Obstacles.NotifyChanged(Obstacle);
            }
        }

        public override void Complete(bool forced)
        {
            if (Owner.Now >= FinishTime || forced)
            {
                Owner.Remove(this);
                var description = Obstacle.Description;
                var reward = Obstacle.Reward;
                // The reward starts at value 0, so when no reward is chosen the obstacle is
                // removed with a zero amount.
                var add = new Cost(description.RewardResource, 0);
                var rewards = description.Rewards;
                // -1 means the HQ level has not been read yet; it is read at most once, and only
                // when a reward is tied to an HQ level.
                var hqLevel = -1;
                if (rewards != null)
                {
                    for (var i = 0; i != rewards.Length; ++i)
                    {
                        var currentReward = rewards[i];
                        // A reward whose HqLevel is 0 applies at any HQ level; otherwise it
                        // applies only at exactly that level.
                        if (currentReward.HqLevel != 0)
                        {
                            if (hqLevel == -1)
                                hqLevel = BuildingsUtils.HqLevel(Owner.City.Buildings);
                            if (currentReward.HqLevel != hqLevel)
                                continue;
                        }
                        // Probabilities are taken from the Reward value until it goes negative.
                        // With Reward 35 and probabilities 20, 30, 50, the value becomes 15 and
                        // then -15, so the second reward is given.
                        reward -= currentReward.Probability;
                        if (reward < 0)
                        {
                            add.Value = currentReward.Count;
                            Owner.Resources.Give(add, ResourceChangeReason.RemoveObstacle);
                            break;
                        }
                    }
                }
                // As with buildings, the removal time is capped at Now for a forced early finish.
                var time = FinishTime > Owner.Now ? Owner.Now : FinishTime;
                Owner.Obstacles.Remove(Obstacle, time, add);
                Owner.SetModified(UserBlock.Header);
                Owner.SetModified(UserBlock.Header);
            }
        }

        public override void Accept(IWorkerVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override string ToString()
        {
            return string.Format("{{Obstacle={0}, StartTime={1}, FinishTime={2}}}", Obstacle, StartTime, FinishTime);
        }
    }
}

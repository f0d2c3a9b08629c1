/*
 * Timing rules for generating items up to Total. Process runs any generations that are due and
 * schedules the next one, while Update can pull that schedule earlier.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public struct GenerationConfig
	{
		public TimeSpan Min;
		public TimeSpan Max;
		public TimeSpan Inc;
		public int Total;

		public override string ToString()
		{
			return String.Format("{{Min: {0}, Max: {1}, Inc: {2}, Total: {3}}}", Min, Max, Inc, Total);
		}

		public bool Process<TKey>(DateTime now, ref DateTime next, TKey key, IGenerationContext<TKey> context, MersenneTwister random)
		{
			var result = false;
			if (now >= next && Total > 0)
			{
				var count = context.Count(key);
				if (count < Total)
				{
					// Catches up on every missed slot. Each success raises the count and pushes
					// next back by a delay that grows with that count. A failed Generate stops the
					// loop and leaves next as it is.
					while (now >= next && count < Total)
					{
						if (context.Generate(key, random))
						{
							++count;
							next += RandomDelay(count, random);
							result = true;
						}
						else
						{
							break;
						}
					}
				}
				else
				{
					// max out, don't generate anything
					next = DateTime.MaxValue;
					result = true;
				}
			}
			return result;
		}
		
		public TimeSpan RandomDelay(int count, MersenneTwister random)
		{
			// The delay in ticks is Inc times count, plus Min, plus a draw from Random.Next
			// bounded by Min and Max. For example, count 2, Inc 1 min and Min 5 min give 7 min
			// plus the draw.
			return TimeSpan.FromTicks(Inc.Ticks*count + Min.Ticks + global::Common.Nexus.Random.Next(random, Min.Ticks, Max.Ticks));
		}

		public bool Update<TKey>(DateTime now, ref DateTime next, TKey key, Func<TKey,int> counter, MersenneTwister random)
		{
			if (Total != 0)
			{
				var count = counter(key);
				if (count < Total)
				{
					var generation = now + RandomDelay(count, random);
					if (generation < next)
					{
						next = generation;
						return true;
					}
				}
			}
			return false;
		}
	}
}

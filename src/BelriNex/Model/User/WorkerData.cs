/*
 * An internal worker record: its type, start time and an index.
 */
using System;

namespace BelriNex.Model.User
{
	struct WorkerData
	{
		public int Type;
		public DateTime StartTime;
		public int Index;
	}
}

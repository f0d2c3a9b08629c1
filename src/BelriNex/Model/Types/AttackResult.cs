namespace BelriNex.Model.Types
{
	/// <summary>
	/// Success is zero and values are positional, so inserting a member shifts every later code.
	/// </summary>
	public enum AttackResult
	{
		/// <summary>
		/// Operation succeeded.
		/// </summary>
		Success = 0,
		Ok = Success,
		/// <summary>
		/// Enemy is online.
		/// </summary>
		Online,
		/// <summary>
		/// User is shielded.
		/// </summary>
		Shielded,
		/// <summary>
		/// Failed for some reason.
		/// </summary>
		Failed,
		/// <summary>
		/// User already in battle.
		/// </summary>
		AleadyInBattle,
		/// <summary>
		/// No selected units.
		/// </summary>
		NoUnits,
		/// <summary>
		/// Not enough resources for attack.
		/// </summary>
		NoResources,
		/// <summary>
		/// Attack unexistent user.
		/// </summary>
		NoEnemy,
		/// <summary>
		/// User blocked for analize by server.
		/// </summary>
		StepBack,
		/// <summary>
		/// Attacked server acknowleges, that nor we neither data are changed since last defence. 
		/// </summary>
		NothingToRevenge,
		/// <summary>
		/// Attacked server acknowleges, that we already revenged last attack
		/// </summary>
		AlreadyRevenged,
		/// <summary>
		/// Attempt revenge missing battle.
		/// </summary>
		AlreadyComplete,
		/// <summary>
		/// Attack feature unavailable due to configuration.
		/// </summary>
		Unavailable,
		/// <summary>
		/// User not strong to attack.
		/// </summary>
		Locked,
		/// <summary>
		/// Codes without doc comments continue the count: NotRevealed is 14 and TooFar is 19.
		/// </summary>
		NotRevealed,
		SameClan,
		LowVictimHq,
		Shutdown,
		Sailing,
		TooFar
	}
}

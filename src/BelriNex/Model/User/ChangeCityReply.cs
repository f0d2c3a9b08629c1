/*
 * Flag results of city changes, so one reply can combine several problems; Success is zero,
 * meaning no bit is set. For example, Overlap | NoResources is 18.
 */
using System;

namespace BelriNex.Model.User
{
	[Flags]
	public enum ChangeCityReply
	{
		Success = 0,
		Ok = Success,
		OutOfMap = 1,
		Overlap = 2,
		OutOfLimit = 4,
		Busy = 8,
		NoResources = 16,
		InvalidRotation = 32,
		InvalidBuilding = 64,
		InvalidPosition = 128,
		InvalidResource = 256,
		Unmodified = 512,
		UnderConstruction = 1024,
		WrongKind = 2048,
		NothingToCollect = 4096,
		LowHq = 8192,
		NotAvailable = 16384,
		InvalidCount = 32768,
		AlreadyNamed = 65536,
		NotBusy = 131072,
		FarFuture = 262144,
		FarPast = 524288,
		StepBack = 1048576,
		StorageFilled = 2097152,
		/// <summary>
		/// The bits 4194304 and 8388608, between StorageFilled and WrongCommand, have no member.
		/// </summary>
		WrongCommand = 16777216, // Also update server :(
		Cooldown = 33554432, // Also update server :(
	}
}

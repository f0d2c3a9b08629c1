/*
 * Small contracts: an object that exposes its ObjectId, and a message body that lists the objects
 * it mentions by full id.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;

namespace Model.Types
{
	public interface IObjectInfo
	{
		ObjectId Id { get; }
	}
}

namespace Model.Messages
{
	public interface IMessageBody
	{
		IEnumerable<FullObjectId> MentionedObjects();
	}
}

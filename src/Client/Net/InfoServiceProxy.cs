/*
 * Forwards info lookups and the Updated event to the IInfoService the mediator returns at the time
 * of each call. Because of this, the proxy can be created in the mediator's constructor before the
 * concrete service is used.
 */
using System;
using Common.Nexus;
using Model.Types;

namespace Client.Net
{
	public class InfoServiceProxy : IInfoService
	{
		private readonly MediatorBase _mediator;

		public InfoServiceProxy(MediatorBase mediator)
		{
			_mediator = mediator;
		}

		public event Action<FullObjectId, IObjectInfo> Updated { add { Impl.Updated += value; } remove { Impl.Updated -= value; } }

		private IInfoService Impl { get { return _mediator.InfoService; } }

		public bool Has(FullObjectId id, bool fetch)
		{
			return Impl.Has(id, fetch);
		}

		public bool Missing(FullObjectId id)
		{
			return Impl.Missing(id);
		}

		public FullObjectId MakeUser(ObjectId id)
		{
			return Impl.MakeUser(id);
		}
	}
}

/*
 * When a role enters the world, passes it with the shared CastlePeakComponent singleton to
 * CastlePeakSystem.Sync, then SyncGod, then completes.
 */
using System;
using ETModel;
using MongoDB.Bson.Serialization;

namespace ETHotfix
{
    [AsyncEvent]
	public class EnterWorld_CastlePeak : AAsyncEvent<AsyncEvent.EnterWorld>
	{
		protected override async ETTask Run(AsyncEvent.EnterWorld arg)
		{
            CastlePeakSystem.Sync(SingleComponent<CastlePeakComponent>.Instance, arg.Role);
            CastlePeakSystem.SyncGod(SingleComponent<CastlePeakComponent>.Instance, arg.Role);
            await ETTask.CompletedTask;
		}
	}
}

/*
 * Handles the PushCastlePeakResult push; Run finishes at once, using neither role nor args.
 */
using ETModel;

namespace ETHotfix
{
	public class PushCastlePeakResult : IPushHandler
	{
		public override string Name { get { return "PushCastlePeakResult"; } }

		public override async ETTask Run(Role role, DData args)
		{
			await ETTask.CompletedTask;
		}
	}
}

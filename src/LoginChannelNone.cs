/*
 * Handles the default channel: outside stress mode it asks the Site server to validate the
 * account, userId and token, copies the returned user fields into the caller's _user data, and
 * then syncs the local account. The Report methods post login, logout and charge notices to the
 * Site only when App.EnableAntiAddiction is set.
 */
using System;
using ETModel;
using System.Security.Cryptography;

namespace ETHotfix
{
    public class LoginChannelNone : ILoginChannel
    {
        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.None); } }
        
        public override async ETTask<string> CheckLogin(string account, int distId, DData args)
        {
            DData user = args.QueryData("_user");
            DData data = new DData(
            "account", account,
            "userId", args.Query("userId"),
            "token", args.QueryString("token"));

            // In stress mode no Site check is made and _user is synced exactly as the client sent
            // it.
            if(App.Options.IsStressMode == false)
            {
                var res = await InnerCommand.Send(AppType.Site, (ushort)SiteCode.Login, data);
                if(!ErrType.IsSuccess(res))
                {
                    return ErrType.GetErrorDesc(res); 
                }
                user.Copy(res.QueryData("user"));
            }

			// Writes the merged user back so later readers of args see the Site's fields.
			args.Set("_user", user);
			return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
		}

		public override void ReportLogin(Player player)
		{
			if(App.EnableAntiAddiction)
			{
				InnerCommand.Post(AppType.Site, (ushort)SiteCode.LoginReport, new DData("account", player.Account, "uid", player.ActorId, "dist", App.DistId));
			}
		}

		public override void ReportLogout(Player player)
		{
			if(App.EnableAntiAddiction)
			{
				InnerCommand.Post(AppType.Site, (ushort)SiteCode.Logout, new DData("account", player.Account, "uid", player.ActorId));
			}
		}

		public override void ReportCharge(Player player, int amount)
		{
			if(App.EnableAntiAddiction)
			{
				InnerCommand.Post(AppType.Site, (ushort)SiteCode.Recharge, new DData("account", player.Account, "amount", amount));
			}
		}
    }
}

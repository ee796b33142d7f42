/*
 * Verifies a player's login for the Hive channel by posting the client's device id, mapped app id
 * and player id to a remote token endpoint, then hands the _user data to
 * LoginServerComponentSystem.SyncLocalAccount. When the static VerifyTimestamp flag is on, both
 * entry points first reject a tokent older than 86400 units of DateMgr.Game.Now. CheckRealLogin
 * applies only that age check before syncing, with no remote call.
 */
using System;
using ETModel;
using MongoDB.Bson;
using System.Security.Cryptography;
namespace ETHotfix
{
    public class LoginChannelHive : ILoginChannel
    {
        /// <summary>
        /// Shared by all instances; when false, the age check on tokent is skipped entirely.
        /// </summary>
        public static bool VerifyTimestamp;

        protected readonly string APP_SECRET = "HIVE_APP_SECRET";
        protected readonly string APP_URL_CHECKUSER_NORMAL = "https://auth.qpyou.cn/game/token/get-token";
        protected readonly string APP_URL_CHECKUSER_GLOBAL = "https://auth.globalwithhive.com/game/token/get-token";
        protected readonly string APP_URL_CHECKUSER_SANDBOX = "https://sandbox-auth.qpyou.cn/game/token/get-token";
        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.Hive); } }
        public override async ETTask<string> CheckLogin(string account, int distId, DData args)
        {
			long tokent = args.QueryLong("tokent");
			if(VerifyTimestamp)
			{
				long now = DateMgr.Game.Now;
				// Example: with now 200000 and tokent 100000 the gap 100000 exceeds 86400, so the
				// login is refused as over time.
				if(now - tokent > 3600*24)
				{
                    return "Server_Login_OverTime";
				}
			}

			DData user = args.QueryData("_user"); 
			string channelId = args.QueryString("channelId");
			string userId = user.QueryString("userId");
			string pToken = user.QueryString("ptoken");
			// A missing or non-numeric appId leaves appId at 0, and an unmatched key leaves
			// hiveAppId null in the request.
			int.TryParse(user.QueryString("appId"),out int appId);
			StoreHive.s_Key2AppId.TryGetValue(appId,out string hiveAppId); //转换后的appId
			DData checkData = new DData();
			checkData.Set("did", user.QueryString("did"));
			checkData.Set("appid", hiveAppId);
			checkData.Set("player_id", user.QueryString("userId"));
			//验证user信息&&拿server的auth_token
			string str = await HttpH.PostJsonAsync(App.Options.IsTestMode ? APP_URL_CHECKUSER_SANDBOX : APP_URL_CHECKUSER_NORMAL, pToken, checkData.ToJson());

			// An empty response, a parse exception or any nonzero result_code all yield the same
			// Server_Login_CheckFailed code; only the empty response is not logged.
			if (!string.IsNullOrEmpty(str))
			{
				try
				{
					DData json = new DData(str);
					int resultCode = json.QueryInt("result_code");
					if (resultCode != 0)
					{
                        Log.Error($"{userId}({appId}&{channelId}) {nameof(CheckLogin)}: {str}--【data:{checkData.ToJson()}】");
						return "Server_Login_CheckFailed";
					}
				}
				catch (Exception ex)
				{
                    Log.Error($"{userId}({appId}&{channelId}) {nameof(CheckLogin)}: {str}--【data:{checkData.ToJson()}】--{ex.ToString()}");
					return "Server_Login_CheckFailed";
				}
			}
			else
			{
				return "Server_Login_CheckFailed";
			}

            return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
        }

        public async ETTask<string> CheckRealLogin(string account, int distId, DData args)
        {
            long tokent = args.QueryLong("tokent");
            if (VerifyTimestamp)
            {
                long now = DateMgr.Game.Now;
                if (now - tokent > 3600 * 24)
                {
                    return "Server_Login_OverTime";
                }
            }

            DData user = args.QueryData("_user");
            return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
        }
    }

}

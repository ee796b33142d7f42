/*
 * Checks a login for the Qian channel by form-posting token, appId, userId and channelId to a
 * remote endpoint and accepting only a reply that trims to "1", then syncing the caller's _user
 * data as the local account. CheckRealLogin runs the same steps against a second endpoint.
 * LoginChannelQian2 reuses all of this, changing only the channel name and the fallback app id,
 * and shares the one static VerifyTimestamp flag.
 */
using System;
using System.Security.Cryptography;
using ETModel;

namespace ETHotfix
{
    public class LoginChannelQian : ILoginChannel
    {
        /// <summary>
        /// Off by default; when set, a tokent more than 86400 units of DateMgr.Game.Now old is
        /// rejected before any remote call.
        /// </summary>
        public static bool VerifyTimestamp;

        protected readonly string APP_URL_CHECKUSERINFO = "http://serapi.ymtnet.com/apiu/checkUserInfo";
        protected readonly string APP_URL_CHECKREALUSER = "http://serapi.ymtnet.com/apiu/checkRealUser";

        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.Qian); } }

        /// <summary>
        /// Sent as appId whenever the client supplies none; subclasses override it to pick their
        /// own value.
        /// </summary>
        protected virtual string IOS_APP_ID { get { return "QIAN_IOS_APP_ID"; } }

        public override async ETTask<string> CheckLogin(string account, int distId, DData args)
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

            string token = args.QueryString("token");
            string appId = args.QueryString("appId");
            string userId = args.QueryString("userId");
            string channelId = args.QueryString("channelId");
            if (string.IsNullOrEmpty(appId))
            {
                appId = IOS_APP_ID;
            }
            
            DData data = new DData();
            data.Set("token", token);
            data.Set("appId", appId);
            data.Set("userId", userId);
            data.Set("channelId", channelId);
			//验证user信息
			string str = await HttpX.PostFormAsync(APP_URL_CHECKUSERINFO, data.ToHttpParam());
			// Any other reply, such as "0" or a JSON error body, fails the check; a "1" with
			// surrounding whitespace or a trailing newline still passes because of Trim.
			if (string.IsNullOrEmpty(str) || str.Trim() != "1")
			{
                Log.Info($"{userId}&{appId}&{channelId} {nameof(CheckLogin)}: {str}");
                return "Server_Login_CheckFailed";
			}

			DData user = args.QueryData("_user");
			return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
		}
        /// <summary>
        /// Same as CheckLogin except for the verification endpoint, so a change to the request
        /// fields usually belongs in both methods.
        /// </summary>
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

            string token = args.QueryString("token");
            string appId = args.QueryString("appId");
            string userId = args.QueryString("userId");
            string channelId = args.QueryString("channelId");
            if (string.IsNullOrEmpty(appId))
            {
                appId = IOS_APP_ID;
            }

            DData data = new DData();
            data.Set("token", token);
            data.Set("appId", appId);
            data.Set("userId", userId);
            data.Set("channelId", channelId);
            //验证user信息
            string str = await HttpX.PostFormAsync(APP_URL_CHECKREALUSER, data.ToHttpParam());
            if (string.IsNullOrEmpty(str) || str.Trim() != "1")
            {
                Log.Info($"{userId}&{appId}&{channelId} {nameof(CheckLogin)}: {str}");
                return "Server_Login_CheckFailed";
            }

            DData user = args.QueryData("_user");
            return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
        }
    }

    public class LoginChannelQian2 : LoginChannelQian
    {
        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.Qian2); } }

        /// <summary>
        /// Only this value and Channel differ from the base class, so both channels send identical
        /// requests apart from the default appId.
        /// </summary>
        protected override string IOS_APP_ID { get { return "QIAN2_IOS_APP_ID"; } }
    }
}

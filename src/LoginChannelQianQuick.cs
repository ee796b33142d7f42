/*
 * Validates a quick-channel login by form-posting token, uid and product_code to a remote check
 * and syncing the caller's _user data as the local account only when the reply trims to "1".
 * Unlike the Qian channels it has no timestamp check.
 */
using System;
using System.Security.Cryptography;
using ETModel;

namespace ETHotfix
{
    public class LoginChannelQianQuick : ILoginChannel
    {
        protected readonly string APP_URL_CHECKUSERINFO = "http://qkcheckuser.ymtnet.com/v2/checkUserInfo";

        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.QianQuick); } }

        public override async ETTask<string> CheckLogin(string account, int distId, DData args)
        {
            string token = args.QueryString("token");
            string uid = args.QueryString("uid");
            string productCode = args.QueryString("product_code");

            DData data = new DData();
            data.Set("token", token);
            data.Set("uid", uid);
            data.Set("product_code", productCode);
            //验证user信息
            string str = await HttpX.PostFormAsync(APP_URL_CHECKUSERINFO, data.ToHttpParam());
            // An empty reply or anything other than "1" is logged at info level with uid and
            // product code and refused.
            if (string.IsNullOrEmpty(str) || str.Trim() != "1")
            {
                Log.Info($"{uid}&{productCode} {nameof(CheckLogin)}: {str}");
                return "Server_Login_CheckFailed";
            }

            DData user = args.QueryData("_user");
            return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
        }
    }
}

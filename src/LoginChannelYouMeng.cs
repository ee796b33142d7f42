/*
 * Verifies a privilege-channel session token in Login with a signed GET request and returns the
 * reply's data object, or a DData holding only msg on failure. CheckLogin makes no remote call and
 * just syncs the caller's _user data as the local account.
 */
using System;
using ETModel;
using System.Security.Cryptography;
namespace ETHotfix
{
    public class LoginChannelYouMeng : ILoginChannel
    {
        public const string LOGIN_URL = "https://game.youqia.com/prod-api/user/validateLogon";
        public const string API_KEY = "YOUMENG_API_KEY";
        
        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.PrivilegeYM); } }

        public override async ETTask<DData> Login(DData args)
        {
            int platform = args.QueryInt("platform");    //1=ios，2=android
            string stoken = args.QueryString("token");
            var req = new DData();
            req.Set("stoken", stoken);
            req.Set("platform", platform);
            // The sign is MD5 over stoken, platform and the API key joined in this fixed order;
            // any change to this order or format changes the signature.
            req.Set("sign", Security.MD5($"stoken={stoken}&platform={platform}&{API_KEY}"));
            string result = await HttpX.GetAsync(req.BuilHttpUrl(LOGIN_URL));
            if (string.IsNullOrEmpty(result))
            {
                Log.Error($"{nameof(Login)} fail: {req}\nwith empty result");
                return new DData("msg", "Server_Login_CheckFailed");
            }
            DData ret = DData.RestoreJson(result);
            int code = ret.QueryInt("code");
            // Only code 200 counts as success; a missing msg falls back to
            // Server_Login_CheckFailed.
            if (code != 200)
            {
                Log.Info($"{nameof(Login)} fail: {req}\nwith result:{result}");
                string msg = ret.QueryString("msg") ?? "Server_Login_CheckFailed";
                return new DData("msg", msg);
            }
            return ret.QueryData("data");
        }

        public override ETTask<string> CheckLogin(string account, int distId, DData args)
        {
            
            DData user = args.QueryData("_user");
            return LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
        }

    }
}

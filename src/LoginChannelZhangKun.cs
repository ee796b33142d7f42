/*
 * Exchanges a client code for user data in Login by posting a signed JSON request and returning
 * the whole reply when its msg is "ok"; CheckLogin then only syncs the caller's _user data as the
 * local account.
 */
using System;
using ETModel;
using System.Security.Cryptography;
namespace ETHotfix
{
    public class LoginChannelZhangKun : ILoginChannel
    {
        const int GAME_ID = 0;
        const string SECRET_KEY = "ZHANGKUN_SECRET_KEY";
        protected readonly string APP_URL_CHECKUSERINFO = "https://api-hk.redkylin.info/users/v1.0/tokens";
        
        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.ZhangKun); } }

        public override async ETTask<DData> Login(DData args)
        {
            string code = args.QueryString("code");

            // The sign needs ts in whole seconds, so milliseconds are divided by 1000; trace_id is
            // a new GUID on each call.
            int time = (int)(DateMgr.Local.GetMillisecond()/1000);
            var traceId = Guid.NewGuid().ToString();

            DData data = new DData();
            data.Set("code", code);
            data.Set("game_id", GAME_ID);
            data.Set("trace_id", traceId);
            data.Set("ts", time);
            // The sign covers code, game_id, trace_id and ts as a query string with the secret
            // appended, and is added only after that string is built, so it does not sign itself.
            data.Set("sign", Security.MD5(data.ToHttpParam() + SECRET_KEY));

            string result = await HttpX.PostJosnAsync(APP_URL_CHECKUSERINFO, data);
            DData ret = DData.RestoreJson(result);
            if (string.IsNullOrEmpty(result) || !ret.TryGetValue("msg", out var msg))
            {
                Log.Info($"{nameof(Login)} fail: {data}\nwith result:{result}");
                return new DData("msg", "Server_Login_CheckFailed");
            }
            if(msg.ToString() !=  "ok")
            {
                Log.Info($"{nameof(Login)} fail: {data}\nwith result:{msg}");
                return new DData("msg", "Server_Login_CheckFailed");
            }
            return ret;
        }

        public override async ETTask<string> CheckLogin(string account, int distId, DData args)
        {
            DData user = args.QueryData("_user");
            return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
        }

    }

}

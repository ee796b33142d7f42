/*
 * Validates a YiShang login token against a remote endpoint using an MD5 signature built from app
 * id, nonce, timestamp, token and the app secret, then syncs the caller's _user data as the local
 * account. A nonzero errorCode in the JSON reply is returned to the caller as text.
 */
using System;
using ETModel;
using System.Security.Cryptography;
namespace ETHotfix
{
    public class LoginChannelYS : ILoginChannel
    {
        protected readonly string URL_LOGIN = "https://prod-api.sdkplatform.com/mix-sdk-api/pass/user/validToken";

        protected readonly string APP_ID = "YS_APP_ID";
        protected readonly string APP_SECRET = "YS_APP_SECRET";
        
        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.YiShang); } }
        public override async ETTask<string> CheckLogin(string account, int distId, DData args)
        {
            string token = args.QueryString("token");

            var timestamp = DateMgr.Game.GetMillisecond();
            // A fresh timestamp and nonce per call go into both the signed string and the request,
            // so the receiver can rebuild the same signature.
            var nonce = RadixHelper.UID(Math.Abs(RandomX.I.Next()) + 100L);

            DData signParams = new DData();
            signParams.Set("appId", APP_ID);
            signParams.Set("nonce", nonce);
            signParams.Set("signSeed", "appSecret");
            signParams.Set("timestamp", timestamp);
            signParams.Set("token", token);
            // The secret is only part of the signed string; the posted form carries the signature
            // instead.
            signParams.Set("appSecret", APP_SECRET);


            DData data = new DData();
            data.Set("appId", APP_ID);
            data.Set("signature", Security.MD5(signParams.ToHttpParam())) ;
            data.Set("signType", "MD5");
            data.Set("timestamp", timestamp);
            data.Set("signSeed", "appSecret");    
            data.Set("nonce", nonce);
            data.Set("token", token);

            string result = await HttpX.PostFormAsync(URL_LOGIN, data.ToHttpParam());
			if (string.IsNullOrEmpty(result))
			{
                Log.Info($"{nameof(CheckLogin)} fail: {data}\nwith result:{result}");
                return "Server_Login_CheckFailed";
			}

            DData ret = DData.RestoreJson(result);
            if(ret.QueryInt("errorCode") != 0)
            {
                // Example: errorCode 1002 with errorMsg "invalid" returns "invalid(1002)".
                return $"{ret.Query("errorMsg")}({ret.Query("errorCode")})";
            }
            DData user = args.QueryData("_user");
            args.Set("_user", user);
            return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
        }
    }

}

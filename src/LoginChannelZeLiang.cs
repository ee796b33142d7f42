/*
 * Checks a ZeLiang login by signing the token, user id and the ext field from _user with a shared
 * key, form-posting them to a verify endpoint, and syncing the local account only when the JSON
 * reply has code 1. BuildSign and BuildRequest must be given the same token, userId and ext so the
 * posted fields match what was signed. Test runs the same request with fixed sample values and
 * returns the raw reply.
 */
using System;
using ETModel;
using System.Net;
using System.Security.Cryptography;
namespace ETHotfix
{
    public class LoginChannelZeLiang : ILoginChannel
    {
        const int APP_ID = 0;                                           //后台配置平台ID
        const string API_MAGIC = "a+b c";                               //Web请求附加参数
        const string API_VERSION = "3.0";                               //客户端支持的接口版本号
        const string API_SIGN_KEY = "ZELIANG_API_SIGN_KEY";             //后台生成的签名密钥
        const string API_VERIFY_URL = "https://zapi.3jwan.com/player/player/check";     //后台生成的服务器地址
        public override string Channel { get { return ChannelHelper.Foramt(GameChannel.ZeLiang); } }

        public override async ETTask<string> CheckLogin(string account, int distId, DData args)
        {
            string token = args.QueryString("token");
            string userId = args.QueryString("userId");
            string ext = args.QueryData("_user").QueryString("ext");
            string sign = BuildSign(token, userId, ext, API_SIGN_KEY);
            string result = await HttpX.PostFormAsync(API_VERIFY_URL, BuildRequest(token, userId, ext, sign));
            if (string.IsNullOrEmpty(result))
            {
                return "Server_Login_CheckFailed";
            }
            
            DData ret = DData.RestoreJson(result);
            // Any code other than 1 returns the server's msg, or Server_Login_CheckFailed when msg
            // is empty.
            if(ret.QueryInt("code") != 1)
            {
                string msg = ret.QueryString("msg");
                if(string.IsNullOrEmpty(msg))
                {
                    msg = "Server_Login_CheckFailed";
                }
                return msg;
            }

			DData user = args.QueryData("_user");
			return await LoginServerComponentSystem.SyncLocalAccount(SingleComponent<LoginServerComponent>.Instance, account, distId, user);
		}
        /// <summary>
        /// Field order here differs from BuildSign and adds sign and fmt_chk; WebUtility.UrlEncode
        /// turns API_MAGIC into a%2Bb+c, and ver is appended raw.
        /// </summary>
        static string BuildRequest(string token, string userId, string ext, string sign)
        {
            var sb = Serializer.Text.Temp;
            sb.Append("player_uid=").Append(WebUtility.UrlEncode(userId));
            sb.Append("&session=").Append(WebUtility.UrlEncode(token));
            sb.Append("&ext=").Append(WebUtility.UrlEncode(ext));
            sb.Append("&ver=").Append(API_VERSION);
            sb.Append("&sign=").Append(sign);
            sb.Append("&fmt_chk=").Append(WebUtility.UrlEncode(API_MAGIC));
            return sb.ToString();
        }
        /// <summary>
        /// Signs ext, player_uid, session and ver in alphabetical key order, each value
        /// URL-encoded, then appends '&amp;' and the key before taking MD5, e.g.
        /// ext=x&amp;player_uid=u&amp;session=s&amp;ver=3.0&amp;KEY.
        /// </summary>
        static string BuildSign(string token, string userId, string ext, string appKey)
        {
            var sb = Serializer.Text.Temp;
            sb.Append("ext=").Append(WebUtility.UrlEncode(ext));
            sb.Append("&player_uid=").Append(WebUtility.UrlEncode(userId));
            sb.Append("&session=").Append(WebUtility.UrlEncode(token));
            sb.Append("&ver=").Append(API_VERSION);
            sb.Append('&').Append(appKey);
            return Security.MD5(sb.ToString());
        }
        /// <summary>
        /// Returns the raw reply text without parsing or syncing anything.
        /// </summary>
        public static async ETTask<string> Test()
        {
            string userId = "TEST_USER_ID";
            string token = "TEST_SESSION_TOKEN";
            string ext = "TEST_EXT";
            string appKey = "TEST_APP_KEY";
            string sign = BuildSign(token, userId, ext, appKey);
            return await HttpX.PostFormAsync(API_VERIFY_URL, BuildRequest(token, userId, ext, sign));
        }

    }


}

// Stand-in for the rest of the game server that loads this code (ETHotfix): the login channel's base, the local
// accounts, the player and role, the inner commands to the Site, the async events, the castle peak and the push handlers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ETModel;
using Stubs;

namespace ETHotfix
{
    public abstract class ILoginChannel
    {
        public abstract string Channel { get; }

        public abstract ETTask<string> CheckLogin(string account, int distId, DData args);

        public virtual async ETTask<DData> Login(DData args)
        {
            await ETTask.CompletedTask;
            return args;
        }

        public virtual void ReportLogin(Player player)
        {
        }

        public virtual void ReportLogout(Player player)
        {
        }

        public virtual void ReportCharge(Player player, int amount)
        {
        }
    }

    public enum GameChannel
    {
        None,
        Hive,
        Qian,
        Qian2,
        QianQuick,
        YiShang,
        PrivilegeYM,
        ZeLiang,
        ZhangKun,
    }

    public static class ChannelHelper
    {
        public static string Foramt(GameChannel channel)
        {
            return channel.ToString().ToLowerInvariant();
        }
    }

    public class LoginServerComponent
    {
        public readonly Dictionary<(string, int), DData> Accounts = new Dictionary<(string, int), DData>();
    }

    public static class LoginServerComponentSystem
    {
        public static async ETTask<string> SyncLocalAccount(LoginServerComponent self, string account, int distId, DData user)
        {
            self.Accounts[(account, distId)] = user;
            await ETTask.CompletedTask;
            return null;
        }
    }

    public class Player
    {
        public string Account;
        public long ActorId;
    }

    public static class StoreHive
    {
        public static readonly Dictionary<int, string> s_Key2AppId = new Dictionary<int, string>();
    }

    public enum SiteCode
    {
        Login,
        LoginReport,
        Logout,
        Recharge,
    }

    public static class InnerCommand
    {
        public static Task<DData> Send(AppType app, ushort code, DData data)
        {
            return Task.FromResult(SignInServer.Site(code, data));
        }

        public static void Post(AppType app, ushort code, DData data)
        {
            SignInServer.Site(code, data);
        }
    }

    public static class ErrType
    {
        public static bool IsSuccess(DData res)
        {
            return res.QueryInt("err") == 0;
        }

        public static string GetErrorDesc(DData res)
        {
            return res.QueryString("msg");
        }
    }

    public class Role
    {
        public readonly long Id;
        public readonly List<string> Messages = new List<string>();

        public Role(long id)
        {
            Id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AsyncEventAttribute : Attribute
    {
    }

    public abstract class AAsyncEvent<A>
    {
        protected abstract ETTask Run(A arg);

        public ETTask Handle(A arg)
        {
            return Run(arg);
        }
    }

    public static class AsyncEvent
    {
        public class EnterWorld
        {
            public Role Role;
        }
    }

    public class CastlePeakComponent
    {
        public readonly DData State = new DData();
        public readonly DData God = new DData();
    }

    public static class CastlePeakSystem
    {
        public static void Sync(CastlePeakComponent self, Role role)
        {
            role.Messages.Add("CastlePeak " + self.State.ToJson());
        }

        public static void SyncGod(CastlePeakComponent self, Role role)
        {
            role.Messages.Add("CastlePeakGod " + self.God.ToJson());
        }
    }

    public abstract class IPushHandler
    {
        public abstract string Name { get; }

        public abstract ETTask Run(Role role, DData args);
    }
}

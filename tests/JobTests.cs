// One test a job, through the example host as the program joins the classes, then the branches the jobs rest on.
using System;
using System.Linq;
using System.Threading.Tasks;
using ETHotfix;
using ETModel;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests share Program's static registries and players as well as SignInServer.Reports, so the
/// assembly attribute above turns off parallel runs to keep commands from different tests from
/// interleaving.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Flags are passed on every call because Start resets the modes each time; a call without a
    /// flag switches that mode off again.
    /// </summary>
    static async Task<string> Run(string line, params string[] flags)
    {
        Program.Start(flags);
        return await Program.Execute(line);
    }

    [Fact]
    public async Task NoneChecksTheSiteOrSkipsItUnderStress()
    {
        Assert.Equal("ok", await Run("login none alice 7 {\"token\":\"tok-alice\"}"));
        Assert.Equal("alice", SingleComponent<LoginServerComponent>.Instance.Accounts[("alice", 7)].QueryString("userId"));
        // "bad" is not a key of Users, so SignInServer.Site answers err 1 with the msg
        // Site_Login_BadToken, and that text is the expected reply.
        Assert.Equal("Site_Login_BadToken", await Run("login none eve 1 {\"token\":\"bad\"}"));
        // The same bad token is expected to pass when stress mode is on.
        Assert.Equal("ok", await Run("login none eve 1 {\"token\":\"bad\"}", "--stress-mode"));
    }

    [Fact]
    public async Task NoneReportsLoginChargeAndLogoutUnderAntiAddiction()
    {
        // Reports is static and survives earlier tests, so it is cleared first. Site Login
        // requests return before being recorded, so only this test's three reports should land in
        // it.
        SignInServer.Reports.Clear();
        Assert.Equal("ok", await Run("login none bob 1 {\"token\":\"tok-bob\"}", "--anti-addiction"));
        Assert.Equal("ok", await Run("charge bob 30", "--anti-addiction"));
        Assert.Equal("ok", await Run("logout bob", "--anti-addiction"));
        // Each report starts with the SiteCode name, because Site records it as "{siteCode}
        // {data}".
        Assert.Equal(new[] { "LoginReport", "Recharge", "Logout" }, SignInServer.Reports.Select(r => r.Split(' ')[0]));
        Assert.Contains("\"amount\":30", SignInServer.Reports[1]);
    }

    [Fact]
    public async Task HiveChecksThePtokenAndTheTimestamp()
    {
        Assert.Equal("ok", await Run("login hive alice 1 {\"_user\":{\"userId\":\"alice\",\"ptoken\":\"tok-alice\"}}"));
        Assert.Equal("Server_Login_CheckFailed", await Run("login hive alice 1 {\"_user\":{\"ptoken\":\"bad\"}}"));
        // The timestamp is 25 hours old and is expected to be rejected only because
        // --verify-timestamp is given.
        long old = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600 * 25;
        Assert.Equal("Server_Login_OverTime", await Run("login hive alice 1 {\"tokent\":" + old + ",\"_user\":{\"ptoken\":\"tok-alice\"}}", "--verify-timestamp"));
        // The real command on hive is expected to succeed even with a ptoken that a normal login
        // rejects.
        Assert.Equal("ok", await Run("real hive alice 1 {\"_user\":{\"ptoken\":\"bad\"}}"));
    }

    [Fact]
    public async Task QianChecksTheToken()
    {
        Assert.Equal("ok", await Run("login qian alice 1 {\"token\":\"tok-alice\"}"));
        Assert.Equal("Server_Login_CheckFailed", await Run("login qian alice 1 {\"token\":\"bad\"}"));
        Assert.Equal("ok", await Run("real qian alice 1 {\"token\":\"tok-alice\"}"));
        // Checks that real login fails for bob's token while alice's passes.
        Assert.Equal("Server_Login_CheckFailed", await Run("real qian bob 1 {\"token\":\"tok-bob\"}"));
        Assert.Equal("ok", await Run("login qian2 bob 1 {\"token\":\"tok-bob\"}"));
    }

    [Fact]
    public async Task QianQuickYiShangAndZeLiangCheckTheToken()
    {
        Assert.Equal("ok", await Run("login qianquick bob 1 {\"token\":\"tok-bob\"}"));
        Assert.Equal("Server_Login_CheckFailed", await Run("login qianquick bob 1 {\"token\":\"bad\"}"));
        Assert.Equal("ok", await Run("login yishang bob 1 {\"token\":\"tok-bob\"}"));
        Assert.Equal("token invalid(1001)", await Run("login yishang bob 1 {\"token\":\"bad\"}"));
        Assert.Equal("ok", await Run("login zeliang bob 1 {\"token\":\"tok-bob\",\"_user\":{\"ext\":\"b1\"}}"));
        Assert.Equal("session invalid", await Run("login zeliang bob 1 {\"token\":\"bad\"}"));
        // Matches the sign-in server's answer at the "check" path for a token that Users lacks.
        Assert.Equal("{\"code\":0,\"msg\":\"session invalid\"}", await Run("zeliang-test"));
    }

    [Theory]
    [InlineData("privilegeym", "token", "stoken invalid")]
    [InlineData("zhangkun", "code", "Server_Login_CheckFailed")]
    public async Task SdkLoginGivesTheUserForLogin(string channel, string field, string failure)
    {
        // The doubled braces produce literal braces, so for privilegeym the line reads sdk
        // privilegeym {"token":"tok-bob"}.
        string user = await Run($"sdk {channel} {{\"{field}\":\"tok-bob\"}}");
        Assert.Equal("bob", new DData(user).QueryString("userId"));
        Assert.Equal("{\"msg\":\"" + failure + "\"}", await Run($"sdk {channel} {{\"{field}\":\"bad\"}}"));
        // Passes the user object returned by sdk back in as _user, in the same way as a client
        // would after the SDK step.
        Assert.Equal("ok", await Run($"login {channel} bob 1 {{\"_user\":{user}}}"));
    }

    [Fact]
    public async Task EnterWorldSyncsTheCastlePeakAndPushRuns()
    {
        // Carol logs in with alice's token, so the account name need not match the token's user.
        Assert.Equal("ok", await Run("login qianquick carol 1 {\"token\":\"tok-alice\"}"));
        // A new Role starts with no messages, and each castle-peak line shows an empty state as
        // {}.
        Assert.Equal("CastlePeak {} | CastlePeakGod {}", await Run("enter carol"));
        Assert.Equal("ok", await Run("push carol PushCastlePeakResult {\"win\":true}"));
    }
}

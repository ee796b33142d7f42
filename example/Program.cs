// The example host: it plays the game server's part, creating the real login channels, enter-world handlers and
// push handlers of ETHotfix, and drives them from typed commands (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ETHotfix;
using ETModel;
using Stubs;

/// <summary>
/// Keeps all of its state in static fields, so every Start and Execute call shares the same
/// channels, handlers and logged-in players for the whole process, including across tests.
/// </summary>
public static class Program
{
    /// <summary>
    /// Keyed by each channel's own Channel value; if two types give the same value, the one scanned
    /// later replaces the earlier one.
    /// </summary>
    static readonly Dictionary<string, ILoginChannel> channels = new Dictionary<string, ILoginChannel>();
    static readonly List<AAsyncEvent<AsyncEvent.EnterWorld>> enterWorld = new List<AAsyncEvent<AsyncEvent.EnterWorld>>();
    static readonly Dictionary<string, IPushHandler> pushHandlers = new Dictionary<string, IPushHandler>();
    /// <summary>
    /// Keyed by account; the stored channel is the one the account logged in through, and charge
    /// and logout report to that same channel.
    /// </summary>
    static readonly Dictionary<string, (Player, Role, ILoginChannel)> players = new Dictionary<string, (Player, Role, ILoginChannel)>();
    /// <summary>
    /// Incremented before use, so the first login gets ActorId 1; it is never reset, so logging the
    /// same account in again gives a new id and a fresh Role.
    /// </summary>
    static long lastActorId;

    /// <summary>
    /// Reads commands until standard input ends, skips blank lines and prints each command's
    /// result; errors inside a command come back from Execute as text rather than ending the loop.
    /// </summary>
    public static async Task Main(string[] args)
    {
        Start(args);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() != "")
            {
                Console.WriteLine(await Execute(line));
            }
        }
    }

    public static void Start(string[] flags)
    {
        // The mode flags are set on every call, before the early return below, so each call can
        // switch modes even after setup has run.
        App.Options.IsTestMode = flags.Contains("--test-mode");
        App.Options.IsStressMode = flags.Contains("--stress-mode");
        App.EnableAntiAddiction = flags.Contains("--anti-addiction");
        LoginChannelHive.VerifyTimestamp = LoginChannelQian.VerifyTimestamp = flags.Contains("--verify-timestamp");
        // SignInServer.Start sets HttpX.Host, so a non-null Host means setup already ran;
        // returning here keeps a second server and a second set of channel and handler instances
        // from being created.
        if (HttpX.Host != null)
        {
            return;
        }
        // users.json is read from the build output folder; if the file is missing, the exception
        // leaves Start.
        SignInServer.Users = new DData(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
        SignInServer.Start();
        // Scans the assembly that declares ILoginChannel. Abstract types are skipped because
        // Activator cannot create them, and each remaining match needs a public parameterless
        // constructor.
        foreach (Type type in typeof(ILoginChannel).Assembly.GetTypes().Where(t => !t.IsAbstract))
        {
            if (type.IsSubclassOf(typeof(ILoginChannel)))
            {
                var channel = (ILoginChannel)Activator.CreateInstance(type);
                channels[channel.Channel] = channel;
            }
            else if (type.IsSubclassOf(typeof(IPushHandler)))
            {
                var handler = (IPushHandler)Activator.CreateInstance(type);
                pushHandlers[handler.Name] = handler;
            }
            else if (type.GetCustomAttribute<AsyncEventAttribute>() != null && type.IsSubclassOf(typeof(AAsyncEvent<AsyncEvent.EnterWorld>)))
            {
                enterWorld.Add((AAsyncEvent<AsyncEvent.EnterWorld>)Activator.CreateInstance(type));
            }
        }
    }

    public static async Task<string> Execute(string line)
    {
        string command = line.Trim().Split(' ')[0];
        // The split count keeps the trailing JSON whole even when it contains spaces. For example,
        // "login none alice 7 {"a": 1}" gives five parts, the last being {"a": 1}; push uses four
        // parts and every other command uses three.
        string[] w = line.Trim().Split(' ', command == "login" || command == "real" ? 5 : command == "push" ? 4 : 3, StringSplitOptions.RemoveEmptyEntries);
        // A missing argument becomes an empty object, while malformed JSON throws and is turned
        // into the reply by the catch below.
        DData Json(int i) => new DData(w.Length > i ? w[i] : "{}");
        try
        {
            switch (command)
            {
                case "sdk":
                    return (await Channel(w[1]).Login(Json(2))).ToJson();
                case "login":
                case "real":
                    ILoginChannel channel = Channel(w[1]);
                    DData args = Json(4);
                    // Guarantees that args always carries a _user object, empty when the command
                    // gives none.
                    if (args.QueryData("_user") == null)
                    {
                        args.Set("_user", new DData());
                    }
                    // A non-numeric distId throws FormatException here, and its message becomes
                    // the reply.
                    object[] call = { w[2], int.Parse(w[3]), args };
                    // For login, the abstract base method is fetched, so Invoke still dispatches
                    // to the channel's override. For real, CheckRealLogin is looked up on the
                    // concrete type, and a channel without it yields null and the error below.
                    MethodInfo check = command == "login" ? typeof(ILoginChannel).GetMethod("CheckLogin") : channel.GetType().GetMethod("CheckRealLogin");
                    // Invoke returns object, so it is cast back to ETTask<string> before awaiting;
                    // a non-null string is the channel's error and ends the command.
                    string error = await (ETTask<string>)(check ?? throw new Exception($"channel {w[1]} has no real login")).Invoke(channel, call);
                    if (error != null)
                    {
                        return error;
                    }
                    // The player is created only after the check passes. A second login for the
                    // same account overwrites the entry without reporting a logout for the first.
                    var player = new Player { Account = w[2], ActorId = ++lastActorId };
                    players[w[2]] = (player, new Role(player.ActorId), channel);
                    channel.ReportLogin(player);
                    return "ok";
                case "charge":
                    var charged = Player(w[1]);
                    charged.Item3.ReportCharge(charged.Item1, int.Parse(w[2]));
                    return "ok";
                case "logout":
                    var left = Player(w[1]);
                    left.Item3.ReportLogout(left.Item1);
                    // The player is removed only after the logout has been reported, so
                    // ReportLogout still receives it.
                    players.Remove(w[1]);
                    return "ok";
                case "enter":
                    Role role = Player(w[1]).Item2;
                    // Handlers run one after another on the same Role, and its Messages list is
                    // never cleared, so entering again with the same login adds to the earlier
                    // lines.
                    foreach (var handler in enterWorld)
                    {
                        await handler.Handle(new AsyncEvent.EnterWorld { Role = role });
                    }
                    // For example, two messages join as "CastlePeak {} | CastlePeakGod {}".
                    return string.Join(" | ", role.Messages);
                case "push":
                    Role pushed = Player(w[1]).Item2;
                    if (!pushHandlers.TryGetValue(w[2], out IPushHandler push))
                    {
                        return $"unknown push {w[2]}";
                    }
                    await push.Run(pushed, Json(3));
                    return "ok";
                case "zeliang-test":
                    return await LoginChannelZeLiang.Test();
                default:
                    return $"unknown command {command}";
            }
        }
        catch (Exception e)
        {
            // Reflection wraps whatever the channel method throws in TargetInvocationException, so
            // the inner message is returned to show the channel's own error text.
            return (e as TargetInvocationException)?.InnerException.Message ?? e.Message;
        }
    }

    static ILoginChannel Channel(string name)
    {
        // The thrown message, such as "unknown channel x", reaches the reply through Execute's
        // catch.
        return channels.TryGetValue(name, out ILoginChannel channel) ? channel : throw new Exception($"unknown channel {name}");
    }

    static (Player, Role, ILoginChannel) Player(string account)
    {
        // The thrown message, such as "unknown player x", reaches the reply through Execute's
        // catch.
        return players.TryGetValue(account, out var player) ? player : throw new Exception($"unknown player {account}");
    }
}

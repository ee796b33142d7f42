// Stand-in for the game server's framework (ETModel): log, app settings, clocks, random, radix, MD5,
// a per-thread text buffer and one instance a component type.
using System;
using System.Text;

namespace ETModel
{
    public static class Log
    {
        public static void Info(string message)
        {
            Console.WriteLine(message);
        }

        public static void Error(string message)
        {
            Console.WriteLine("ERROR " + message);
        }
    }

    public class Options
    {
        public bool IsTestMode;
        public bool IsStressMode;
    }

    public static class App
    {
        public static readonly Options Options = new Options();
        public static bool EnableAntiAddiction;
        public static int DistId = 1;
    }

    public enum AppType
    {
        Site,
    }

    public class DateMgr
    {
        public static readonly DateMgr Game = new DateMgr();
        public static readonly DateMgr Local = new DateMgr();

        public long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        public long GetMillisecond()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }

    public static class RandomX
    {
        public static readonly Random I = new Random();
    }

    public static class RadixHelper
    {
        const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string UID(long value)
        {
            var sb = new StringBuilder();
            do
            {
                sb.Insert(0, Digits[(int)(value % 36)]);
                value /= 36;
            }
            while (value > 0);
            return sb.ToString();
        }
    }

    public static class Security
    {
        public static string MD5(string text)
        {
            return Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }

    public class Serializer
    {
        public static readonly Serializer Text = new Serializer();

        [ThreadStatic]
        static StringBuilder temp;

        public StringBuilder Temp
        {
            get
            {
                temp = temp ?? new StringBuilder();
                temp.Clear();
                return temp;
            }
        }
    }

    public static class SingleComponent<T> where T : new()
    {
        public static readonly T Instance = new T();
    }
}

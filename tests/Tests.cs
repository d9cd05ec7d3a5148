using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GoogleAnalyticsTests : IDisposable
{
    // What is written on the console while act runs: the stand-in's POST and LoadLevel lines.
    internal static string[] Output(Action act)
    {
        // Console.Out is global, so it is restored in finally even when act throws.
        var console = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { act(); } finally { Console.SetOut(console); }
        // Each WriteLine becomes one element, and the trailing newline's empty entry is dropped.
        return writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// AddComponent runs Awake before these fields are set, so the values are first used when the
    /// next Host.Step runs Start.
    /// </summary>
    static GoogleAnalytics Added(bool autoLogDeviceInfo = false)
    {
        var analytics = new GameObject().AddComponent<GoogleAnalytics>();
        analytics.propertyID = "UA-1";
        analytics.bundleID = "com.example.game";
        analytics.appName = "My Game";
        analytics.appVersion = "1.0";
        analytics.AutoLogDeviceInfo = autoLogDeviceInfo;
        return analytics;
    }

    /// <summary>
    /// Steps once before capturing, so Start's session hits are left out and only act's output is
    /// returned.
    /// </summary>
    static string[] Sent(Action act)
    {
        Added();
        Host.Step(0.1f);
        return Output(act);
    }

    public void Dispose()
    {
        if (GoogleAnalytics.instance) UnityEngine.Object.DestroyImmediate(GoogleAnalytics.instance.gameObject);
    }

    [Fact]
    public void FirstInstanceStaysAcrossLoadLevelAndASecondCopySendsNothing()
    {
        var first = Added();
        var second = Added();
        Assert.Same(first, GoogleAnalytics.instance);
        Assert.False(second);

        // LoadLevel destroys every unkept object, and first survives it. Its Start has not run
        // yet, so this step sends its SessionStart after the LoadLevel line.
        var lines = Output(() => { Application.LoadLevel("Next"); Host.Step(0.1f); });
        Assert.True(first);
        Assert.Equal(2, lines.Length);
        Assert.Equal("LoadLevel Next", lines[0]);
        Assert.StartsWith("POST http://www.google-analytics.com/collect v=1&", lines[1]);
        Assert.Contains("&an=My+Game&tid=UA-1&aid=com.example.game&cid=", lines[1]);
        Assert.Contains("&av=1.0&ec=Session&ea=SessionStart&sc=start&", lines[1]);
    }

    [Fact]
    public void StartSendsSessionStartThenTheNineStatsEvents()
    {
        Added(autoLogDeviceInfo: true);
        var lines = Output(() => Host.Step(0.1f));
        Assert.Contains("&ea=SessionStart&", lines[0]);
        // Takes the text between &ea= and the next &, so &ea=OS&el=... gives OS.
        Assert.Equal(new[] { "DeviceType", "DeviceModel", "OS", "OSVersion", "Memory", "CPU", "CPUCores", "GPU", "GPUMemory" },
            lines.Skip(1).Select(l => l.Split("&ea=")[1].Split('&')[0]));
        Assert.All(lines.Skip(1), l => Assert.Contains("&ec=Stats&el=", l));
    }

    [Fact]
    public void PauseQuitAndTheStaticCallsEndAndStartSessions()
    {
        var lines = Sent(() =>
        {
            Host.Send("OnApplicationPause", true);
            Host.Send("OnApplicationPause", false);
            Host.Send("OnApplicationQuit");
            GoogleAnalytics.StartSession();
            GoogleAnalytics.EndSession();
        });
        // Sent already stepped Start away: pause true ends, pause false starts, quit ends, then
        // the two static calls start and end.
        Assert.Equal(new[] { "end", "start", "end", "start", "end" }, lines.Select(l => l.Split("&sc=")[1].Split('&')[0]));
    }

    [Fact]
    public void LogCallsSendScreenEventTransactionItemAndSocialHits()
    {
        var lines = Sent(() =>
        {
            GoogleAnalytics.LogScreen("Main Menu");
            GoogleAnalytics.LogEvent("Play");
            GoogleAnalytics.LogEvent("Play", "Game", "Level 1");
            GoogleAnalytics.LogTransaction("T 1");
            GoogleAnalytics.LogTransaction("T 2", 3, "EUR", "Store", "Sword", 2);
            GoogleAnalytics.LogSocial("Twitter", "Tweet", "http://x");
        });
        Assert.Equal(7, lines.Length);
        Assert.Contains("&t=screenview&", lines[0]);
        Assert.Contains("&cd=Main+Menu&", lines[0]);
        // An omitted category and label add nothing between ea and qt.
        Assert.Contains("&ea=Play&qt=", lines[1]);
        Assert.Contains("&ea=Play&ec=Game&el=Level+1&", lines[2]);
        Assert.Contains("&t=transaction&", lines[3]);
        Assert.Contains("&ti=T+1&qt=", lines[3]);
        Assert.Contains("&ti=T+2&tr=3&cu=EUR&ta=Store&", lines[4]);
        Assert.Contains("&t=item&", lines[5]);
        Assert.Contains("&ti=T+2&in=Sword&iq=2&", lines[5]);
        Assert.Contains("&t=social&", lines[6]);
        // Values are URL-escaped: a space becomes +, and : and / become %3A and %2F.
        Assert.Contains("&sn=Twitter&sa=Tweet&st=http%3A%2F%2Fx&", lines[6]);
    }

    [Fact]
    public void RevenueIsSentWithAPointInACommaLocale()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes 4.99 as 4,99, so expecting a point checks that revenue ignores the current
        // culture; finally restores it for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Contains("&tr=4.99&", Sent(() => GoogleAnalytics.LogTransaction("T 1", 4.99f))[0]); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void StaticCallsSendNothingWithoutAnInstance()
    {
        // Nothing is added here, and Dispose destroyed any earlier instance, so none of these
        // calls prints a line.
        Assert.Empty(Output(() =>
        {
            GoogleAnalytics.StartSession();
            GoogleAnalytics.EndSession();
            GoogleAnalytics.LogScreen("Main Menu");
            GoogleAnalytics.LogEvent("Play");
            GoogleAnalytics.LogTransaction("T 1", 3, "EUR", "Store", "Sword", 2);
            GoogleAnalytics.LogSocial("Twitter", "Tweet", "http://x");
        }));
    }
}

public class AutoActTests
{
    [Fact]
    public void LoadsTheNextLevelOnceSceneTimeHasPassed()
    {
        var act = new GameObject().AddComponent<autoAct>();
        act.nextAct = "Level2";
        act.sceneTime = 2;
        // With sceneTime 2, the first two 1-second steps print nothing, and the load comes on the
        // third.
        Assert.Empty(GoogleAnalyticsTests.Output(() => { Host.Step(1); Host.Step(1); }));
        Assert.Equal(new[] { "LoadLevel Level2" }, GoogleAnalyticsTests.Output(() => Host.Step(1)));
        // LoadLevel destroyed act's object, which was never kept, so act tests false.
        Assert.False(act);
    }
}

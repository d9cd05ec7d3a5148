// Does the engine's part, as a game would: creates the scripts' objects, steps frames and sends messages.
using UnityEngine;

var analytics = new GameObject().AddComponent<GoogleAnalytics>();
analytics.propertyID = "UA-12345678-1";
analytics.bundleID = "com.example.game";
analytics.appName = "Example Game";
analytics.appVersion = "1.0";
new GameObject().AddComponent<GoogleAnalytics>();

var act = new GameObject().AddComponent<autoAct>();
act.nextAct = "Level2";
act.sceneTime = 3;
while (act) Host.Step(0.5f);

GoogleAnalytics.LogScreen("Main Menu");
GoogleAnalytics.LogEvent("Play", "Game", "Level 2");
GoogleAnalytics.LogTransaction("T1", 4.99f, "USD", "Store", "Sword", 1);
GoogleAnalytics.LogSocial("Twitter", "Tweet", "http://example.com");

Host.Send("OnApplicationPause", true);
Host.Send("OnApplicationPause", false);
Host.Send("OnApplicationQuit");

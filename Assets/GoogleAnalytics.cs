/*
 * Sends Google Analytics Measurement Protocol hits by posting form-encoded bodies to the collect
 * endpoint, one WWW request per hit. Awake keeps one surviving instance, and the public static
 * methods forward to it or do nothing when none exists. Start fills the shared language, screen
 * size, client ID and header fields that every payload reads. It then sends a session start and,
 * if enabled, one event per device statistic. Pause, resume and quit send further session end or
 * start hits.
 */
using System;
using System.Collections;
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour 
{
    /// <summary>
    /// Placed into every payload unescaped, as are bundleID and appVersion, while appName is
    /// URL-escaped per request.
    /// </summary>
    public string propertyID;
    public bool AutoLogDeviceInfo = true;
       
    /// <summary>
    /// Set by the first Awake; static calls made before any instance exists are dropped.
    /// </summary>
    public static GoogleAnalytics instance;
    
    public string bundleID;
    public string appName;
    public string appVersion;
    
    /// <summary>
    /// Filled once in Start and reused by every hit, so later screen size or language changes are
    /// not reflected.
    /// </summary>
    private string screenRes;
    private string clientID;
    private string lang;
    private string url;
    private string agent;
    
    private Hashtable headers;
    
    private void Awake() {
        // A later copy, such as one from reloading the scene holding this object, destroys its own
        // GameObject at once, so only the first instance sends hits.
        if (instance) {
            DestroyImmediate(gameObject);
        } else {
            // Keeps the object across scene loads so sessions span the whole run.
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
    }
    
    private void Start() {
        url = "http://www.google-analytics.com/collect";
        screenRes = Screen.width + "x" + Screen.height;
        // Sent as cid and URL-escaped in each payload.
        clientID = SystemInfo.deviceUniqueIdentifier;
        lang = Application.systemLanguage.ToString();

        agent = string.Empty;
        
        string osVersion = SystemInfo.operatingSystem;
        // Keeps text from the first digit on; "Mac OS X 10.9.5" gives "10.9.5", no digit gives "".
        int versionStart = osVersion.IndexOfAny(new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' });
        osVersion = versionStart < 0 ? string.Empty : osVersion.Substring(versionStart);
        
        // Sent before headers is assigned below, so this hit and the device events are built with
        // a null header table.
        doStartSession();

        if (AutoLogDeviceInfo) {
            doLogEvent("DeviceType", "Stats", SystemInfo.deviceType.ToString());
            doLogEvent("DeviceModel", "Stats", SystemInfo.deviceModel);
            // Keeps text before the last space; "Mac OS X 10.9.5" gives "Mac OS X", "Linux" stays whole.
            int nameEnd = SystemInfo.operatingSystem.LastIndexOf(' ');
            doLogEvent("OS", "Stats", nameEnd < 0 ? SystemInfo.operatingSystem : SystemInfo.operatingSystem.Substring(0, nameEnd));
            doLogEvent("OSVersion", "Stats", osVersion);
            doLogEvent("Memory", "Stats", SystemInfo.systemMemorySize.ToString());
            doLogEvent("CPU", "Stats", SystemInfo.processorType);
            doLogEvent("CPUCores", "Stats", SystemInfo.processorCount.ToString());
            doLogEvent("GPU", "Stats", SystemInfo.graphicsDeviceName);
            doLogEvent("GPUMemory", "Stats", SystemInfo.graphicsMemorySize.ToString());
        }

        headers = new Hashtable();
        headers.Add("User-Agent", agent);
    }
    
    /// <summary>
    /// Going to background closes the session with an end hit; returning sends a new start hit.
    /// </summary>
    private void OnApplicationPause(bool paused) {
        if (paused) {
            doEndSession();
        } else {
            doStartSession();
        }
    }
    
    private void OnApplicationQuit() {
        doEndSession();
    }
    
    public static void StartSession() {
        if (instance) {
            instance.doStartSession();
        }
    }
    
    private void doStartSession() {
        // qt reports a queue time of 2500 ms, and z is a random value from 0 to 10,000,000 so
        // identical payloads still differ.
        string data = "v=1&ul=" + lang + "&t=event&sr=" + screenRes +
            "&an=" + WWW.EscapeURL(appName) +
            "&tid=" + propertyID + "&aid=" + bundleID + "&cid=" + WWW.EscapeURL(clientID) +
            "&av=" + appVersion + 
            "&ec=Session&ea=SessionStart&sc=start&qt=2500" + agent + "&z=" + (int)(UnityEngine.Random.value * 10000000);
        // The request is neither stored nor yielded, so its response and errors are never read.
        new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers);
    }
    
    public static void EndSession() {
        if (instance) {
            instance.doEndSession();
        }
    }
    
    /// <summary>
    /// Same payload as doStartSession except ea=SessionEnd and sc=end.
    /// </summary>
    private void doEndSession() {
        string data = "v=1&ul=" + lang + "&t=event&sr=" + screenRes +
            "&an=" + WWW.EscapeURL(appName) +
            "&tid=" + propertyID + "&aid=" + bundleID + "&cid=" + WWW.EscapeURL(clientID) +
            "&av=" + appVersion + 
            "&ec=Session&ea=SessionEnd&sc=end&qt=2500" + agent + "&z=" + (int)(UnityEngine.Random.value * 10000000);
        new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers);
    }

    public static void LogScreen(string title) {
        if (instance) {
            instance.doLogScreen(title);
        }
    }
    
    private void doLogScreen(string title) {
        // The title becomes cd, the screen name.
        title = WWW.EscapeURL(title);
        string data = "v=1&ul=" + lang + "&t=screenview&sr=" + screenRes +
            "&an=" + WWW.EscapeURL(appName) +
            "&tid=" + propertyID + "&aid=" + bundleID + "&cid=" + WWW.EscapeURL(clientID) +
            "&av=" + appVersion + "&cd=" + title +
            "&qt=2500" + agent + "&z=" + (int)(UnityEngine.Random.value * 10000000);
        new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers);
    }

    public static void LogEvent(string action, string category = "", string label = "") {
        if (instance) {
            instance.doLogEvent(action, category, label);
        }
    }
    
    private void doLogEvent(string action, string category, string label) {
        action = WWW.EscapeURL(action);
        // category and label must not be null, since Length is read. A non-empty value becomes its
        // own pair, so "Stats" gives "&ec=Stats"; an empty one adds nothing.
        if (category.Length > 0) {
            category = "&ec=" + WWW.EscapeURL(category);
        }
                
        if (label.Length > 0) {
            label = "&el=" + WWW.EscapeURL(label);
        }

        string data = "v=1&ul=" + lang + "&t=event&sr=" + screenRes +
            "&an=" + WWW.EscapeURL(appName) +
            "&tid=" + propertyID + "&aid=" + bundleID + "&cid=" + WWW.EscapeURL(clientID) +
            "&av=" + appVersion + "&ea=" + action + category + label + "&qt=2500" + agent + "&z=" + (int)(UnityEngine.Random.value * 10000000);
        new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers);
    }
    
    /// <summary>
    /// revenue defaults to -1, which leaves it out of the hit.
    /// </summary>
    public static void LogTransaction(string id, float revenue = -1.0f, string currency = "", string affiliation = "", string item = "", int quantity = 0) {
        if (instance) {
            instance.doLogTransaction(id, revenue, currency, affiliation, item, quantity);
        }
    }
    
    private void doLogTransaction(string id, float revenue, string currency, string affiliation, string item, int quantity) {
        string revenueString = string.Empty;
        
        id = WWW.EscapeURL(id);
        // Zero revenue is still sent. Invariant culture keeps the decimal point, so 4.5 gives
        // "&tr=4.5" even where the locale writes 4,5.
        if (revenue >= 0.0f) {
            revenueString = "&tr=" + revenue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        
        if (currency.Length > 0) {
            currency = "&cu=" + WWW.EscapeURL(currency);
        }
        
        if (affiliation.Length > 0) {
            affiliation = "&ta=" + WWW.EscapeURL(affiliation);
        }

        string data = "v=1&ul=" + lang + "&t=transaction&sr=" + screenRes +
            "&an=" + WWW.EscapeURL(appName) +
            "&tid=" + propertyID + "&aid=" + bundleID + "&cid=" + WWW.EscapeURL(clientID) +
            "&av=" + appVersion + "&ti=" + id + revenueString + currency + affiliation + 
            "&qt=2500" + agent + "&z=" + (int)(UnityEngine.Random.value * 10000000);
            
        new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers);
        
        // A separate item hit is sent only when item is non-empty. It reuses the escaped id as ti
        // to link it to the transaction.
        if (item.Length > 0) {
            string quantityString = string.Empty;
            
            item = WWW.EscapeURL(item);
            // Any non-negative quantity adds iq, including the default 0; negative values leave it
            // out.
            if (quantity >= 0) {
                quantityString = "&iq=" + quantity;
            }

            data = "v=1&ul=" + lang + "&t=item&sr=" + screenRes +
                "&an=" + WWW.EscapeURL(appName) +
                "&tid=" + propertyID + "&aid=" + bundleID + "&cid=" + WWW.EscapeURL(clientID) +
                "&av=" + appVersion + "&ti=" + id + "&in=" + item + quantityString +
                "&qt=2500" + agent + "&z=" + (int)(UnityEngine.Random.value * 10000000);
            
            new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers);
        }
    }
    
    public static void LogSocial(string network, string action, string target) {
        if (instance) {
            instance.doLogSocial(network, action, target);
        }
    }
    
    private void doLogSocial(string network, string action, string target) {
        // All three values are escaped and sent even when empty.
        network = WWW.EscapeURL(network);
        action = WWW.EscapeURL(action);
        target = WWW.EscapeURL(target);

        string data = "v=1&ul=" + lang + "&t=social&sr=" + screenRes +
            "&an=" + WWW.EscapeURL(appName) +
            "&tid=" + propertyID + "&aid=" + bundleID + "&cid=" + WWW.EscapeURL(clientID) +
            "&av=" + appVersion + "&sn=" + network + "&sa=" + action + "&st=" + target +
            "&qt=2500" + agent + "&z=" + (int)(UnityEngine.Random.value * 10000000);
        new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers);
    }
}

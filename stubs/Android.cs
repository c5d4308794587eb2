// Stand-in for the phone's Android side, the Java class the game calls through AndroidJavaClass:
// Google Play billing, AdMob ads, Flurry analytics, notifications, toasts, e-mail, URLs, error
// reports, update checks and device facts. Nothing of it is rebuilt: each call does the plain
// thing, answers the way the Java side would (UnitySendMessage to "core-singleton"), and is
// recorded for tests to read. Billing answers unpaid; only PayNext makes the next purchase paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using UnityEngine;

public static class Android
{
	public const string ClassName = "com.bratator.coinrush.Bridge";
	const string Core = "core-singleton";

	// What a test sets. Setup and Inventory are read once by the next start's billing setup and
	// inventory query; Setup null leaves the setup unanswered (still running).
	public static int? Setup = 0;
	public static string Inventory;
	public static string RateChoice;
	static bool payNext;

	// What the game did.
	public static readonly List<string> Events = new List<string>(), Notifications = new List<string>(),
		Toasts = new List<string>(), Mails = new List<string>(), Urls = new List<string>(),
		Errors = new List<string>(), UpdateChecks = new List<string>(), Paid = new List<string>();
	public static bool BannerShown;
	public static string RatePrompt;

	// Clears what a run recorded and the run's own choices; Setup and Inventory wait for their use.
	public static void Reset()
	{
		foreach (List<string> l in new[] { Events, Notifications, Toasts, Mails, Urls, Errors, UpdateChecks, Paid })
			l.Clear();
		BannerShown = payNext = false;
		RatePrompt = RateChoice = null;
	}

	// The user pays for the next purchase.
	public static void PayNext() { payNext = true; }

	// A purchase as billing answers it: its original JSON carries what the game's verifyPayload reads.
	public static string PurchaseJson(string sku, string payload, string orderId = null)
	{
		orderId = orderId ?? "GPA." + Guid.NewGuid().ToString("N");
		string original = JsonSerializer.Serialize(new {
			orderId, packageName = "com.bratator.coinrush", productId = sku,
			purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), purchaseState = 0,
			developerPayload = payload, purchaseToken = Guid.NewGuid().ToString("N") });
		return JsonSerializer.Serialize(new { __class__ = "Purchase", itemType = "inapp", sku, orderId, original_json = original });
	}

	static string Result(int response, string message, string sku = null)
	{
		return JsonSerializer.Serialize(new { __class__ = "IabResult", response, message, productId = sku });
	}

	static void Send(string method, string arg) { Engine.UnitySendMessage(Core, method, arg); }

	// Billing (Google Play).
	public static void startIabSetup(string key)
	{
		int? response = Setup;
		Setup = 0;
		if (response != null)
			Send("OnIabSetupFinished", Result(response.Value, response == 0 ? "Setup successful." : "Billing service unavailable on device."));
	}

	public static void queryIabInventory(string skus)
	{
		string answer = Inventory ?? Result(0, "No products.");
		Inventory = null;
		Send("OnIabQueryInventoryFinished", answer);
	}

	public static string purchase(string sku, string payload)
	{
		if (payNext) {
			payNext = false;
			string p = PurchaseJson(sku, payload);
			Paid.Add(p);
			Send("OnIabPurchased", p);
		} else
			Send("OnIabPurchased", Result(-1005, "User canceled.", sku));
		return "";
	}

	public static void consume(string purchase) { Send("OnConsumed", purchase); }

	// Ads (AdMob).
	public static void setupAdmob(string bannerId, string interstitialId) { Send("interstitialLoaded", ""); }
	public static void showAdmob() { BannerShown = true; }
	public static void hideAdmob() { BannerShown = false; }
	public static void showInterstitial() { Send("interstitialClosed", ""); }

	// Analytics (Flurry).
	public static void flurrySetUserId(string id) { Events.Add("userId " + id); }
	public static void flurryLogEvent(string id, bool timed) { flurryLogEvent(id, "", timed); }
	public static void flurryLogEvent(string id, string parameters, bool timed) { Events.Add((id + " " + parameters).Trim() + (timed ? " (timed)" : "")); }
	public static void flurryEndTimedEvent(string id) { flurryEndTimedEvent(id, ""); }
	public static void flurryEndTimedEvent(string id, string parameters) { Events.Add(("end " + id + " " + parameters).Trim()); }

	// The phone's services.
	public static void scheduleNotification(long millis) { Notifications.Add("scheduled " + millis); }
	public static void cancelNotification() { Notifications.Add("cancelled"); }
	public static void showToast(string msg) { Toasts.Add(msg); }
	public static void sendEMail(string to, string subject, string chooserTitle, string content) { Mails.Add(to + " | " + subject + " | " + content); }
	public static void openUrl(string url) { Urls.Add(url); }
	public static void reportError(string kind, string title, string message) { Errors.Add(kind + " | " + title + " | " + message); }
	public static void checkUpdate(int latest, int oldest) { UpdateChecks.Add(latest + "," + oldest); }

	public static void askForRating(string msg, bool defaultMsg)
	{
		RatePrompt = msg;
		if (RateChoice != null)
			Send("rateResult", RateChoice);
	}

	// The bridge's own test answers the object that holds the test screen.
	public static void test()
	{
		GameObject go = Engine.SceneObjects.FirstOrDefault(g => g.components.Any(c => c.GetType().Name == "CallJavaCode"));
		if (go != null)
			Engine.UnitySendMessage(go.name, "OnJavaMessage", "Hello from Java on " + getDeviceModel());
	}

	// Device facts, from this machine.
	public static string getDeviceModel() { return Read("/sys/class/dmi/id/product_name") ?? Environment.MachineName; }
	public static string getAndroidID() { string id = Read("/etc/machine-id") ?? ""; return id.Substring(0, Math.Min(16, id.Length)); }
	public static string getApkVersion() { return (Assembly.GetEntryAssembly() ?? typeof(Android).Assembly).GetName().Version.ToString(); }
	public static string getIMEI() { return ""; }

	public static string getMACAddress()
	{
		NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
		return nic == null ? "" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
	}

	public static string getSystemInfos()
	{
		return "Model: " + getDeviceModel() + "\nOS: " + RuntimeInformation.OSDescription + "\nCPUs: " + Environment.ProcessorCount + "\nVersion: " + getApkVersion() + "\n";
	}

	static string Read(string path)
	{
		try {
			string s = File.ReadAllText(path).Trim();
			return s.Length > 0 ? s : null;
		} catch (Exception) {
			return null;
		}
	}
}

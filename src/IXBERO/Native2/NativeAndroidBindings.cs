/*
 * The Android side of NativeBindings: each member calls the game's Java helper class through JNI.
 * Where the Java call fails (no Java VM, missing class) it falls back to a plain answer from the
 * engine: screen density, form factor from the screen size, the culture's region, no referrer, and
 * no-ops for the UI and analytics calls.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace IXBERO.Native2
{
	/// <summary>
	/// Each member passes its method name and arguments to a static method of the Java helper class
	/// through CallJava or CallJavaVoid, and the lambda given with it is the fallback that runs
	/// when the Java call throws.
	/// </summary>
	public class NativeAndroidBindings : NativeBindings
	{
		private const string JavaClassName = "com.ixbero.native2.NativeBindings";
		/// <summary>
		/// Used when Screen.dpi reports 0, and as the baseline for density, so 320 dpi gives a
		/// density of 2.
		/// </summary>
		private const float DefaultDpi = 160f;

		public override float Density
		{
			get { return CallJava("getDensity", () => (Screen.dpi > 0 ? Screen.dpi : DefaultDpi) / DefaultDpi); }
		}

		public override DeviceFormFactor DeviceFormFactor
		{
			get
			{
				// The Java method answers whether the device is a tablet, and true maps to Tablet.
				return CallJava("isTablet", () =>
				{
					float dpi = Screen.dpi > 0 ? Screen.dpi : DefaultDpi;
					// Screen diagonal in inches: 1920x1080 at 320 dpi gives sqrt(4852800) ≈ 2202.9
					// pixels, about 6.9 inches, so Phone.
					float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
					return inches >= 7f;
				}) ? DeviceFormFactor.Tablet : DeviceFormFactor.Phone;
			}
		}

		public override string CountryCode
		{
			get
			{
				return CallJava("getCountryCode", () =>
				{
					try
					{
						// A culture name without a region makes RegionInfo throw
						// ArgumentException, which gives an empty code.
						return new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
					}
					catch (ArgumentException)
					{
						return string.Empty;
					}
				});
			}
		}

		public override string DeviceUUID
		{
			get { return CallJava("getDeviceUUID", () => SystemInfo.deviceUniqueIdentifier); }
		}

		public override string Referrer
		{
			get { return CallJava("getReferrer", () => string.Empty); }
		}

		public override string DeviceOSVersion
		{
			get { return CallJava("getOSVersion", () => SystemInfo.operatingSystem); }
		}

		public override void RateThisApp(string appId, string title, string body)
		{
			// The fallback opens the store page from appId alone; title and body reach only the
			// Java side.
			CallJavaVoid("rateThisApp", () => Application.OpenURL("market://details?id=" + appId), appId, title, body);
		}

		public override bool CanOpenWebpage(string url)
		{
			// The fallback accepts any non-empty URL without checking that it can be opened.
			return CallJava("canOpenWebpage", () => !string.IsNullOrEmpty(url), url);
		}

		public override bool IsAppInstalled(string app)
		{
			return CallJava("isAppInstalled", () => false, app);
		}

		public override void OpenWebpage(string url)
		{
			CallJavaVoid("openWebpage", () => Application.OpenURL(url), url);
		}

		public override void ScheduleLocalNotification(int seconds, string description, string action, bool cancelable, bool sound, int badgeCount)
		{
			// The fallback only logs, so no notification is scheduled when the Java call fails.
			CallJavaVoid("scheduleLocalNotification", () => Debug.LogFormat("[Native] Notification in {0}s: {1}", seconds, description),
				seconds, description, action, cancelable, sound, badgeCount);
		}

		public override void CancelLocalNotifications()
		{
			// A null fallback makes a failed Java call do nothing.
			CallJavaVoid("cancelLocalNotifications", null);
		}

		public override void RegisterForNotifications()
		{
			CallJavaVoid("registerForNotifications", null);
		}

		public override string FormatCurrency(decimal amount, string currencySymbol)
		{
			// The amount goes to Java as an invariant string, so 1234.5m is always "1234.5"
			// whatever the device culture; the fallback formats with two decimals in the current
			// culture instead.
			return CallJava("formatCurrency", () => string.Format(CultureInfo.CurrentCulture, "{0:0.00} {1}", amount, currencySymbol),
				amount.ToString(CultureInfo.InvariantCulture), currencySymbol);
		}

		public override string[] GetPreferredLanguages()
		{
			// The fallback is a one-element array with the current UI culture's two-letter
			// language code.
			return CallJava("getPreferredLanguages", () => new[] { CultureInfo.CurrentUICulture.TwoLetterISOLanguageName });
		}

		public override void ShowSpinner()
		{
			CallJavaVoid("showSpinner", null);
		}

		public override void HideSpinner()
		{
			CallJavaVoid("hideSpinner", null);
		}

		public override void ShowPlusOneButton(string appId)
		{
			CallJavaVoid("showPlusOneButton", null, appId);
		}

		public override void ShowPlusOneButton(string appId, int anchor, int x, int y)
		{
			CallJavaVoid("showPlusOneButton", null, appId, anchor, x, y);
		}

		public override void HidePlusOneButton()
		{
			CallJavaVoid("hidePlusOneButton", null);
		}

		public override void AdWordsReportConversion(string conversionId, string label, string value, bool isRepeatable)
		{
			CallJavaVoid("adWordsReportConversion", null, conversionId, label, value, isRepeatable);
		}

		public override void OpenAppInStore(string appId, string appUrl, string referrer)
		{
			CallJavaVoid("openAppInStore", () => Application.OpenURL(appUrl), appId, appUrl, referrer);
		}

		public override void GoogleAnalyticsInitialize(string trackingId)
		{
			CallJavaVoid("googleAnalyticsInitialize", null, trackingId);
		}

		public override void GoogleAnalyticsSendEvent(string category, string action, string label, long value)
		{
			CallJavaVoid("googleAnalyticsSendEvent", null, category, action, label, value);
		}

		public override void GoogleAnalyticsSendView(string screen)
		{
			CallJavaVoid("googleAnalyticsSendView", null, screen);
		}

		public override void GoogleAnalyticsSendPurchase(string orderId, string productId, string name, string category, double euroPrice)
		{
			CallJavaVoid("googleAnalyticsSendPurchase", null, orderId, productId, name, category, euroPrice);
		}

		public override bool RepositionAdmobBanner(int bottomMargin)
		{
			return CallJava("repositionAdmobBanner", () => false, bottomMargin);
		}

		public override void ShowPopup(string title, string message)
		{
			CallJavaVoid("showPopup", () => Debug.LogFormat("[Native] {0}: {1}", title, message), title, message);
		}

		public override void ShowPopup(string title, string message, string button)
		{
			CallJavaVoid("showPopup", () => Debug.LogFormat("[Native] {0}: {1}", title, message), title, message, button);
		}

		private static T CallJava<T>(string method, Func<T> fallback, params object[] args)
		{
			try
			{
				// A new AndroidJavaClass is made and disposed on every call, so nothing is cached
				// between calls.
				using (var bindings = new AndroidJavaClass(JavaClassName))
				{
					// A missing Java method or class, or a return type that does not match T,
					// throws here and so takes the fallback.
					return bindings.CallStatic<T>(method, args);
				}
			}
			catch (Exception)
			{
				// Every exception type takes this path, and an exception thrown by the fallback
				// itself reaches the caller.
				return fallback();
			}
		}

		private static void CallJavaVoid(string method, Action fallback, params object[] args)
		{
			try
			{
				using (var bindings = new AndroidJavaClass(JavaClassName))
				{
					bindings.CallStatic(method, args);
				}
			}
			catch (Exception)
			{
				// Members with no engine fallback pass null, so their failures are silent.
				if (fallback != null)
				{
					fallback();
				}
			}
		}
	}
}

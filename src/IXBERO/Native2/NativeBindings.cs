using UnityEngine;

namespace IXBERO.Native2 {
	public abstract class NativeBindings
	{
		private static NativeBindings _instance =
			#if UNITY_IPHONE && !UNITY_EDITOR
			new NativeIOSBindings();
			#elif UNITY_ANDROID && !UNITY_EDITOR
			new NativeAndroidBindings();
			#else
			new NativeAndroidBindings();
			#endif

		protected NativeBindings()
		{
		}

		public static NativeBindings Instance {
			get {
				return _instance;
			}
		}

		public abstract float Density { get; }
		public abstract DeviceFormFactor DeviceFormFactor { get; }
		public abstract string CountryCode { get; }
		public abstract string DeviceUUID { get; }
		public abstract string Referrer { get; }
		public abstract string DeviceOSVersion { get; }
		public abstract void RateThisApp(string appId, string title, string body);
		public abstract bool CanOpenWebpage(string url);
		public abstract bool IsAppInstalled(string app);
		public abstract void OpenWebpage(string url);
		public abstract void ScheduleLocalNotification(int seconds, string description, string action, bool cancelable, bool sound, int badgeCount);
		public abstract void CancelLocalNotifications();
		public abstract void RegisterForNotifications();
		public abstract string FormatCurrency(decimal amount, string currencySymbol);
		public abstract string[] GetPreferredLanguages();
		public abstract void ShowSpinner();
		public abstract void HideSpinner();
		public abstract void ShowPlusOneButton(string appId);
		public abstract void ShowPlusOneButton(string appId, int anchor, int x, int y);
		public abstract void HidePlusOneButton();
		public abstract void AdWordsReportConversion(string conversionId, string label, string value, bool isRepeatable);
		public abstract void OpenAppInStore(string appId, string appUrl, string referrer);
		public abstract void GoogleAnalyticsInitialize(string trackingId);
		public abstract void GoogleAnalyticsSendEvent(string category, string action, string label, long value);
		public abstract void GoogleAnalyticsSendView(string screen);
		public abstract void GoogleAnalyticsSendPurchase(string orderId, string productId, string name, string category, double euroPrice);
		public abstract bool RepositionAdmobBanner(int bottomMargin);
		public abstract void ShowPopup(string title, string message);
		public abstract void ShowPopup(string title, string message, string button);

	}

}

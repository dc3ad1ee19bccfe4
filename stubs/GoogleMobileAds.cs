// Stand-in for Google Mobile Ads (GoogleMobileAds.Api), an ad service: the interstitial prints when it loads and
// shows; shown, it unloads and is closed at once, as by the player, raising AdClosed.
using System;

namespace GoogleMobileAds.Api {
	public class AdRequest {
		public class Builder {
			public AdRequest Build() {
				return new AdRequest();
			}
		}
	}

	public class InterstitialAd {
		private string adUnitId;
		private bool loaded;
		public event EventHandler<EventArgs> AdClosed;

		public InterstitialAd(string adUnitId) {
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) {
			loaded = true;
			Console.WriteLine("interstitial " + adUnitId + " loaded");
		}

		public bool IsLoaded() {
			return loaded;
		}

		public void Show() {
			Console.WriteLine("interstitial " + adUnitId + " shown");
			loaded = false;
			AdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}

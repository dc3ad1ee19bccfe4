/*
 * Drives the game end to end: each test starts the host as its own process through Host, sends it
 * text commands such as swipe, wait, tap and escape, and checks what it printed up to each state
 * line. Saved preferences and the reported achievements and scores live as files in the test's
 * folder, so a test that opens several Hosts in a row in that folder checks what one run leaves
 * for the next. Pref reads a saved value back, Shown pulls a number from the last state line, and
 * Charge repeats a swipe-and-settle cycle. The sharing test starts the server on a free port as
 * the game's proxy; the others leave the proxy where nothing listens.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class GameTests {
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own empty folder, shared
	/// only by the runs within that test.
	/// </summary>
	private string folder = Directory.CreateTempSubdirectory("battery-charger").FullName;

	private string Pref(string key) {
		// Takes the line that begins with the key and a tab and returns the text after the tab;
		// Single throws unless exactly one such line exists.
		return File.ReadAllLines(Path.Combine(folder, "PlayerPrefs.txt")).Single(line => line.StartsWith(key + "\t")).Split('\t')[1];
	}

	// The number before "%" or " mAh" in the last state line printed.
	private static float Shown(string printed, string unit) {
		// ReadState always ends the printed text with a state line, so Last finds one there.
		string state = printed.Split('\n').Last(line => line.StartsWith("state: "));
		// For "state: 37.20% | 0.28 mAh", unit "%" yields 37.20 and unit " mAh" yields 0.28.
		return float.Parse(Regex.Match(state, @"([\d.]+)" + unit).Groups[1].Value, CultureInfo.InvariantCulture);
	}

	// Each swipe of bar 1 is followed by the frames that take its energy into the battery.
	private static string Charge(Host host, int times) {
		string printed = "";
		for(int i = 0; i < times; i++) {
			// The first test shows a charge stopping with chargingStop within "wait 150", so each
			// cycle ends idle before the next swipe.
			printed += host.Send("swipe Charger") + host.Send("wait 150");
		}
		return printed;
	}

	[Fact]
	public void StartShowsTheBatteryLevelAndKeepsThePlayersId() {
		using(Host host = new Host(folder, "37")) {
			Assert.InRange(Shown(host.started, "%"), 37f, 37.5f);
			Assert.Contains("% | 0.00 mAh | screen BatteryScreen | fields 0:Red | bar1 0,130,255 | bar2 255,255,255", host.started);
			Assert.Contains("interstitial YOUR_ADMOB_INTERSTITIAL_UNIT_ID loaded", host.started);
		}
		string userId = Pref("userid");
		// With BATTERY_LEVEL unset the level call throws; the game still starts and shows 50%.
		Host withoutLevel = new Host(folder, null);
		Assert.Contains("state: 50.00% | 0.00 mAh | screen BatteryScreen | fields 0:Yellow 1:Yellow |", withoutLevel.started);
		withoutLevel.Dispose();
		// Checked after Dispose, since waiting for exit also waits for the asynchronously read
		// error output.
		Assert.Contains("error: System.InvalidOperationException: no phone here", withoutLevel.errors.ToString());
		// The id from the first run survives the second, so it is kept rather than made at each
		// start.
		Assert.Equal(userId, Pref("userid"));
	}

	[Fact]
	public void ChargingWithBar1FeedsTheBatteryAndCountsTheCharges() {
		using(Host host = new Host(folder)) {
			string swipe = host.Send("swipe Charger");
			Assert.Contains("achievement CgkI9MO4_pgPEAIQAQ 100\nsound chargingStart\n", swipe);
			Assert.Contains("bar1 255,0,0", swipe);
			// Four short waits catch the blinking field both lit and unlit.
			string[] blinks = Enumerable.Range(0, 4).Select(i => host.Send("wait 10")).ToArray();
			Assert.Contains(blinks, state => state.Contains("fields 0:Red 1:Red |"));
			Assert.Contains(blinks, state => state.Contains("fields 0:Red |"));
			string stopped = host.Send("wait 150");
			Assert.Contains("sound chargingStop", stopped);
			Assert.Contains("fields 0:Red | bar1 0,130,255", stopped);
			Assert.InRange(Shown(stopped, " mAh"), 0.25f, 0.3f);
			// One more cycle raises the level by at least 0.015 percentage points.
			Assert.True(Shown(Charge(host, 1), "%") >= Shown(host.started, "%") + 0.015f);
		}
		// Runs 2 and 3 reuse the folder; only the third run's first swipe reports this
		// achievement.
		for(int run = 2; run <= 3; run++) {
			using(Host host = new Host(folder)) {
				Assert.Equal(run == 3, host.Send("swipe Charger").Contains("achievement CgkI9MO4_pgPEAIQBQ 100"));
			}
		}
		// The first run swiped twice, so four swipes in all give a count of 3: not every swipe
		// counts.
		Assert.Equal("3", Pref("chargingNumber"));
	}

	[Fact]
	public void TheRateScreenShowsOnceHalfAMilliampHourIsProduced() {
		using(Host host = new Host(folder)) {
			// Two cycles give about 0.56 mAh, yet the screen comes only with the next swipe, not
			// at the end of a cycle.
			Assert.DoesNotContain("RateScreen", Charge(host, 2));
			Assert.Contains("screen RateScreen", host.Send("swipe Charger"));
			string yes = host.Send("tap ButtonYes");
			Assert.Contains("open market://details?id=com.example.batterycharger\nachievement CgkI9MO4_pgPEAIQBw 100\n", yes);
			Assert.Contains("screen BatteryScreen", yes);
		}
		// After Yes, a later run is not asked again.
		using(Host host = new Host(folder)) {
			Assert.DoesNotContain("RateScreen", Charge(host, 3));
		}
	}

	[Fact]
	public void ExitAddsTheProducedEnergyUpAndReportsItOnce() {
		float total = 0f;
		for(int run = 0; run < 2; run++) {
			using(Host host = new Host(folder)) {
				// Summed over both runs, since the kept total adds each run's energy to the last.
				total += Shown(Charge(host, 1), " mAh");
				string exit = host.Send("escape");
				Assert.Contains("interstitial YOUR_ADMOB_INTERSTITIAL_UNIT_ID shown", exit);
				Assert.Contains("screen ExitScreen", exit);
				Assert.Contains("screen BatteryScreen", host.Send("escape"));
				host.Send("escape");
				Assert.Contains("screen BatteryScreen", host.Send("tap ButtonNo"));
				host.Send("escape");
				string yes = host.Send("tap ButtonYes");
				Assert.True(host.Ended());
				float kept = float.Parse(Pref("totalProducedEnergy"), CultureInfo.InvariantCulture);
				Assert.InRange(kept, total - 0.01f, total + 0.01f);
				// The score is the kept total times 100, rounded: 0.55 mAh reports 55, exactly
				// once.
				Assert.Single(Regex.Matches(yes, "score CgkI9MO4_pgPEAIQCg " + Math.Round(kept * 100) + "\n"));
			}
		}
	}

	[Fact]
	public void TheGooglePlayGamesButtonsShowWhatWasReported() {
		using(Host host = new Host(folder)) {
			host.Send("swipe Charger");
			Assert.Contains("achievements shown: CgkI9MO4_pgPEAIQAQ 100\n", host.Send("tap ButtonGPGAchievements"));
			host.Send("escape");
			host.Send("tap ButtonYes");
		}
		using(Host host = new Host(folder)) {
			// A new run still lists the score the previous run reported at exit, read from the
			// folder.
			Assert.Matches(@"scores shown: CgkI9MO4_pgPEAIQCg \d+\n", host.Send("tap ButtonGPGLeaderboards"));
		}
	}

	[Fact]
	public void AnInterstitialShowsAfterEachMilliampHourAndTheNextLoads() {
		using(Host host = new Host(folder)) {
			string charged = Charge(host, 2) + host.Send("swipe Charger");
			Assert.Contains("screen BatteryScreen", host.Send("tap ButtonNo"));
			charged += host.Send("wait 150") + Charge(host, 1);
			// Around 1.1 mAh by now and no interstitial yet; it comes with the following swipe.
			Assert.DoesNotContain("shown", charged);
			string swipe = host.Send("swipe Charger");
			Assert.Contains("interstitial YOUR_ADMOB_INTERSTITIAL_UNIT_ID shown\ninterstitial YOUR_ADMOB_INTERSTITIAL_UNIT_ID loaded\n", swipe);
			// The next swipe stays under the following mAh boundary, so nothing shows.
			Assert.DoesNotContain("shown", host.Send("wait 150") + host.Send("swipe Charger"));
		}
	}

	[Fact]
	public void AFullBatteryKeepsChargingAndBlinksTheSixthField() {
		using(Host host = new Host(folder, "100")) {
			Assert.Contains("state: 100.00% | 0.00 mAh | screen BatteryScreen | fields 0:Green 1:Green 2:Green 3:Green 4:Green |", host.started);
			string charged = host.Send("swipe Charger") + host.Send("wait 150");
			Assert.Contains("fields 0:Green 1:Green 2:Green 3:Green 4:Green 5:Green |", charged);
			Assert.Contains("achievement CgkI9MO4_pgPEAIQBA 100", charged);
			// The level stays at 100.00% while the produced energy grows.
			Assert.Contains("state: 100.00% | 0.28 mAh", charged);
		}
	}

	[Fact]
	public void ARightwardMoveAndATapOffTheButtonsDoNothing() {
		using(Host host = new Host(folder)) {
			string moved = host.Send("swipe-right Charger") + host.Send("wait 30");
			Assert.DoesNotContain("sound", moved);
			Assert.Equal(0f, Shown(moved, " mAh"));
			// Nothing is printed before the state line, so the tap had no effect.
			Assert.StartsWith("state: ", host.Send("tap ButtonYes"));
			host.Send("escape");
			Assert.Contains("screen ExitScreen", host.Send("tap Charger"));
		}
	}

	[Fact]
	public async Task SharingOnFacebookTurnsTheSecondBarOn() {
		int port = Host.FreePort();
		using(System.Diagnostics.Process server = Host.Launch("Server.dll", port.ToString(), folder, null, 0)) {
			try {
				// Waits for the server's "listening" line before the game sends anything.
				server.StandardOutput.ReadLine();
				using(Host host = new Host(folder, "37", port)) {
					Assert.Contains("screen FacebookScreen", host.Send("tap Charger2"));
					string yes = host.Send("tap ButtonYes");
					Assert.Contains("screen BatteryScreen", yes);
					string redirect = WebUtility.UrlDecode(Regex.Match(yes, @"&redirect_uri=(\S+)").Groups[1].Value);
					Assert.Equal("http://www.studio.example/index.php?user_id=" + Pref("userid"), redirect);
					HttpClient client = new HttpClient(new HttpClientHandler { Proxy = new WebProxy("http://127.0.0.1:" + port) });
					// Fetching the redirect through the server plays the return from the share
					// dialog and records the player's id.
					await client.GetStringAsync(redirect);
					string on = host.Send("tap Charger2");
					Assert.Contains("achievement CgkI9MO4_pgPEAIQCA 100", on);
					Assert.Contains("screen BatteryScreen", on);
					string second = host.Send("swipe Charger2");
					Assert.Contains("sound chargingStart", second);
					Assert.Contains("bar1 0,130,255 | bar2 255,0,0", second);
					float produced = Shown(host.Send("wait 150"), " mAh");
					string both = host.Send("swipe Charger Charger2");
					Assert.Contains("bar1 255,0,0 | bar2 255,0,0", both);
					// Both bars in one swipe add 0.07 to 0.1 mAh over the previous reading.
					Assert.InRange(Shown(both, " mAh") - produced, 0.07f, 0.1f);
				}
				using(Host host = new Host(folder, "37", port)) {
					// A new run asks the server at start; it still holds the shared id.
					Assert.Contains("achievement CgkI9MO4_pgPEAIQCA 100", host.started);
				}
			} finally {
				// The server loops forever, so it must be killed.
				server.Kill();
			}
		}
	}

	[Fact]
	public void WithoutTheServerTheSecondBarStaysOffAndTheGameGoesOn() {
		using(Host host = new Host(folder)) {
			Assert.Contains("screen FacebookScreen", host.Send("tap Charger2"));
			Assert.Contains("screen BatteryScreen", host.Send("tap ButtonNo"));
			// The failed share check leaves bar 1 working.
			Assert.Contains("sound chargingStart", host.Send("swipe Charger"));
		}
	}

	[Fact]
	public void TheGameWaitsForASlowServerWithoutSpinning() {
		TcpListener slow = new TcpListener(IPAddress.Loopback, 0);
		slow.Start();
		Task.Run(() => {
			using(Socket request = slow.AcceptSocket()) {
				// Accepts the game's request and holds it three seconds without answering.
				Thread.Sleep(3000);
			}
		});
		using(Host host = new Host(folder, "37", ((IPEndPoint)slow.LocalEndpoint).Port)) {
			Assert.Contains("screen BatteryScreen", host.started);
			// Under a second of processor time while the request hangs means the wait does not
			// poll in a busy loop.
			Assert.InRange(host.process.TotalProcessorTime.TotalSeconds, 0, 1);
		}
		slow.Stop();
	}
}

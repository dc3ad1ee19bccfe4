using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the host (example/) as a program, in a folder where PlayerPrefs and Google Play Games keep their files.
// The game's proxy points at a port where nothing listens, unless a test has started the server there.
public class Host : IDisposable {
	/// <summary>
	/// This port was free and then released, so nothing listens there and the game's requests fail.
	/// </summary>
	private static int closedPort = FreePort();
	public Process process;
	public StringBuilder errors = new StringBuilder();
	public string started;

	public Host(string folder, string batteryLevel = "37", int proxyPort = 0) {
		process = Launch("Example.dll", "", folder, batteryLevel, proxyPort == 0 ? closedPort : proxyPort);
		process.ErrorDataReceived += (sender, e) => errors.AppendLine(e.Data);
		// stderr is read asynchronously so a full stderr pipe can't block the host while the tests
		// read stdout.
		process.BeginErrorReadLine();
		started = ReadState();
	}

	// What the host printed for the command, up to its state line.
	public string Send(string command) {
		process.StandardInput.WriteLine(command);
		return ReadState();
	}

	public bool Ended() {
		// This returns false if the host is still running after 10 s.
		return process.WaitForExit(10000);
	}

	public void Dispose() {
		// WaitForExit has no timeout, so a host that keeps running after its input closes holds
		// the test.
		process.StandardInput.Close();
		process.WaitForExit();
	}

	private string ReadState() {
		string printed = "";
		string line;
		while((line = process.StandardOutput.ReadLine()) != null) {
			printed += line + "\n";
			if(line.StartsWith("state: ")) {
				return printed;
			}
		}
		// A null line means stdout closed before any state line, that is, the host ended.
		throw new Exception("the host ended: " + printed + errors);
	}

	public static Process Launch(string program, string arguments, string folder, string batteryLevel, int proxyPort) {
		ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program) + " " + arguments) {
			WorkingDirectory = folder,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};
		// This is always set, so a proxy from the test machine's environment is never used.
		info.Environment["http_proxy"] = "http://127.0.0.1:" + proxyPort;
		// An inherited BATTERY_LEVEL is removed, so passing null really leaves it unset.
		info.Environment.Remove("BATTERY_LEVEL");
		if(batteryLevel != null) {
			info.Environment["BATTERY_LEVEL"] = batteryLevel;
		}
		return Process.Start(info);
	}

	public static int FreePort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}

// Stand-in for the Android battery plug-in, a device: it returns the level set in the environment variable
// BATTERY_LEVEL, as the plug-in returns the phone's; unset, it throws, as the native call fails off a phone.
using System;

public class AndroidBatteryPlugin {
	public static string getBatteryLevel() {
		string level = Environment.GetEnvironmentVariable("BATTERY_LEVEL");
		if(level == null) {
			throw new InvalidOperationException("no phone here: BATTERY_LEVEL is not set");
		}
		return level;
	}
}

using System.Collections.Concurrent;

namespace braneLix;

/// <summary>
/// Keeps the time when firmware flashing was started on a serial port
/// </summary>
public class FiscalComFlashTime
{
	/// <summary>
	/// Registraty COM "on flashing", before start FiscalRegisterFlashLoader
	/// </summary>
	/// <param name="serialPortName_">Name of COM serial port</param>
	/// <returns>true if added</returns>
	public bool startFlashingFW(string serialPortName_)
	{
		if (string.IsNullOrEmpty(serialPortName_))
			return false;
		// Calling it again for the same port restarts the 30-second window.
		comName2StartFlashingTime[serialPortName_] = now();
		return true;
	}
	public bool isFlashingFW(string serialPortName_)
	{
		if (comName2StartFlashingTime.TryGetValue(serialPortName_, out DateTime dt))
			return 0 > DateTime.Compare(now(), dt.AddMilliseconds(30000));
		return false;
	}
	private DateTime now() => DateTime.Now;
	private ConcurrentDictionary<string, DateTime> comName2StartFlashingTime = new ConcurrentDictionary<string, DateTime>();
}

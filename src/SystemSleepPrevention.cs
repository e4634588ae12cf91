/*
 * Wraps the Windows SetThreadExecutionState call to keep the system awake during processing and to
 * release that request afterwards.
 */
using System.Runtime.InteropServices;

public class SystemSleepPrevention
{

    private const uint ES_CONTINUOUS = 0x80000000;
    private const uint ES_SYSTEM_REQUIRED = 0x00000001;
    private const uint ES_DISPLAY_REQUIRED = 0x00000002;

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint SetThreadExecutionState(uint esFlags);

    public static void PreventSleep(bool keepScreenOn = false)
    {
        // ES_CONTINUOUS keeps the request in force until the next call; AllowSleep clears it by
        // passing that flag alone.
        uint flags = ES_CONTINUOUS | ES_SYSTEM_REQUIRED;
        if (keepScreenOn)
        {
            flags |= ES_DISPLAY_REQUIRED;
        }
        SetThreadExecutionState(flags);
    }

    public static void AllowSleep()
    {
        SetThreadExecutionState(ES_CONTINUOUS);
    }
}

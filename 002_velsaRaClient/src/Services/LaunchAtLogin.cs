using Microsoft.Win32;

namespace velsaRa.Client.Services;

/// <summary>
/// Start-on-sign-in, recorded in the CurrentUser Run key. Per-user HKCU needs no elevation.
/// </summary>
internal static class LaunchAtLogin
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string RunName = "velsaRa";

    /// <summary>True when the Run value exists and points at the running executable.</summary>
    public static bool IsOn
    {
        get
        {
            using var run = Registry.CurrentUser.OpenSubKey(RunKey);
            // The match is a case-insensitive substring. A value that points at a different copy
            // of the executable reads as off.
            return run?.GetValue(RunName) is string command && command.Contains(Environment.ProcessPath!, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Adds or removes the Run value. False when the write fails.</summary>
    public static bool Set(bool on)
    {
        try
        {
            using var run = Registry.CurrentUser.CreateSubKey(RunKey, true)!;
            if (on)
            {
                // The path is quoted so that a path containing spaces runs as a single command.
                run.SetValue(RunName, $"\"{Environment.ProcessPath}\"");
            }
            else
            {
                // Removing a value that is absent is not an error, so turning this off twice still
                // returns true.
                run.DeleteValue(RunName, false);
            }
            return true;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            return false;
        }
    }
}

/*
 * A test fixture that runs start.sh, then polls the default page every 500 ms, up to 120 times
 * (about a minute). It runs stop.sh on disposal. Its Start method is also used to launch the
 * database process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

// The project's folders, and the site started and stopped by the README's commands.
public class Site : IDisposable
{
    /// <summary>
    /// Four levels up from the test binary's folder is the project top, where src and the scripts
    /// live.
    /// </summary>
    public static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public static readonly string Root = Path.Combine(Top, "src");
    public const string Url = "http://127.0.0.1:8080/";

    public Site()
    {
        Run("start.sh");
        for (int i = 0; i < 120; i++)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadString(Url + "default.aspx");
                    return;
                }
            }
            catch (WebException)
            {
                Thread.Sleep(500);
            }
        }
    }

    public void Dispose()
    {
        Run("stop.sh");
    }

    public static Process Start(string file, string arguments)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, arguments);
        info.UseShellExecute = false;
        return Process.Start(info);
    }

    private static void Run(string script)
    {
        Process process = Start("/bin/sh", Path.Combine(Top, script));
        process.WaitForExit();
        // A script that exits with a non-zero code fails the fixture, and the message names the
        // script.
        if (process.ExitCode != 0) throw new InvalidOperationException(script + " failed");
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Force.sharedPopups;

/// <summary>
/// The program's part for the popup library: a UI thread that called FPopupManager.InitData and
/// runs its message loop.
/// </summary>
static class Ui
{
    static readonly Form Form = Start();

    static Form Start()
    {
        Form form = null;
        var ready = new ManualResetEvent(false);
        var thread = new Thread(() =>
        {
            FPopupManager.InitData();
            form = new Form();
            IntPtr handle = form.Handle;
            ready.Set();
            Application.Run();
        });
        thread.IsBackground = true;
        thread.Start();
        ready.WaitOne();
        return form;
    }

    public static T Run<T>(Func<T> f)
    {
        return (T)Form.Invoke(f);
    }

    public static bool WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
            Thread.Sleep(50);
        return condition();
    }

    /// <summary>
    /// Replaces the file whole, so that the stand-in never reads it half written.
    /// </summary>
    public static void Write(string path, string text)
    {
        File.WriteAllText(path + ".new", text);
        if (File.Exists(path))
            File.Replace(path + ".new", path, null);
        else
            File.Move(path + ".new", path);
    }

    public static void Xdotool(string args)
    {
        Process.Start("xdotool", args).WaitForExit();
    }
}

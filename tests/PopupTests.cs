/*
 * Drives the popup library through Ui's UI thread. The tests check that popups slide in to the
 * right edge of the working area, stack upward from its bottom, close down gaps, hide after their
 * show time, and honour clicks, the workstation lock and opacity. Form state is read through
 * Ui.Run, because the controls belong to that thread. Ui.WaitFor polls for up to ten seconds, 200
 * times 50 ms, before an assertion fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Force.sharedPopups;
using Xunit;

public class PopupTests
{
    public PopupTests()
    {
        // Every test here needs the UI thread that called FPopupManager.InitData.
        Ui.Run(() => 0);
    }

    /// <summary>
    /// Popups align to the right and bottom edges of this rectangle.
    /// </summary>
    static Rectangle Area
    {
        get { return Screen.PrimaryScreen.WorkingArea; }
    }

    /// <summary>
    /// Waits for the slide-in to finish, so that callers compare the popup's final position and not
    /// one taken mid-animation.
    /// </summary>
    static StatusPopupForm Status(string textA, PopupConfig config)
    {
        StatusPopupForm form = FPopupManager.ShowStatusForm(textA, "text B", config);
        Assert.True(Ui.WaitFor(() => form.Right == Area.Right), "slid in");
        return form;
    }

    static string Text(Form form, string name)
    {
        return Ui.Run(() => form.Controls[name].Text);
    }

    /// <summary>
    /// The wait checks for a disposed form, which is the end state that the tests treat as hidden.
    /// </summary>
    static void Gone(DefaultPopupForm form)
    {
        FPopupManager.HideForm(form);
        Assert.True(Ui.WaitFor(() => form.IsDisposed), "hidden");
    }

    /// <summary>
    /// Sends message 0x02B1 to the manager's private hidden form on the UI thread. As the lock test
    /// asserts, a wParam of 7 makes IsWorkstationLocked true and 8 makes it false again.
    /// </summary>
    static void SessionMessage(int wParam)
    {
        var hidden = (Form)typeof(FPopupManager).GetField("_hiddenForm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        MethodInfo wndProc = hidden.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        Ui.Run(() => wndProc.Invoke(hidden, new object[] { Message.Create(hidden.Handle, 0x02B1, (IntPtr)wParam, IntPtr.Zero) }));
    }

    [Fact]
    public void StatusPopupSlidesInAndHidesAfterItsTime()
    {
        StatusPopupForm form = Status("Status A", new PopupConfig { PopupShowTime = 2 });
        Assert.Equal(Area.Bottom, form.Bottom);
        Assert.True(Ui.Run(() => form.Visible && form.Controls["resLabel1"].Font.Bold));
        Assert.Equal("Status A", Text(form, "resLabel1"));

        form.SetTextB(new string('w', 80));
        form.SetBackColor(Color.Pink);
        Assert.Equal(new string('w', 80), Text(form, "resLabel2"));
        // An 80-character text B widens the form past 234 px, while the dismiss control stays 9 px
        // in from the new right edge.
        Assert.True(form.Width > 234);
        Assert.Equal(form.Width - 9, Ui.Run(() => form.Controls["resDismiss1"].Right));
        Assert.Equal(Color.Pink, Ui.Run(() => form.BackColor));

        // A show time of 2 s lets the popup dispose itself well within WaitFor's limit.
        Assert.True(Ui.WaitFor(() => form.IsDisposed));
    }

    [Fact]
    public void ImagePopupLoadsAUrlAndPushesThoseAboveUp()
    {
        string png = Path.Combine(Path.GetTempPath(), "popup-image.png");
        new Bitmap(160, 120).Save(png, ImageFormat.Png);
        ImagePopupForm image = FPopupManager.ShowImageForm("Loading image", new PopupConfig());
        StatusPopupForm above = Status("Above", new PopupConfig { PopupShowTime = 60 });
        int aboveBottom = above.Bottom;
        Ui.Run(() => { image.EnableAnimation(true); return 0; });
        // With animation on, the label cycles through states, and the wait catches the one with
        // three dots.
        Assert.True(Ui.WaitFor(() => Text(image, "resLabel1") == "Loading image..."));

        image.SetImageUrl(new Uri(png).AbsoluteUri);
        // A 160 by 120 image gives a form of 162 by 122, one pixel more on each side. The form
        // still ends on the right edge.
        Assert.True(Ui.WaitFor(() => image.Size == new Size(162, 122)));
        Assert.Equal(Area.Right, image.Right);
        Assert.Equal(new Point(128, 10), Ui.Run(() => image.Controls["resDismiss1"].Location));
        // The status popup stacked above is pushed up 76 px as the image form grows.
        Assert.Equal(aboveBottom - 76, above.Bottom);
        Gone(above);
        Gone(image);
    }

    /// <summary>
    /// Sets the image directly, so the form is at full size without waiting on a download.
    /// </summary>
    static ImagePopupForm Grown()
    {
        ImagePopupForm image = FPopupManager.ShowImageForm("Grown", new PopupConfig());
        image.SetImage(new Bitmap(160, 120));
        return image;
    }

    [Fact]
    public void PopupAboveAGrownImageComesDownOntoIt()
    {
        ImagePopupForm image = Grown();
        StatusPopupForm lower = Status("Lower", new PopupConfig { PopupShowTime = 60 });
        StatusPopupForm upper = Status("Upper", new PopupConfig { PopupShowTime = 60 });
        // The lower popup sits flush on the image's top. Once it goes, the upper one comes down to
        // take its place.
        Assert.Equal(image.Top, lower.Bottom);
        Gone(lower);
        Assert.True(Ui.WaitFor(() => upper.Bottom == image.Top));
        StatusPopupForm next = Status("Next", new PopupConfig { PopupShowTime = 60 });
        Assert.Equal(upper.Top, next.Bottom);
        Gone(next);
        Gone(upper);
        Gone(image);
    }

    [Fact]
    public void GrownImageSlidesDownWhenAPopupBelowGoes()
    {
        StatusPopupForm lower = Status("Lower", new PopupConfig { PopupShowTime = 60 });
        StatusPopupForm upper = Status("Upper", new PopupConfig { PopupShowTime = 60 });
        ImagePopupForm image = Grown();
        // A grown image shown above two popups overlaps the upper one by 2 px. When that popup
        // goes, the image slides down onto the lower one.
        Assert.Equal(upper.Top, image.Bottom - 2);
        Gone(upper);
        Assert.True(Ui.WaitFor(() => image.Bottom == lower.Top));
        Gone(image);
        Gone(lower);
    }

    /// <summary>
    /// Runs inside the second AppDomain through DoCallBack and hands the form back through domain
    /// data.
    /// </summary>
    public static void ShowFromSecondDomain()
    {
        StatusPopupForm form = FPopupManagerWrapper.ShowStatusForm("From the second domain", "b", new PopupConfig());
        form.SetTextB("set from the second domain");
        AppDomain.CurrentDomain.SetData("form", form);
    }

    [Fact]
    public void PopupAskedForInAnotherDomainShowsHere()
    {
        StatusPopupForm local = FPopupManagerWrapper.ShowStatusForm("Server", "b", new PopupConfig());
        AppDomain domain = AppDomain.CreateDomain("second", null, AppDomain.CurrentDomain.SetupInformation);
        domain.DoCallBack(ShowFromSecondDomain);
        var remote = (StatusPopupForm)domain.GetData("form");
        Assert.Equal("set from the second domain", Text(remote, "resLabel2"));
        // The form stacks on the local popup and outlives AppDomain.Unload, so it belongs to this
        // domain's manager.
        Assert.True(Ui.WaitFor(() => remote.Right == Area.Right));
        Assert.Equal(local.Top, remote.Bottom);
        AppDomain.Unload(domain);
        Gone(remote);
        Gone(local);
    }

    [Fact]
    public void ClickStopsTheHideTimer()
    {
        StatusPopupForm form = Status("Clicked", new PopupConfig { PopupShowTime = 1 });
        // Clicks 30 px right of and 15 px below the popup's top-left corner. The popup stays after
        // the 2 s sleep, although its show time is 1 s.
        Ui.Xdotool("mousemove " + (form.Left + 30) + " " + (form.Top + 15) + " click 1");
        Thread.Sleep(2000);
        Assert.True(form.IsShow);
        Gone(form);
    }

    [Fact]
    public void DontHideOnLockKeepsThePopupWhileLocked()
    {
        SessionMessage(7);
        Assert.True(FPopupManager.IsWorkstationLocked);
        StatusPopupForm kept = Status("Kept", new PopupConfig { PopupShowTime = 1, DontHideOnLock = true });
        StatusPopupForm hidden = Status("Hidden", new PopupConfig { PopupShowTime = 1 });
        // While locked, a popup without DontHideOnLock still hides after its time, and the kept
        // one outlasts it by at least another 500 ms.
        Assert.True(Ui.WaitFor(() => hidden.IsDisposed));
        Thread.Sleep(500);
        Assert.True(kept.IsShow);
        SessionMessage(8);
        Assert.False(FPopupManager.IsWorkstationLocked);
        Gone(kept);
    }

    [Fact]
    public void FailingUrlShowsTheFailText()
    {
        ImagePopupForm form = FPopupManager.ShowImageForm("Loading", new PopupConfig());
        // SetTexts supplies the failure texts. After the failed load, label 1 shows the first one
        // and label 2 names the missing file.
        form.SetTexts("Could not load", "all");
        form.SetImageUrl(new Uri(Path.Combine(Path.GetTempPath(), "no-such-image.png")).AbsoluteUri);
        Assert.True(Ui.WaitFor(() => Text(form, "resLabel1") == "Could not load"));
        Assert.Contains("no-such-image.png", Text(form, "resLabel2"));
        Gone(form);
    }

    [Fact]
    public void TransparencySetsTheOpacity()
    {
        StatusPopupForm plain = Status("Plain", new PopupConfig { BasePopupTransparency = 0.25 });
        StatusPopupForm animated = Status("Animated", new PopupConfig { BasePopupTransparency = 0.25, AnimatePopupTransparency = true });
        // A transparency of 0.25 gives an opacity of 1 − 0.25 = 0.75 once slid in, with or without
        // animation. The check is to two decimals.
        Assert.Equal(0.75, Ui.Run(() => plain.Opacity), 2);
        Assert.Equal(0.75, Ui.Run(() => animated.Opacity), 2);
        Gone(animated);
        Gone(plain);
    }
}

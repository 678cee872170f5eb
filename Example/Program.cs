using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Force.sharedPopups;
using Force.yarTemp.timeGraph;
using NetworkSharePlugin = Force.yarTemp.Plugins.networkSharePopup.ytPlugin;
using WinampPlugin = Force.yarTemp.Plugins.winampPopup.ytPlugin;

namespace Force.yarTemp.Example
{
    /// <summary>
    /// The loading program's part, and no more: it starts the plug-ins, shows their popups through
    /// the popup library and shows the temperature plug-in's string and chart.
    /// Arguments: the temperature file, then an image URL to show in a popup.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            FPopupManager.InitData();

            var mainForm = new Form { Text = "yarTemp example", ClientSize = new Size(360, 70) };
            var tempLabel = new Label { Dock = DockStyle.Top, Height = 40 };
            var chartButton = new Button { Dock = DockStyle.Bottom, Text = "Show the day's chart" };
            mainForm.Controls.Add(tempLabel);
            mainForm.Controls.Add(chartButton);

            var tempConfig = new Dictionary<string, string>();
            if (args.Length > 0)
                tempConfig["file"] = args[0];
            var networkShare = new NetworkSharePlugin();
            var winamp = new WinampPlugin();
            var temp = new FileTempPlugin();
            networkShare.Start(PopupRef, new Dictionary<string, string>());
            networkShare.SetHandle(mainForm);
            winamp.Start(PopupRef, new Dictionary<string, string>());
            winamp.SetHandle(mainForm);
            temp.Start(PopupRef, tempConfig);
            temp.SetHandle(mainForm);

            var tempTimer = new System.Windows.Forms.Timer { Interval = 3000 };
            tempTimer.Tick += (sender, e) => tempLabel.Text = temp.GetTempString();
            tempTimer.Start();
            chartButton.Click += (sender, e) =>
            {
                Image chart = temp.GetTempGraphImage();
                if (chart != null)
                    FPopupManagerWrapper.ShowImageForm(temp.GetShortName(), new PopupConfig()).SetImage(chart);
            };
            if (args.Length > 1)
                ThreadPool.QueueUserWorkItem(state => FPopupManagerWrapper.ShowImageForm(args[1], new PopupConfig()).SetImageUrl(args[1]));

            Application.Run(mainForm);

            tempTimer.Dispose();
            networkShare.Stop();
            winamp.Stop();
            temp.Stop();
        }

        /// <summary>
        /// Shows a plug-in's popup off the UI thread: the sender is {text, text, colour} from the
        /// network shares or {title, text} from Winamp.
        /// </summary>
        static void PopupRef(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var texts = sender as string[];
                if (texts != null)
                {
                    FPopupManagerWrapper.ShowStatusForm(texts[0], texts[1], new PopupConfig());
                    return;
                }
                var share = (object[])sender;
                FPopupManagerWrapper.ShowStatusForm((string)share[0], (string)share[1], new PopupConfig()).SetBackColor((Color)share[2]);
            });
        }
    }

    /// <summary>
    /// A temperature plug-in whose reader takes the number in the file named by the config's "file".
    /// </summary>
    class FileTempPlugin : BaseYtPlugin
    {
        public override ITempReader GetTempReader()
        {
            return new FileTempReader();
        }

        public override string GetShortName()
        {
            return "fileTemp";
        }
    }

    class FileTempReader : ITempReader
    {
        private string _fileName;

        public bool Init(Dictionary<string, string> config)
        {
            return config.TryGetValue("file", out _fileName) && File.Exists(_fileName);
        }

        public double GetTemp()
        {
            return double.Parse(File.ReadAllText(_fileName), CultureInfo.InvariantCulture);
        }

        public double? MaxValue
        {
            get { return null; }
        }

        public double? MinValue
        {
            get { return null; }
        }

        public void Dispose()
        {
        }
    }
}

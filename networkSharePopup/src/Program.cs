/*
 * Runs the plugin from a console with an empty config, printing each popup's label and file name
 * until Enter is pressed, then stops it.
 */
using System;
using System.Collections.Generic;

namespace Force.yarTemp.Plugins.networkSharePopup
{
    class Program
    {
        static void Main(string[] args)
        {
            var p = new ytPlugin();
            p.Start(PopupRef, new Dictionary<string, string>());
            // SetHandle is what starts share monitoring, so no popups arrive before this call.
            p.SetHandle(null);
            Console.ReadLine();
            p.Stop();
        }

        private static void PopupRef(object sender, EventArgs e)
        {
            // The plugin passes popup data as an object array in sender, not in EventArgs.
            var popup = sender as object[];
            Console.WriteLine(string.Join(" ", popup[0] as string, popup[1] as string));
        }
    }
}

/*
 * Console host that starts the plugin with a callback printing each popup's strings on one line,
 * runs until Enter is pressed, then stops it.
 */
using System;
using System.Collections.Generic;

namespace Force.yarTemp.Plugins.winampPopup
{
    class Program
    {
        static void Main(string[] args)
        {
            ytPlugin obj = new ytPlugin();
            obj.Start(PopupRef, new Dictionary<string, string>());

            Console.ReadLine();

            obj.Stop();
        }

        private static void PopupRef(object sender, EventArgs e)
        {
            string[] messages = sender as string[];
            Console.WriteLine(String.Join(" ", messages));
        }
    }
}

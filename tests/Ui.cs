using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>Drives forms as a user would: pumps their events and answers message boxes.</summary>
    static class Ui
    {
        private static readonly FieldInfo messageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Runs action, then pumps events until done holds (at most 30 s), closing every message
        /// box that opens meanwhile; returns their texts.
        /// </summary>
        public static List<string> Run(Action action, Func<bool> done)
        {
            List<string> texts = new List<string>();
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
            closer.Interval = 100;
            closer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToList())
                {
                    texts.Add((string)messageText.GetValue(box));
                    box.Close();
                }
            };
            closer.Start();
            action();
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            closer.Stop();
            return texts;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Closes every open form but the one kept.</summary>
        public static void CloseAllBut(Form kept)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != kept).ToList()) form.Close();
        }

        public static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }
    }
}

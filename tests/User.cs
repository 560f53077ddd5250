using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Plays the user while an action runs: each window that the action opens (a form, a message box)
    /// is handed once to the answer, on the UI thread, as soon as it shows.
    /// </summary>
    public static class User
    {
        public static List<Form> Answers(Action action, Action<Form> answer)
        {
            var seen = new List<Form>();
            var timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !seen.Contains(f)).ToList())
                {
                    seen.Add(form);
                    answer(form);
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return seen;
        }

        /// <summary>Clicks the first button of each window, as OK on a message box.</summary>
        public static List<Form> ClicksOK(Action action)
        {
            return Answers(action, form => form.Controls.OfType<Button>().First().PerformClick());
        }
    }
}

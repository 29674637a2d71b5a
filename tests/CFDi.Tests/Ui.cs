using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CFDi.Tests
{
    /// <summary>
    /// Runs a job that opens windows and answers them as the person at the till would: a timer on
    /// the test's thread accepts each preview and presses the first button of each message box,
    /// keeping its text.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        private static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        private readonly Timer timer = new Timer { Interval = 150 };
        private readonly HashSet<Form> seen = new HashSet<Form>();

        /// <summary>Texts of the message boxes shown, in order.</summary>
        internal readonly List<string> Messages = new List<string>();

        /// <summary>What is done with each other form: its Aceptar button is pressed unless said otherwise.</summary>
        internal Action<Form> Answer = form => Press(form, "btnAceptar");

        /// <summary>Forms other than message boxes that were shown.</summary>
        internal readonly List<Form> Forms = new List<Form>();

        // The windows a job opens install WinForms' SynchronizationContext on the thread. Under Mono
        // a later synchronous WCF call may post its reply to it and wait for itself: Dispose puts
        // back the context the thread had.
        private readonly System.Threading.SynchronizationContext context = System.Threading.SynchronizationContext.Current;

        internal Ui()
        {
            timer.Tick += (s, e) => Close();
            timer.Start();
        }

        private void Close()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || !seen.Add(form))
                    continue;
                if (form.GetType() == MessageText.DeclaringType)
                {
                    Messages.Add((string)MessageText.GetValue(form));
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                }
                else
                {
                    Forms.Add(form);
                    // Answered from the message loop, not from this tick: the answer may open a
                    // message box of its own, which the next ticks must close.
                    Form answered = form;
                    form.BeginInvoke(new Action(() => Answer(answered)));
                }
            }
        }

        internal static void Press(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true).Single()).PerformClick();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}

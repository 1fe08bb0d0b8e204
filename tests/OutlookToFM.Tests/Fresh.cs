/*
 * Helpers that isolate each test and drive Windows Forms without a user. Folder gives a test a new
 * temp folder and points TEMP and USERPROFILE at it. It also deletes the two registry keys that
 * hold the trial, so the next Settings starts a new trial. Click fires a control's Click handlers.
 * Dialogs runs an action while a timer closes every modal window it opens and records their texts.
 * Parallel runs are turned off because environment variables, HKCU keys and the clipboard are
 * shared by the whole process or user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OutlookToFM.Tests
{
    /// <summary>Gives each test its own TEMP and USERPROFILE, and a trial that has not begun.</summary>
    static class Fresh
    {
        /// <summary>
        /// The two keys under HKEY_CURRENT_USER where Settings keeps the trial state; SettingsTests
        /// checks that both hold the same Type value.
        /// </summary>
        public const string TrialKey1 = @"Software\Microsoft\Office\Outlook\OExeEnums";
        public const string TrialKey2 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\NetLogonO";

        public static string Folder()
        {
            // The "N" format gives 32 hex digits without dashes, so every call makes a new folder.
            string folder = Path.Combine(Path.GetTempPath(), "o2fm-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // These change only this process's environment; the code under test then writes its
            // settings and logs into the folder, as HelperTests checks.
            Environment.SetEnvironmentVariable("TEMP", folder);
            Environment.SetEnvironmentVariable("USERPROFILE", folder);
            // With throwOnMissingSubKey false, a key that does not exist yet is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(TrialKey1, false);
            Registry.CurrentUser.DeleteSubKeyTree(TrialKey2, false);
            return folder;
        }

        public static void Click(Control control)
        {
            // Calls the protected OnClick by reflection. This raises Click directly, skipping
            // Button.PerformClick's check that the control can be selected, a check that fails on
            // forms never shown.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>Runs action, answers and closes each modal window it opens, and returns their texts.</summary>
        public static List<string> Dialogs(Action action, Action<Form> answer = null)
        {
            List<string> shown = new List<string>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Copied to a list first, because closing a form changes OpenForms during the
                // loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    // A form with a private msgbox_text field reports that text; any other form
                    // reports its title.
                    shown.Add(message != null ? (string)message.GetValue(form) : form.Text);
                    // The answer runs before Close, so it can fill in fields and press the
                    // dialog's accept button.
                    if (answer != null)
                        answer(form);
                    form.Close();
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
            return shown;
        }
    }
}

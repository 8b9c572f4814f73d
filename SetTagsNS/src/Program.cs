/*
 * Starts the application and chooses which form to run: the SetTags form, or PictureView in
 * Caption Pro mode. Main logs, attaches to the parent's console and opens the FindAlike registry
 * key. It then either asks the user through a relabelled Yes/No box, when SelectProgram is "True",
 * or chooses by the name of the startup directory. OpenSetTags and RunCaptionPro set
 * Common.bCaptionPro before building their form and start it with Application.Run, which blocks
 * until the form closes.
 */
using System;
using System.Windows.Forms;
using Global;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SetTagsNS
{
    static class Program
    {
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);
        /// <summary>
        /// Passing -1 to AttachConsole attaches to the console of the launching process, so
        /// Console.Write output, such as IsDate2's, appears in that terminal.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// These keys are shared with OpenSetTags, which reuses the SoftwareKey opened in Main.
        /// </summary>
        static RegistryKey SoftwareKey = null;
        static RegistryKey AppNameKey = null;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Common.LogMessageToFile("Start");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Common.CallingProgram = "SetTags";


                // kernel32 exists only on Windows; elsewhere the console is already the parent's.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) AttachConsole(ATTACH_PARENT_PROCESS);
                Common.CallingArgs = args;
                // An upper bound of -1 means an empty array. Without arguments, Software is opened
                // writable and FindAlike is created if missing. With arguments, both keys are
                // opened read-only, so FindAlike must already exist for the SelectProgram read
                // below.
                if (args == null || args.GetUpperBound(0) == -1)
                {
                    Common.LogMessageToFile("No Calling Args present");
                    SoftwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
                    AppNameKey = SoftwareKey.CreateSubKey("FindAlike");
                }
                else
                {
                    Common.LogMessageToFile("Calling Args present");
                    SoftwareKey = Registry.CurrentUser.OpenSubKey("Software", false);
                    AppNameKey = SoftwareKey.OpenSubKey("FindAlike", false);
                    Common.LogMessageToFile("Read Registry Keys");
                }



                DateTime oDate = DateTime.Now;
                oDate = oDate.AddDays(30d);
                string sNDate;
                sNDate = oDate.ToString(CultureInfo.CreateSpecificCulture("en-GB"));

                //this will be executable dir
                string sThisProg = Application.StartupPath;


                // Only the exact string "True" turns on the choice prompt.
                if (Common.NullToEmpty(AppNameKey.GetValue("SelectProgram")) == "True")

                {

                    System.Windows.Forms.MessageBoxManager.Unregister();

                    // The Yes and No captions are set to the program names, so Yes means SetTags
                    // and No means Caption Pro.
                    if (System.Windows.Forms.MessageBoxManager.Yes != "SetTags")
                    {
                        System.Windows.Forms.MessageBoxManager.Yes = "SetTags";
                        System.Windows.Forms.MessageBoxManager.No = "Caption Pro";
                    }
                    System.Windows.Forms.MessageBoxManager.Register();

                    String header = "Select Program to run";
                    String messageBoxText = "Run SetTags or Caption Pro?";

                    DialogResult result;
                    // Button1, the default, is Yes, so pressing Enter picks SetTags.
                    result = MessageBox.Show(messageBoxText, header, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                    // No runs Caption Pro and returns without reaching the Exit below. Yes runs
                    // SetTags until its form closes, then breaks out to the Unregister and Exit
                    // after the switch.
                    switch (result)
                    {
                        case System.Windows.Forms.DialogResult.No:
                            System.Windows.Forms.MessageBoxManager.Unregister();
                            RunCaptionPro(args);
                            return;
                        case System.Windows.Forms.DialogResult.Yes:
                            System.Windows.Forms.MessageBoxManager.Unregister();
                            OpenSetTags(args);
                            break;
                    }
                    System.Windows.Forms.MessageBoxManager.Unregister();
                    Application.Exit();


                }
                else
                {
                    // The startup directory's name decides the program: a path ending in
                    // ...\SetTags runs SetTags, and any other path runs Caption Pro.
                    if (sThisProg.EndsWith("SetTags"))
                    {
                        OpenSetTags(args);
                    }
                    else
                    {
                        RunCaptionPro(args);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches Main, including one during form setup, ends startup
                // with an error message.
                Common.ShowUserError(ex.Message, "");
            }
        }

        /// <summary>
        /// Shows the WhatDoYouWantToDo dialog modally before anything else, and its choice in
        /// Common.SetTagsAction can end the program.
        /// </summary>
        public static void OpenSetTags(string[] args)
        {
            Form FrmWhat = new WhatDoYouWantToDo();
            FrmWhat.ShowDialog();
            // Action 5 ends the program before the splash screen or the registry are touched.
            if (Common.SetTagsAction == 5) 
            {
                Application.Exit();
                return;
            }
            if (args != null)
            {
                // A single argument is treated as a newline-separated list. For example, one
                // argument "a.jpg\r\nb.jpg" becomes two entries on Windows.
                if (args.GetUpperBound(0) == 0)
                {
                    args = Regex.Split(args[0], Environment.NewLine);
                }
            }

            Common.bCaptionPro = false;
            SplashScreen.SplashScreen.ShowSplashScreen();

            SplashScreen.SplashScreen.SetStatus("Loading SetTags..");
            // Reopens AppNameKey, this time on the SetTags key, writable, so ExeDir can be
            // written.
            AppNameKey = SoftwareKey.OpenSubKey("SetTags", true);
            if (AppNameKey == null)
            {
                // SoftwareKey is read-only when the program starts with arguments.
                AppNameKey = Registry.CurrentUser.CreateSubKey(@"Software\SetTags");
                AppNameKey = SoftwareKey.OpenSubKey("SetTags", true);
            }

            //this will be executable dir
            string sThisProg = Application.StartupPath;
            // Records the executable's directory under SetTags as ExeDir.
            AppNameKey.SetValue("ExeDir", sThisProg);

            Application.Run(new SetTags(args));
        }

        /// <summary>
        /// Tries each listed format with every culture on the system and writes each culture's
        /// display name to the console, marking the cultures that fail to parse.
        /// </summary>
        public static bool IsDate2(string strDate)
        {
            String[] format = new string[] {
            "MM/dd/yyyy hh:mm:ss",
            "MM/dd/yyyy hh:mm:ss tt",
            "M/d/yyyy h:mm:ss tt",
            "dd/MM/yyyy HH:mm:ss",
            "dd/MM/yyyy HH:mm:ss tt",
            "d/M/yyyy H:mm:ss tt",
            "d/M/yyyy H:mm:ss",
            "dd/MM/yyyy hh:mm:ss",
            "dd/MM/yyyy hh:mm:ss tt",
            "d/M/yyyy h:mm:ss tt",
            "d/M/yyyy h:mm:ss"
            };
            foreach (CultureInfo ci in System.Globalization.CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                DateTime dt;



                // ParseExact with a format array throws FormatException when no format matches;
                // this is caught and reported as " Bad Date".
                Console.Write(ci.DisplayName);
                try
                {

                    dt = DateTime.ParseExact(strDate, format, ci, DateTimeStyles.None);

                }
                catch
                {
                    Console.Write(" Bad Date");
                }
                Console.Write("\r\n");
            }
            // Returns true whatever the parse results; the outcome appears only in the console
            // output.
            return true;
        }

        /// <summary>
        /// Starts PictureView in Caption Pro mode unless more than one SetTags process is running.
        /// It uses Common.SoftwareKey, not this class's SoftwareKey.
        /// </summary>
        private static void RunCaptionPro(string[] args)
        {
            if (Common.ProcessesRunning("SetTags") > 1)
            {
                RegistryKey AppNameKey = Common.SoftwareKey.CreateSubKey("CaptionPro");
                // The null check prevents calling ToString on a missing value; only the stored
                // string "True" shows the notice.
                if (AppNameKey.GetValue("NotifyMultipleCopies") != null)
                {
                    if (AppNameKey.GetValue("NotifyMultipleCopies").ToString() == "True")
                    {
                        MessageBox.Show("Another copy of CaptionPro (SetTags.exe) is running. This instance will be closed.");
                    }
                }

                // Exits without calling Application.Run, so no form is shown.
                Application.Exit();
            }
            else
            {
                Common.LogMessageToFile("Starting PictureView");
                Common.bCaptionPro = true;
                // CallingProgram reads "CaptionPro" only while the splash screen is shown, and is
                // restored before PictureView is built.
                string sCallingProgram = Common.CallingProgram;
                Common.CallingProgram = "CaptionPro";
                if (args == null || args.GetUpperBound(0) == -1)
                {
                    SplashScreen.SplashScreen.ShowSplashScreen();
                    SplashScreen.SplashScreen.SetStatus("Loading Caption Pro..");
                }
                Common.CallingProgram = sCallingProgram;
                Common.LogMessageToFile("Start Load  PictureView");
                PictureView frm = new PictureView(args);
                // Uses the same condition that showed the splash screen, so it is closed only if
                // it was opened.
                if (args == null || args.GetUpperBound(0) == -1) SplashScreen.SplashScreen.CloseForm();
                Common.LogMessageToFile("Starting PictureView - Splash Screen closed");
                Application.Run(frm);
            }
        }




    }
}

/*
 * Runs as a Windows service: starting reads intervals, loads global settings and creates folders,
 * then starts a thread that signs in a loop. Each pass fills cached profiles and smart cards in
 * Globals when empty, then loads each active profile's configuration and settings into Globals and
 * runs a SignProcess. Passes are sleepInterval apart, and stopping aborts the thread.
 */
using AlveTro.classes;
using AlveTro.utils;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using CyraLio.utils;

namespace ZENVIRENAutoSign_Service
{
    public class MainService : ServiceBase
    {

        /// <summary>
        /// Set in OnStart and aborted in OnStop; it stays null if OnStart throws before the thread
        /// is created.
        /// </summary>
        protected Thread thread = null;

        public int startInterval { get; set; }
        public int sleepInterval { get; set; }
        public string zenvirenAutoSign { get; set; }
        public int serviceInterval { get; set; }


        public MainService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                Logger.Log(Logger.LOG_LEVEL.Info, "Starting Service zenvirenAutoSignM Service", Logger.LOGGER_NAME.Service);
                Logger.Log(Logger.LOG_LEVEL.Info, "Loading Configurations Started", Logger.LOGGER_NAME.Service);

                // Settings hold seconds; multiplying by Constants.SECOND gives milliseconds for
                // Thread.Sleep, e.g. 30 becomes 30000. A missing or non-numeric key throws here,
                // and the start fails.
                startInterval = int.Parse(ConfigurationManager.AppSettings["startInterval"]) * Constants.SECOND;
                sleepInterval = int.Parse(ConfigurationManager.AppSettings["sleepInterval"]) * Constants.SECOND;
                zenvirenAutoSign = ConfigurationManager.AppSettings["zenvirenAutoSign"];

                // This is the default settings object; Sign later replaces it with each active
                // profile's settings in turn.
                Globals.Settings = SettingsUtil.LoadDefaultSettings();
                Globals.SchedgulerSettings = SettingsUtil.LoadSchedgulerSettings();

                SettingsUtil.CreateFolders(Globals.Settings);
                RegisteryUtils.AllowNetworkDrivesInFolderDialog();

                Logger.Log(Logger.LOG_LEVEL.Info, "Loading Configurations Ended", Logger.LOGGER_NAME.Service);

                Logger.Log(Logger.LOG_LEVEL.Info, "Creating Background Thread Started", Logger.LOGGER_NAME.Service);
                // The loop runs on its own thread so OnStart can return to the service control
                // manager while signing goes on.
                thread = new Thread(new ThreadStart(RunInBackground));
                Logger.Log(Logger.LOG_LEVEL.Info, "Creating Background Thread Ended", Logger.LOGGER_NAME.Service);

                Logger.Log(Logger.LOG_LEVEL.Info, "Starting service thread Started", Logger.LOGGER_NAME.Service);
                thread.Start();
                Logger.Log(Logger.LOG_LEVEL.Info, "Starting service thread Ended", Logger.LOGGER_NAME.Service);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Starting Service zenvirenAutoSignM Service,  See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
                // Rethrowing after logging makes the start fail, so the service does not run
                // without its settings or thread.
                throw;
            }
        }

        /// <summary>
        /// The inner catch keeps the loop alive after a failed pass; such a pass skips
        /// Thread.Sleep, and the next one starts at once.
        /// </summary>
        protected void RunInBackground()
        {
            try
            {
                while (true)
                {
                    try
                    {

                        Logger.Log(Logger.LOG_LEVEL.Info, "Running Background Thread Started", Logger.LOGGER_NAME.Service);

                        Sign();

                        Logger.Log(Logger.LOG_LEVEL.Info, "Running Background Thread Ended", Logger.LOGGER_NAME.Service);

                        Thread.Sleep(sleepInterval);

                    }
                    catch (Exception ex)
                    {
                        // When OnStop aborts the thread, the abort exception is logged here, then
                        // rethrown by the runtime at the end of this block and of the outer one,
                        // which ends the loop.
                        Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Running Background Thread, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Running Background Thread, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
            }
        }

        protected override void OnStop()
        {
            try
            {
                Logger.Log(Logger.LOG_LEVEL.Info, "Stopping Service and Background Thread of zenvirenAutoSign Started", Logger.LOGGER_NAME.Service);
                // Abort raises an exception inside RunInBackground, possibly mid-pass; any failure
                // here, such as thread still being null after a failed start, is logged and not
                // rethrown.
                thread.Abort();
                Logger.Log(Logger.LOG_LEVEL.Info, "Stopping Service and Background Thread of zenvirenAutoSign Ended", Logger.LOGGER_NAME.Service);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Stopping Background Thread, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
            }
        }

        /// <summary>
        /// Starts path with Arguments and reads its standard output asynchronously; when
        /// waitForExit is true the call blocks until the child process ends.
        /// </summary>
        public static bool OpenProcess(string path, string Arguments, bool waitForExit)
        {
            Process p = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.Arguments = Arguments;
            startInfo.FileName = path;
            p.StartInfo = startInfo;
            p.EnableRaisingEvents = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.Verb = "runas";
            p.Start();
            // The output is read as it comes, so a child that writes a lot never fills the pipe
            // while this call waits.
            p.BeginOutputReadLine();

            if (waitForExit)
                p.WaitForExit();

            // True whenever Start did not throw; a failure to start surfaces as an exception, not
            // as false.
            return true;
        }

        /// <summary>
        /// Runs one pass over the active profiles; the outer catch covers loading, and the inner
        /// one lets the remaining profiles still sign after one fails.
        /// </summary>
        private static void Sign()
        {
            try
            {
                // Profiles and cards are cached in Globals: they load only while empty, so later
                // passes reuse the first load.
                if (Globals.Profiles.Count == 0)
                    Globals.Profiles = SettingsUtil.GetProfiles();

                // The card lookup uses whatever Globals.Settings holds at that moment, which after
                // a full pass is the last profile's settings.
                if (Globals.Cards.Count == 0)
                    Globals.Cards = ZENVIRENPrinterUtils.GetSmartCards(Globals.Settings.SignSettings.SignAppPath);

                Globals.ActiveProfiles = SettingsUtil.GetActiveProfiles();

                // Globals.Config, Settings and SignProcess are overwritten for each entry, so only
                // the current profile's values are live while it signs.
                foreach (KeyValuePair<string,string> entry in Globals.ActiveProfiles)
                {
                    //get config by name
                    Globals.Config = SettingsUtil.GetConfiguration(entry.Value);

                    //load custom settings.
                    Globals.Settings = SettingsUtil.GetSettings(Globals.Config);

                    Globals.SignProcess = new SignProcess(Globals.Settings);

                    if (!Globals.SignProcess.IsEmpty())
                        try
                        {
                            Globals.SignProcess.Sign();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(Logger.LOG_LEVEL.Warn, "Failed to sign in the service,see error, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
                        }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LOG_LEVEL.Warn, "Failed to sign in the service,see error, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "ZENVIRENAutoSign_Service";
        }

        /// <summary>
        /// Disposes the designer container before the ServiceBase cleanup; InitializeComponent
        /// creates components, so the null check matters only if that has not run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}

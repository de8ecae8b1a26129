/*
 * Provides the core's macOS device services: modal alerts for messages and errors, the location
 * and connections of the SQLite data file, and a plain-text log file. By default the data file and
 * log both sit in the local application data folder. CreateNewDataFile or OpenDataFile must run
 * before GetDataFileConnection, since they set the path every later connection uses;
 * ClearDataFileNameSetting resets that path to null.
 */
using Foundation;
using AppKit;
using SQLite;
using System;
using System.IO;
using System.Text;
using Xamarin.Forms;

namespace Pursuit.macOS
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Pursuit.Core;
    using Pursuit.XamForms;
    using Pursuit.XamForms.Helpers;

    /// <summary>
    /// Implementation of IDeviceAdapter for macOS
    /// </summary>
    public class DeviceAdapter : IDeviceAdapter
    {
        /// <summary>
        /// Used for NotifyUser
        /// </summary>
        private const double LONG_DELAY = 3.5;  // seconds

        private const double SHORT_DELAY = 0.75;

        private string _logFile;


        public void FlashMessageLong(string message)
        {
            FlashMessage(message, LONG_DELAY);
        }

        public void FlashMessageShort(string message)
        {
            FlashMessage(message, SHORT_DELAY);
        }

        /// <summary>
        /// Runs an informational NSAlert modally, so the call returns only after the user dismisses
        /// it.
        /// </summary>
        private void FlashMessage(string message, double seconds)
        {
            new NSAlert() { AlertStyle = NSAlertStyle.Informational, MessageText = message }.RunModal();
        }

        public string OpenDataFilePathName { get; private set; } = null;


        /// <summary>
        /// Returns the application data folder
        /// </summary>
        public string DataFilePath
        {
            get
            {
                return GetApplicationDataPath();
            }
        }

        public string DataFileName
        {
            get
            {
                return AppCore.ProductSlug + "_db.db";
            }
        }

        /// <summary>
        /// Returns the local application data folder.
        /// </summary>
        /// <returns></returns>
        public string GetApplicationDataPath()
        {
            // SpecialFolderOption.Create makes the folder if it does not exist yet.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        }


        /// <summary>
        /// Creates new data file at data file path name and opens a connection to it.
        /// </summary>
        public void CreateNewDataFile()
        {
            // The Create flag makes the file if it is absent. The connection is opened and closed
            // only to do that, and the path is recorded only after that step succeeds.
            var pathName = Path.Combine(this.DataFilePath, this.DataFileName);
            
            // Open new
            var conn = new SQLiteConnection(pathName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
            conn.Close();

            this.OpenDataFilePathName = pathName;
        }

        /// <summary>
        /// DOC: When loading from a backup the file is copied, then called with hard coded database name - no need customise data file names here
        /// </summary>
        /// <param name="dataFilePath"></param>
        /// <param name="dataFileName"></param>
        public void OpenDataFile(string dataFilePath = null, string dataFileName = null)
        {
            // Null arguments fall back to the default folder and file name. Without the Create
            // flag, opening a missing file throws and OpenDataFilePathName keeps its previous
            // value.
            var pathName = Path.Combine(dataFilePath ?? this.DataFilePath, dataFileName ?? this.DataFileName);

            var conn = new SQLiteConnection(pathName, SQLiteOpenFlags.ReadWrite, true);
            conn.Close();

            this.OpenDataFilePathName = pathName;
        }

        public SQLiteConnection GetDataFileConnection()
        {
            // Each call returns a new connection that the caller must close. The path is null
            // until a file is created or opened, and again after ClearDataFileNameSetting.
            return new SQLiteConnection(this.OpenDataFilePathName, true);
        }

        public void ClearDataFileNameSetting()
        {
            this.OpenDataFilePathName = null;
        }


        #region logging:

        public string LogFile
        {
            get
            {
                // Built lazily in the application data folder from AppClient's slug; assigning
                // null brings back that default on the next read.
                if (_logFile == null)
                {
                    _logFile = Path.Combine(GetApplicationDataPath(), AppClient.ProductSlug + ".log");
                }
                return _logFile;
            }
            set { _logFile = value; }
        }

        public string GetLog()
        {
            // Returns null, not an empty string, when no log has been written yet.
            if (!File.Exists(LogFile))
                return null;
            return File.ReadAllText(LogFile);
        }

        public void ClearLog()
        {
            if (File.Exists(LogFile))
            {
                File.Delete(LogFile);
            }
        }

        public void WriteLog(string msg)
        {
            var folder = Path.GetDirectoryName(LogFile);
            // The folder is created first because LogFile may have been set to a folder that does
            // not exist.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            File.AppendAllText(LogFile, msg, Encoding.UTF8);
        }

        public void HandleException(Exception ex, string errorMessage)
        {
            // Posted to the main thread because AppKit UI must run there; Device here is
            // Xamarin.Forms Device, not this adapter.
            Device.BeginInvokeOnMainThread(() =>
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = "Exception: " + errorMessage,
                    InformativeText = ex.Message + Environment.NewLine + "Please see Help -> Show Error Log for more details"
                };
                alert.RunModal();
            });

        }

        #endregion
    }

}

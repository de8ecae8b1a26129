using System;
using SQLite;

namespace Pursuit.Core
{
    /// <summary>
    /// The core's per-platform services: user messages, data file location and connection,
    /// exception handling and the log.
    /// </summary>
    public interface IDeviceAdapter
    {
        void FlashMessageLong(string message);
        void FlashMessageShort(string message);

        // Data File Management Functions
        string DataFilePath { get; }
        string DataFileName { get; }
        string OpenDataFilePathName { get; }

        // Returns the path to the data files, eg 
        // Windows Store App: Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        string GetApplicationDataPath();

        // Creates a file with the Default Data File Name and returns the full file path
        void CreateNewDataFile();

        // Opens an existing data file
        void OpenDataFile(string filePath = null, string fileName = null);

        /// <summary>
        /// Clears the stored data file name.
        /// </summary>
        void ClearDataFileNameSetting();

        // Get a SQLiteConnection for this app
        SQLiteConnection GetDataFileConnection();

        // Handle an unhandled exception
        void HandleException(Exception ex, string errorMessage);

        // Log Functions
        void WriteLog(string msg);
        string GetLog();
        void ClearLog();
    }
}

/*
 * Receives Unity log messages through a callback registered in Awake and routes them up to three
 * ways. Errors and exceptions go to the statistics reporter once it is initialized. In debug or
 * cheat builds each message is also appended with a timestamp to log.txt and shown in the debug
 * console in a color chosen by its type. The writer is static and opened only while it is null,
 * and OnDestroy closes it and clears it so a later Awake can open it again.
 */
using System;
using UnityEngine;
using System.IO;
using Common;

public class ExceptionHandler : MonoBehaviour
{
    /// <summary>
    /// Shared by all handlers, so a second handler waking in a debug build appends to the same file
    /// instead of opening another.
    /// </summary>
    static StreamWriter _writer;
    bool _saveLogToFile;

    void Awake()
    {
        _saveLogToFile = SingletonMonoBehaviour<BuildVersions>.Instance.IsCheatsEnabled || SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug;
        if (_saveLogToFile)
        {
            if (_writer == null)
            {
                // With AutoFlush each message reaches the file as soon as it is written.
                _writer = File.AppendText("log.txt");
                _writer.AutoFlush = true;
                _writer.Write("\n\n=============== Game started ================\n\n");
            }
        }
        DontDestroyOnLoad(gameObject);
        Application.RegisterLogCallback(HandleException);
    }

    void HandleException(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            if (Common.Statistic.FlurryReporter.Initialized)
            {
                Common.Statistic.FlurryReporter.LogError(condition, stackTrace, type.ToString());
            }
        }
        
        if (_saveLogToFile)
        {
            if (_writer != null)
            {
                string format = "\n{0} {1}\n{2}\n{3}";
                string message = string.Format(format, DateTime.Now, type, condition, stackTrace);
                _writer.Write(message);
            }
        }

        if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug || SingletonMonoBehaviour<BuildVersions>.Instance.IsCheatsEnabled)
        {
            string message = string.Format("{0}.\n{1}", condition, stackTrace);
            var color = Color.white;
            // Assert is shown red like errors; any other type keeps the white default.
            switch (type)
            {
                case LogType.Error:
                case LogType.Exception:
                case LogType.Assert:
                    color = Color.red;
                    break;
                case LogType.Warning:
                    color = Color.yellow;
                    break;
                case LogType.Log:
                    color = Color.green;
                    break;
            }
            DebugConsole.Log(message, color);
        }
    }

    void OnDestroy()
    {
        if (_saveLogToFile)
        {
            if (_writer != null)
            {
                _writer.Close();
                _writer = null;
            }
        }
    }
}

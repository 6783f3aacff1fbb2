// Stand-in for WFICALib, the ICA Client Object interop library that the ICA client installs on
// Windows. The client is a host program that cannot be had here, so this is a plain stand-in with
// only the members that the program calls. It opens no connection: Connect turns the loaded ICA
// file into one session, named after the launched application, that lives until Logoff or
// Disconnect; the enumeration, address and counters report that session.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace WFICALib
{
    public enum ICASessionCounter
    {
        SessionAverageLatency,
        SessionIncomingBytes,
        SessionOutgoingBytes,
        SessionIncomingFrames,
        SessionOutgoingFrames
    }

    public enum ICASessionString
    {
        sessStrIPAddress
    }

    public enum OutputMode
    {
        OutputModeNormal
    }

    public interface ICAClient
    {
        OutputMode OutputMode { get; set; }
        string Version { get; }
        ICASession Session { get; }
        void LoadIcaFile(string icaFile);
        void Connect();
        bool IsConnected();
        void Logoff();
        void Disconnect();
        int EnumerateCCMSessions();
        int GetEnumNameCount(int enumHandle);
        string GetEnumNameByIndex(int enumHandle, int index);
        int CloseEnumHandle(int enumHandle);
        void StartMonitoringCCMSession(string sessionName, bool monitorChanges);
        void StopMonitoringCCMSession(string sessionName);
        string GetSessionString(ICASessionString item);
        int GetSessionCounter(ICASessionCounter counter);
        int GetLastError();
        string GetErrorMessage(int errorCode);
    }

    public class ICASession
    {
        readonly ICAKeyboard _keyboard = new ICAKeyboard();

        public ICAKeyboard Keyboard
        {
            get { return _keyboard; }
        }
    }

    public class ICAKeyboard
    {
        internal int KeysSent;

        public void SendKeyDown(int keyCode)
        {
            KeysSent++;
        }

        public void SendKeyUp(int keyCode)
        {
            KeysSent++;
        }
    }

    public class ICAClientClass : ICAClient
    {
        const int ErrorNone = 0;
        const int ErrorNoIcaFile = 1;

        readonly Dictionary<string, string> _icaValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> _sessions = new List<string>();
        readonly Dictionary<int, List<string>> _enumerations = new Dictionary<int, List<string>>();
        readonly ICASession _session = new ICASession();
        int _lastEnumHandle;
        int _lastError = ErrorNone;

        public OutputMode OutputMode { get; set; }

        public string Version
        {
            get { return FileVersionInfo.GetVersionInfo(typeof(ICAClientClass).Assembly.Location).FileVersion; }
        }

        public ICASession Session
        {
            get { return _session; }
        }

        /// <summary>
        /// Reads the file's key=value lines; section headers and other lines are skipped, and the
        /// first of two equal keys wins.
        /// </summary>
        public void LoadIcaFile(string icaFile)
        {
            _icaValues.Clear();
            foreach (string line in File.ReadAllLines(icaFile))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && !line.StartsWith("["))
                {
                    string key = line.Substring(0, separator).Trim();
                    if (!_icaValues.ContainsKey(key))
                        _icaValues.Add(key, line.Substring(separator + 1).Trim());
                }
            }
        }

        /// <summary>
        /// Opens one session named after the file's Title, else its InitialProgram without the
        /// leading '#'. Without a loaded Address nothing opens and GetLastError says why.
        /// </summary>
        public void Connect()
        {
            if (string.IsNullOrEmpty(IcaValue("Address")))
            {
                _lastError = ErrorNoIcaFile;
                return;
            }
            string name = IcaValue("Title");
            if (string.IsNullOrEmpty(name))
                name = IcaValue("InitialProgram").TrimStart('#');
            _sessions.Add(name);
            _lastError = ErrorNone;
        }

        public bool IsConnected()
        {
            return _sessions.Count > 0;
        }

        public void Logoff()
        {
            _sessions.Clear();
        }

        public void Disconnect()
        {
            _sessions.Clear();
        }

        public int EnumerateCCMSessions()
        {
            _lastEnumHandle++;
            _enumerations[_lastEnumHandle] = new List<string>(_sessions);
            return _lastEnumHandle;
        }

        public int GetEnumNameCount(int enumHandle)
        {
            List<string> names;
            return _enumerations.TryGetValue(enumHandle, out names) ? names.Count : 0;
        }

        public string GetEnumNameByIndex(int enumHandle, int index)
        {
            List<string> names;
            if (_enumerations.TryGetValue(enumHandle, out names) && index >= 0 && index < names.Count)
                return names[index];
            return string.Empty;
        }

        public int CloseEnumHandle(int enumHandle)
        {
            return _enumerations.Remove(enumHandle) ? 0 : 1;
        }

        /// <summary>
        /// This stand-in raises no session events, so there is nothing to start or stop; an
        /// unknown name is ignored as a known one is.
        /// </summary>
        public void StartMonitoringCCMSession(string sessionName, bool monitorChanges)
        {
        }

        public void StopMonitoringCCMSession(string sessionName)
        {
        }

        /// <summary>
        /// The server address is the loaded file's Address while a session is open, else empty.
        /// </summary>
        public string GetSessionString(ICASessionString item)
        {
            return IsConnected() ? IcaValue("Address") : string.Empty;
        }

        /// <summary>
        /// Only the key presses sent through Session.Keyboard are counted, as outgoing frames; no
        /// other traffic happens here, so the other counters are 0.
        /// </summary>
        public int GetSessionCounter(ICASessionCounter counter)
        {
            return counter == ICASessionCounter.SessionOutgoingFrames ? _session.Keyboard.KeysSent : 0;
        }

        public int GetLastError()
        {
            return _lastError;
        }

        public string GetErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case ErrorNone:
                    return "No error";
                case ErrorNoIcaFile:
                    return "No ICA file with an Address has been loaded";
                default:
                    return "Unknown error " + errorCode;
            }
        }

        string IcaValue(string key)
        {
            string value;
            return _icaValues.TryGetValue(key, out value) ? value : string.Empty;
        }
    }
}

using System;
using System.Globalization;
using System.Threading;

namespace App.Messaging
{
    /// <summary>
    /// The root of the protocol, crypto and parser components: the lock they share with their
    /// owner, the pending error, the charset and mode, configuration through Config("Name=Value"),
    /// the error and status events, and the common byte constants.
    /// </summary>
    /// <remarks>
    /// The components override the configuration, error and dispose hooks under several names.
    /// Each name is declared here; the default of one name passes the call on to the next, and the
    /// last does the root's own work. So the override of any one name is reached through Config,
    /// CC and Dispose, and a component that passes on to its base ends at the root.
    /// </remarks>
    internal class AuthenticatorSettings : IDisposable
    {
        public static readonly byte[] EmptyBytes = new byte[0];
        public static readonly byte[] CarriageReturn = new byte[] { 13 };
        public static readonly byte[] l = new byte[] { 10 };
        public static readonly byte[] LineFeed = new byte[] { 10 };
        public static readonly byte[] CrLf = new byte[] { 13, 10 };
        /// <summary>A blank line: the end of a header block.</summary>
        public static readonly byte[] HeaderSeparator = new byte[] { 13, 10, 13, 10 };

        /// <summary>The code of an internal error.</summary>
        public static readonly int b = CodedException.DefaultErrorCode;

        /// <summary>Whether the platform's own security API (Windows) is there.</summary>
        public static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool UsePlatformProvider;

        private static bool fipsMode;

        /// <summary>FIPS compliant mode: algorithms that are not FIPS approved are refused.</summary>
        public static bool FipsMode
        {
            get { return fipsMode; }
        }

        public static bool FipsCompliant
        {
            get { return fipsMode; }
        }

        public static bool UseFipsApi
        {
            get { return fipsMode; }
        }

        public static bool UseFipsCompliantApi
        {
            get { return fipsMode; }
        }

        /// <summary>Bind failures on automatic ports are reported, never ignored.</summary>
        public static bool IgnoreBindFailures()
        {
            return false;
        }

        public static string ToInvariantString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        internal object a;
        protected internal CodedException pendingError;
        protected internal bool disposed;
        protected internal string charset = "UTF-8";
        private int mode;
        private bool internalSecurityApi;
        private bool guiAvailable;
        private object context;

        internal AuthenticatorSettings(object owner)
        {
            this.a = owner ?? new object();
        }

        // ---- the shared lock ----

        public object SyncRoot
        {
            get { return this.a; }
        }

        public object Owner
        {
            get { return this.a; }
        }

        protected internal object syncRoot
        {
            get { return this.a; }
        }

        public void SetContext(object value)
        {
            this.context = value;
        }

        // ---- the pending error ----

        public CodedException o
        {
            get { return this.pendingError; }
            set { this.pendingError = value; }
        }

        public CodedException LastError
        {
            get { return this.pendingError; }
        }

        public CodedException InnerHandler
        {
            get { return this.pendingError; }
        }

        protected internal CodedException lastError
        {
            get { return this.pendingError; }
        }

        public void y(CodedException error)
        {
            this.pendingError = error;
        }

        public void SetPendingError(CodedException error)
        {
            this.pendingError = error;
        }

        public void SetLastError(CodedException error)
        {
            this.pendingError = error;
        }

        public void y()
        {
            this.pendingError = null;
        }

        public CodedException IsFinished()
        {
            return this.pendingError;
        }

        /// <summary>Throws the pending error, if there is one, and clears it.</summary>
        public void CheckPendingError()
        {
            CodedException error = this.pendingError;
            if (error != null)
            {
                this.pendingError = null;
                throw error;
            }
        }

        public void CheckCancelled()
        {
            CheckPendingError();
        }

        // ---- waiting ----

        public void DoEvents()
        {
            Thread.Sleep(1);
        }

        public void GetLevel()
        {
            DoEvents();
        }

        public void Pause()
        {
            Thread.Sleep(10);
        }

        // ---- charset, mode, security API ----

        public string GetCharset()
        {
            return this.charset;
        }

        public void k(string value)
        {
            this.charset = value;
        }

        public int O()
        {
            return this.mode;
        }

        public virtual void XX(int value)
        {
            this.mode = value;
        }

        public bool w()
        {
            return this.internalSecurityApi;
        }

        public bool IsOaepEnabled()
        {
            return this.internalSecurityApi;
        }

        public bool IsInternalSecurityApi()
        {
            return this.internalSecurityApi;
        }

        public void SetInternalSecurityApi(bool value)
        {
            this.internalSecurityApi = value;
        }

        public virtual void SetGuiAvailable(bool value)
        {
            this.guiAvailable = value;
        }

        public virtual bool IsGuiAvailable()
        {
            return this.guiAvailable;
        }

        public string TranslateMessage(string message)
        {
            return message;
        }

        // ---- small text helpers ----

        public int g(string text)
        {
            return text == null ? 0 : text.Length;
        }

        public int B(string first, string second)
        {
            return string.CompareOrdinal(first, second);
        }

        // ---- configuration ----

        public string Config(string request)
        {
            return GetContentText(new ConfigRequest(request));
        }

        public string Configure(string request)
        {
            return Config(request);
        }

        public string L(string request)
        {
            return Config(request);
        }

        protected internal virtual string GetContentText(ConfigRequest request)
        {
            return ApplySetting(request);
        }

        protected internal virtual string ApplySetting(ConfigRequest request)
        {
            return GetProperty(request);
        }

        protected internal virtual string GetProperty(ConfigRequest request)
        {
            return GetParameter(request);
        }

        protected internal virtual string GetParameter(ConfigRequest request)
        {
            return ReadConfigValue(request);
        }

        protected internal virtual string ReadConfigValue(ConfigRequest request)
        {
            return ProcessOption(request);
        }

        protected internal virtual string ProcessOption(ConfigRequest request)
        {
            return GetConfigValue(request);
        }

        protected internal virtual string GetConfigValue(ConfigRequest request)
        {
            return ProcessProperty(request);
        }

        protected internal virtual string ProcessProperty(ConfigRequest request)
        {
            return GetConfigSetting(request);
        }

        protected internal virtual string GetConfigSetting(ConfigRequest request)
        {
            return AccessProperty(request);
        }

        protected internal virtual string AccessProperty(ConfigRequest request)
        {
            return HandleProperty(request);
        }

        protected internal virtual string HandleProperty(ConfigRequest request)
        {
            return ProcessSetting(request);
        }

        protected internal virtual string ProcessSetting(ConfigRequest request)
        {
            return GetPropertyValue(request);
        }

        protected internal virtual string GetPropertyValue(ConfigRequest request)
        {
            return GetStringProperty(request);
        }

        protected internal virtual string GetStringProperty(ConfigRequest request)
        {
            return HandleParameter(request);
        }

        protected internal virtual string HandleParameter(ConfigRequest request)
        {
            return ReadFeature(request);
        }

        /// <summary>The settings every component has; an unknown setting reads as empty and is not stored.</summary>
        protected internal virtual string ReadFeature(ConfigRequest request)
        {
            if (request.IsNamed("UseInternalSecurityAPI"))
            {
                if (request.IsRead())
                {
                    return this.internalSecurityApi.ToString();
                }
                this.internalSecurityApi = request.GetBool();
            }
            else if (request.IsNamed("UseFIPSCompliantAPI"))
            {
                if (request.IsRead())
                {
                    return fipsMode.ToString();
                }
                fipsMode = request.GetBool();
            }
            else if (request.IsNamed("CodePage"))
            {
                if (request.IsRead())
                {
                    return this.charset;
                }
                this.charset = request.GetRawValue();
            }
            return "";
        }

        // ---- events ----

        /// <summary>Reports an error of the component; the components forward it to their listener.</summary>
        public virtual void CC(int code, string message)
        {
            OnError(code, message);
        }

        public virtual void OnError(int code, string message)
        {
            ReportMessage(code, message);
        }

        public virtual void ReportMessage(int code, string message)
        {
            ReportError(code, message);
        }

        public virtual void ReportError(int code, string message)
        {
            RaiseError(code, message);
        }

        public virtual void RaiseError(int code, string message)
        {
            NotifyCode(code, message);
        }

        public virtual void NotifyCode(int code, string message)
        {
            ForwardWarning(code, message);
        }

        public virtual void ForwardWarning(int code, string message)
        {
            NotifyError(code, message);
        }

        public virtual void NotifyError(int code, string message)
        {
            NotifyMessage(code, message);
        }

        public virtual void NotifyMessage(int code, string message)
        {
            ReportProgress(code, message);
        }

        public virtual void ReportProgress(int code, string message)
        {
        }

        public virtual void OnStatus(int code, string description)
        {
        }

        // ---- disposal ----

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
            ResetBase(disposing);
        }

        public virtual void ResetBase(bool disposing)
        {
            CloseResources(disposing);
        }

        public virtual void CloseResources(bool disposing)
        {
            this.disposed = true;
        }
    }
}

namespace DataAccess
{
    using System;
using System.Collections.Generic;
    using System.Collections;
using System.Security.Principal;
using System.Management;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Diagnostics;
using System.Windows.Forms;
    using MelmeTro.core;

    sealed class TraceFilterSet : ISettingsValidator
    {
        #region private vars

        private DaemonManager clientStatus;
        private List<String> clientsToRemove = new List<String>();

        #endregion

        #region public functions

        public TraceFilterSet()
        {
        }

        /// <summary>
        /// The manager is created on first use and kept afterwards, but the pending list is cleared
        /// on every call.
        /// </summary>
        public void Configure(SQLBrokerSettings settings, TraceListener writer)
        {
            if (this.clientStatus == null)
            {
                this.clientStatus = new DaemonManager();
            }
            this.clientsToRemove.Clear();

            this.clientStatus.Configure(settings, writer);
        }

        /// <summary>
        /// An empty name asks whether anything is pending at all; otherwise it asks whether that
        /// one name is pending.
        /// </summary>
        public bool IsValidName(string cookie)
        {
            if (CipherAlgorithm.IsKeyEmpty<string>(cookie, 176, 148))
            {
                return this.clientsToRemove.Count > 0;
            }

            return this.clientsToRemove.Contains(cookie);
        }

        /// <summary>
        /// Starts each named service. Names that start are recorded once as pending; the result is
        /// false if any start fails, and true for a null or empty list.
        /// </summary>
        public bool IsValidList(IList<String> cookies)
        {
            bool r = true;
            if (cookies != null)
            {
                using (IEnumerator<String> en = cookies.GetEnumerator())
                {
                    while (en.MoveNext())
                    {
                        String val = en.Current;
                        if (this.clientStatus.StartService(val))
                        {
                            if (!this.clientsToRemove.Contains(val))
                            {
                                this.clientsToRemove.Add(val);
                            }
                        }
                        else
                        {
                            r = false;
                        }
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Stops the named services, walking the list from its end. The result is false if a stop
        /// fails or the name was not pending, and true for a null list.
        /// </summary>
        public bool IsValidSet(IList<String> cookies)
        {
            int index;
            String cookie;
            bool r = true;
            if (cookies != null)
            {
                for (index = cookies.Count-1; index >= 0; index--)
                {
                    cookie = cookies[index];
                    // StopService is called first, so a stop is attempted even for a name that is
                    // not pending.
                    if (this.clientStatus.StopService(cookie) && this.clientsToRemove.Contains(cookie))
                    {
                        this.clientsToRemove.Remove(cookie);
                    }
                    else
                    {
                        r = false;
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// The pending list itself is returned, not a copy, so changes made by the caller show up
        /// here.
        /// </summary>
        public List<String> GetErrors()
        {
            return this.clientsToRemove as List<String>;
        }
        #endregion

        static TraceFilterSet()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

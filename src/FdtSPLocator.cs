/*
 * Keeps a thread-safe registry of service providers keyed by string, with every access locking on
 * the dictionary itself. The overloads that take an FAFdtVersion turn it into a string with
 * ToString and call the string overloads, so a version and a string equal to its name share one
 * entry. Attaching is first-wins, lookup returns null for an unknown key, and removal starts the
 * provider's Uninitialize without waiting for it and then drops the entry.
 */
using System;
using System.Collections.Generic;
using FA.FdtImpl.Services;


namespace FA.FdtFacilitation
{
    class FdtSPLocator
    {
        private Dictionary<FAFdtVersion, IFdtServiceProvider> mFdtServiceProviderMap;
        private Dictionary<string, IFdtServiceProvider> mServiceProviderMap = new Dictionary<string, IFdtServiceProvider>();

        public void AttachFdtServiceProvider(FAFdtVersion version, IFdtServiceProvider fdtServiceProvider)
        {
            // An enum's ToString gives the member name, so this entry is found again by the string
            // overloads under that same name.
            AttachFdtServiceProvider(version.ToString(),fdtServiceProvider);
        }

        public void AttachFdtServiceProvider(string BLKey, IFdtServiceProvider fdtServiceProvider)
        {
            if (this.mServiceProviderMap == null)
            {
                mServiceProviderMap = new Dictionary<string, IFdtServiceProvider>();
            }
            lock (mServiceProviderMap)
            {
                // A duplicate key is ignored without any error: the provider attached first stays
                // and the new one is never stored.
                if (!this.mServiceProviderMap.ContainsKey(BLKey))
                {
                    this.mServiceProviderMap.Add(BLKey, fdtServiceProvider);
                }
            }
        }

        public IFdtServiceProvider GetFdtServiceProvider(FAFdtVersion version)
        {
            return GetFdtServiceProvider(version.ToString());
        }

        public IFdtServiceProvider GetFdtServiceProvider(string BLKey)
        {
            // Stays null when the map is null or the key is absent, so callers must check the
            // result.
            IFdtServiceProvider fdtServiceProvider = null;
            if (mServiceProviderMap != null)
            {
                lock (mServiceProviderMap)
                {
                    if (this.mServiceProviderMap.ContainsKey(BLKey))
                    {
                        fdtServiceProvider = this.mServiceProviderMap[BLKey];
                    }
                }
            }
            return fdtServiceProvider;
        }

        public bool RemoveFdtServiceProvider(string BLKey)
        {
            if (this.mServiceProviderMap != null)
            {
                lock (mServiceProviderMap)
                {
                    if (this.mServiceProviderMap.ContainsKey(BLKey))
                    {
                        var fdtProvider = this.mServiceProviderMap[BLKey];
                        // Uninitialize is queued through BeginInvoke, so removal does not wait for
                        // it, and any exception it throws is swallowed.
                        Action d = () =>
                        {
                            try
                            {
                                fdtProvider.Uninitialize();
                            }
                            catch { }
                        };
                        d.BeginInvoke(null,null);
                        // The entry goes away straight after the call is queued, so a new provider
                        // can be attached under this key while the old one is still
                        // uninitializing.
                        this.mServiceProviderMap.Remove(BLKey);
                        return true;
                    }
                }
            }
            return false;
        }

        public IEnumerable<string> ServiceProviderMapKeys
        {
            get
            {
                if (mServiceProviderMap == null)
                {
                    return new string[0];
                }
                lock (mServiceProviderMap)
                {
                    // The keys are copied into a new list under the lock, so callers can enumerate
                    // them while other threads change the map.
                    return new List<string>(mServiceProviderMap.Keys);
                }
            }
        }
    }
}

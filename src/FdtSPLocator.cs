using System;
using System.Collections.Generic;
using FA.FdtImpl.Services;


namespace FA.FdtFacilitation
{
    class FdtSPLocator
    {
        private Dictionary<FAFdtVersion, IFdtServiceProvider> mFdtServiceProviderMap;
        private Dictionary<string, IFdtServiceProvider> mFdtServiceProviderMap2 = new Dictionary<string, IFdtServiceProvider>();

        public void AttachFdtServiceProvider(FAFdtVersion version, IFdtServiceProvider fdtServiceProvider)
        {
            AttachFdtServiceProvider(version.ToString(),fdtServiceProvider);
        }

        public void AttachFdtServiceProvider(string BLKey, IFdtServiceProvider fdtServiceProvider)
        {
            if (this.mFdtServiceProviderMap2 == null)
            {
                mFdtServiceProviderMap2 = new Dictionary<string, IFdtServiceProvider>();
            }
            lock (mFdtServiceProviderMap2)
            {
                if (!this.mFdtServiceProviderMap2.ContainsKey(BLKey))
                {
                    this.mFdtServiceProviderMap2.Add(BLKey, fdtServiceProvider);
                }
            }
        }

        public IFdtServiceProvider GetFdtServiceProvider(FAFdtVersion version)
        {
            return GetFdtServiceProvider(version.ToString());
        }

        public IFdtServiceProvider GetFdtServiceProvider(string BLKey)
        {
            IFdtServiceProvider fdtServiceProvider = null;
            if (mFdtServiceProviderMap2 != null)
            {
                lock (mFdtServiceProviderMap2)
                {
                    if (this.mFdtServiceProviderMap2.ContainsKey(BLKey))
                    {
                        fdtServiceProvider = this.mFdtServiceProviderMap2[BLKey];
                    }
                }
            }
            return fdtServiceProvider;
        }

        public bool RemoveFdtServiceProvider(string BLKey)
        {
            if (this.mFdtServiceProviderMap2 != null)
            {
                lock (mFdtServiceProviderMap2)
                {
                    if (this.mFdtServiceProviderMap2.ContainsKey(BLKey))
                    {
                        var fdtProvider = this.mFdtServiceProviderMap2[BLKey];
                        Action d = () =>
                        {
                            try
                            {
                                fdtProvider.Uninitialize();
                            }
                            catch { }
                        };
                        d.BeginInvoke(null,null);
                        this.mFdtServiceProviderMap2.Remove(BLKey);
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
                if (mFdtServiceProviderMap2 == null)
                {
                    return new string[0];
                }
                lock (mFdtServiceProviderMap2)
                {
                    return new List<string>(mFdtServiceProviderMap2.Keys);
                }
            }
        }
    }
}

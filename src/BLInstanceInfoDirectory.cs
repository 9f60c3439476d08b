/*
 * Holds BLInstanceInfo records in a dictionary keyed by a BL key built from a session id and a
 * device tag. It answers lookups of single fields by key, and of whole records by session id,
 * unique device tag or dataset key. Every member except Map takes a lock on the dictionary object
 * itself. The private existence check locks the same object again, which works because C# locks
 * are re-entrant for the thread that already holds them. When a key is missing, lookups either
 * return null, throw a plain Exception, or return an empty string, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FA.CommonUtil.Utility;
using Logging;

namespace FA.FdtFacilitation
{
    internal class BLInstanceInfoDirectory
    {
        /// <summary>
        /// Separator placed between the lowercased session id and the device tag in every generated
        /// key.
        /// </summary>
        private const string BLKEY_DELIMITER = "!";
        private Dictionary<string, BLInstanceInfo> mBLInfoDictionary = null;
        /// <summary>
        /// The dictionary is created here and never replaced in this class; the locks depend on
        /// that, because they all use this one object as the monitor.
        /// </summary>
        public BLInstanceInfoDirectory()
        {
            mBLInfoDictionary = new Dictionary<string, BLInstanceInfo>();
        }

        /// <summary>
        /// Generates the BL key
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <param name="deviceTag">Device tag</param>
        /// <example>BLKEY = 1234!PT-01</example>
        /// <returns>BLKEY</returns>
        public string GenerateBLKey(Guid sessionId, string deviceTag)
        {            
            // Dictionary lookups here are case-sensitive, so a key only matches an existing entry
            // if it is built the same way, with the lowercased session id.
            return StringUtility.CombineStrings(sessionId.ToString().ToLower(), BLKEY_DELIMITER, deviceTag);
        }

        public void AddBLInstanceInfo(BLInstanceInfo instanceInfo)
        {
            lock (mBLInfoDictionary)
            {
                // A second record with a key already present is silently dropped. The first one
                // added stays in place and the caller gets no error.
                if (IsExistBLInstanceInfo(instanceInfo.BLKey))
                    return;

                mBLInfoDictionary.Add(instanceInfo.BLKey, instanceInfo);
            }
        }

        public void RemoveBLInstanceInfo(string strBLKey)
        {
            // A missing or null key makes this a no-op.
            if (IsExistBLInstanceInfo(strBLKey))
            {
                lock (mBLInfoDictionary)
                {
                    mBLInfoDictionary.Remove(strBLKey);
                }
            }
        }

        public BLInstanceInfo GetBLInstanceInfo(string BLKey)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(BLKey))
                {
                    return mBLInfoDictionary[BLKey];
                }
            }
            // Reached when the key is null or absent, so callers must check the result for null.
            return null;
        }

        public FAFdtVersion GetFdtVersion(string strBLKey)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(strBLKey))
                {
                    return mBLInfoDictionary[strBLKey].CatalogInfo.FdtVersion;
                }
            }
            // Like the other single-field getters, a missing or null key throws a plain Exception
            // instead of returning a default.
            throw new Exception("BLInstance,FdtVersion does not exists!!");
        }


        public List<BLInstanceInfo> GetBLInstanceInfosFromSessionId(Guid SessionId)
        {
            var returnValues = new List<BLInstanceInfo>();
            
            lock (mBLInfoDictionary)
            {
                // Linear scan over all records; the result follows the dictionary's enumeration
                // order and is empty when nothing matches.
                foreach (var item in mBLInfoDictionary)
                {
                    if ((item.Value.SessionId == SessionId))
                    {
                        returnValues.Add(item.Value);
                    }
                }
            }

            return returnValues;
        }

        public List<BLInstanceInfo> GetBLInstanceInfosFromUniqueDeviceTag(string udt)
        {
            var returnValues = new List<BLInstanceInfo>();

            lock (mBLInfoDictionary)
            {
                foreach (var item in mBLInfoDictionary)
                {
                    // Exact, case-sensitive string comparison, unlike the case-insensitive
                    // dataset-key lookups below.
                    if ((item.Value.UniqueDeviceTag == udt))
                    {
                        returnValues.Add(item.Value);
                    }
                }
            }

            return returnValues;
        }

        public Guid GetSessionId(string BLKey)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(BLKey))
                {
                    return mBLInfoDictionary[BLKey].SessionId;
                }
            }
            throw new Exception("BLInstance,SessionId does not exists!!");
        }

        public string GetCatalogItemKey(string strBLKey)
        {
            // Goes through GetBLInstanceInfo, so the lock is already released when CatalogInfo is
            // read.
            BLInstanceInfo instanceInfo = GetBLInstanceInfo(strBLKey);
            if (instanceInfo != null)
            {
                return instanceInfo.CatalogInfo.CatalogItemKey;
            }
            throw new Exception("BLInstance,CatalogItemKey does not exists!!");
        }

        public string GetUniqueDeviceTag(string BLKey)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(BLKey))
                {
                    return mBLInfoDictionary[BLKey].UniqueDeviceTag;
                }
                else
                {
                    // Before throwing, logs the requested key and then every key present, which
                    // shows mismatches such as a different session id or letter case.
                    Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, "BLKey not found: " + BLKey, "BLInstanceInfoDirectory", "GetUniqueDeviceTag()");
                    foreach (string key in mBLInfoDictionary.Keys)
                    {
                        Logger.LogInternalMessage(InternalLogCategory.DEBUG_LOG, "BLinstance keys: " + key, "BLInstanceInfoDirectory", "GetUniqueDeviceTag()");
                    }
                }
            }
            throw new Exception("BLInstance,UniqueDeviceTag does not exists!!");
        }

        public ConnectionType GetConnectionType(string BLKey)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(BLKey))
                {
                    return mBLInfoDictionary[BLKey].InstanceConfig.ConnectionType;
                }
            }
            throw new Exception("BLInstance,ConnectionType does not exists!!");
        }

        public string GetSystemGuiLabel(string strBLKey)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(strBLKey))
                {
                    return mBLInfoDictionary[strBLKey].SystemGuiLabel;
                }
            }
            throw new Exception("BLInstance,SystemGuiLabel does not exists!!");
        }

        public Fdt.Dtm.TypeInfo GetTypeInfo(string strBLKey)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(strBLKey))
                {
                    return mBLInfoDictionary[strBLKey].CatalogInfo.InstanceTypeInfo;
                }
            }
            throw new Exception("BLInstance,TypeInfo does not exists!!");
        }

        public void UpdateSystemGuiLabel(string strBLKey, string systemGuiLabel)
        {
            lock (mBLInfoDictionary)
            {
                if (IsExistBLInstanceInfo(strBLKey))
                {
                    // Unknown keys are ignored without error, unlike the getters.
                    mBLInfoDictionary[strBLKey].SystemGuiLabel = systemGuiLabel;
                }
            }
        }        

        public string GetDBKeyFromDatasetKey(string datasetKey)
        {
            var dbKey = string.Empty;

            try
            {
                lock (mBLInfoDictionary)
                {
                    // Matching is case-insensitive. When nothing matches, FirstOrDefault yields a
                    // default pair whose Value is null, so the chained access throws; the catch
                    // logs it and the method returns string.Empty. A record whose
                    // PersistentDataInfo is null throws the same way. With several matches, the
                    // first in enumeration order wins.
                    dbKey = mBLInfoDictionary.Where(c => string.Compare(c.Value.PersistentDataInfo.DatasetKey, datasetKey, true) == 0).ToList().FirstOrDefault().Value.InstanceConfig.DBKey;
                }
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.ERROR_LOG, string.Format("Failed to get DBKey from \nDatasetKey: {0} \nwith exception: {1}", datasetKey, e.Message), "BLInstanceInfoDirectory", "GetDBKeyFromDatasetKey");
            }

            return dbKey;
        }

        public string GetUniqueDeviceTagFromDatasetKey(string datasetKey)
        {
            var udt = string.Empty;

            try
            {
                lock (mBLInfoDictionary)
                {
                    // Same lookup as GetDBKeyFromDatasetKey, with the same empty-string result on
                    // no match, but it returns the unique device tag.
                    udt = mBLInfoDictionary.Where(c => string.Compare(c.Value.PersistentDataInfo.DatasetKey, datasetKey, true) == 0).ToList().FirstOrDefault().Value.UniqueDeviceTag;
                }
            }
            catch (Exception e)
            {
                Logger.LogInternalMessage(InternalLogCategory.ERROR_LOG, string.Format("Failed to get unique device tag from \nDatasetKey: {0} \nwith exception: {1}", datasetKey, e.Message), "BLInstanceInfoDirectory", "GetUniqueDeviceTagFromDatasetKey");
            }

            return udt;
        }

        /// <summary>
        /// Hands out the live dictionary, not a copy. Reads and writes through it do not take the
        /// lock the other members use.
        /// </summary>
        public IDictionary<string, BLInstanceInfo> Map { get { return mBLInfoDictionary; } }

        private bool IsExistBLInstanceInfo(string strBLKey)
        {
            lock (mBLInfoDictionary)
            {
                // Guards ContainsKey, which throws ArgumentNullException for a null key, so every
                // lookup built on this check treats null as not found.
                if (strBLKey == null)
                    return false;
                return mBLInfoDictionary.ContainsKey(strBLKey);
            }
        }
    }
}

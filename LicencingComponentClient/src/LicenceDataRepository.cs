/*
 * Keeps licence fields as values in a registry key under Software and caches them in memory. The
 * constructor opens or creates the key in the current-user or local-machine hive, reads every
 * value once and records for each whether it was present with the expected type. Store methods
 * write to the registry first and update the cache and its stored flag only when the write
 * succeeds, while getters return the cache. IsExpired combines the trial period, the registration
 * date and a last-run day count kept in the registry. Dispose closes the key.
 */
using Microsoft.Win32;
using System;

namespace LicencingComponent.Client
{
    /// <summary>
    /// Each member's numeric value indexes LICENCE_DATA_NAMES, so the enum and the array must keep
    /// the same order.
    /// </summary>
    public enum LicenceData
    {
        LD_LICENCE_KEY,
        LD_SIGNATURE,
        LD_ONLINE_CHECK_FLAG,
        LD_TRIAL_PERIOD,
        LD_REGISTRATION_DATE,
        LD_LICENCE_TYPE,
        LD_LAST_RUN
    };

    public class LicenceDataRepository : IDisposable
    {
        /// <summary>
        /// Null when the key could not be opened or created; reads then report nothing stored, and
        /// writes return false.
        /// </summary>
        private RegistryKey _storageLocation;
        private string _licenceKey, _signature;
        private bool _checkOnlineFlag;
        private int _trialPeriod;
        private string _registrationDate;
        private int _licenceType;
        private int _lastRun;
        private bool _licenceKeyStored;
        private bool _signatureStored;
        private bool _checkOnlineFlagStored;
        private bool _trialPeriodStored;
        private bool _registrationDateStored;
        private bool _licenceTypeStored;
        private bool _lastRunStored;

        public static string[] LICENCE_DATA_NAMES = new string[]
            {
                "LicenceKey",
                "Signature",
                "OnlineCheck",
                "TrialPeriod",
                "RegistrationDate",
                "LicenceType",
                "Run"
            };

        public LicenceDataRepository(string storageLocation, bool currentUserOnly)
        {
            string baseKeyName = @"Software\" + storageLocation;

            try
            {
                RegistryKey baseKey;

                if (currentUserOnly)
                {
                    baseKey = Registry.CurrentUser;
                }
                else
                {
                    baseKey = Registry.LocalMachine;
                }

                _storageLocation = baseKey.CreateSubKey(baseKeyName,
                                                            RegistryKeyPermissionCheck.Default);
            }
            catch (Exception)
            {
                _storageLocation = null;
            }

            // The read helpers return an empty string or 0 with the flag false when a value is
            // missing or has another registry type, so callers must check the Is...Stored flag
            // rather than the value.
            _licenceKey = ReadString(LICENCE_DATA_NAMES[(int)LicenceData.LD_LICENCE_KEY], ref _licenceKeyStored);
            _signature = ReadString(LICENCE_DATA_NAMES[(int)LicenceData.LD_SIGNATURE], ref _signatureStored);
            _checkOnlineFlag = (ReadInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_ONLINE_CHECK_FLAG],
                        ref _checkOnlineFlagStored) != 0);
            _trialPeriod = ReadInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_TRIAL_PERIOD],
                        ref _trialPeriodStored);
            _registrationDate = ReadString(LICENCE_DATA_NAMES[(int)LicenceData.LD_REGISTRATION_DATE],
                        ref _registrationDateStored);
            _licenceType = ReadInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_LICENCE_TYPE],
                        ref _licenceTypeStored);
            _lastRun = 0;
            _lastRun = ReadInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_LAST_RUN],
                        ref _lastRunStored);

            // Counts whole days from startDate to the local time now, the same count that
            // GetCurrentDays and StoreSignature use.
            DateTime startDate = new DateTime(1970, 1, 1);
            TimeSpan tSpan = DateTime.Now - startDate;
            int currentDays = tSpan.Days;

            // The last-run value only moves forward, and only when it already exists; _lastRun
            // keeps the value read before this write, so IsExpired compares against the previous
            // run rather than this one.
            if (_lastRunStored)
            {
                if (currentDays > _lastRun)
                {
                    WriteInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_LAST_RUN],
                            currentDays);
                }
            }
        }

        private void StorageLocationClose()
        {
            if (_storageLocation != null)
            {
                _storageLocation.Close();
            }
        }

        public string GetStoredLicenceKey()
        {
            return _licenceKey;
        }

        public void StoreLicenceKey(string licenceKey)
        {
            if (WriteString(LICENCE_DATA_NAMES[(int)LicenceData.LD_LICENCE_KEY],
                        licenceKey))
            {
                _licenceKey = licenceKey;
                _licenceKeyStored = true;
            }
        }

        public bool IsLicenceKeyStored()
        {
            return _licenceKeyStored;
        }

        public string GetStoredSignature()
        {
            return _signature;
        }

        public void StoreSignature(string signature)
        {
            if (WriteString(LICENCE_DATA_NAMES[(int)LicenceData.LD_SIGNATURE],
                        signature))
            {
                _signature = signature;
                _signatureStored = true;

                // Storing a signature also sets the last-run day to today, which gives IsExpired a
                // last run inside the trial interval.
                DateTime startDate = new DateTime(1970, 1, 1);
                int currentDays = (DateTime.Now - startDate).Days;

                if (WriteInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_LAST_RUN],
                            currentDays))
                {
                    _lastRun = currentDays;
                    _lastRunStored = true;
                }
            }
        }

        public bool IsSignatureStored()
        {
            return _signatureStored;
        }

        public bool GetOnlineCheckFlag()
        {
            return _checkOnlineFlag;
        }

        public void StoreOnlineCheckFlag(bool onlineCheck)
        {
            if (WriteInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_ONLINE_CHECK_FLAG],
                        onlineCheck ? 1 : 0))
            {
                _checkOnlineFlag = onlineCheck;
                _checkOnlineFlagStored = true;
            }
        }

        public bool IsOnlineCheckFlagStored()
        {
            return _checkOnlineFlagStored;
        }

        public int GetTrialPeriod()
        {
            return _trialPeriod;
        }

        public void StoreTrialPeriod(int trialPeriod)
        {
            if (WriteInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_TRIAL_PERIOD],
                        trialPeriod))
            {
                _trialPeriod = trialPeriod;
                _trialPeriodStored = true;
            }
        }

        public bool IsTrialPeriodStored()
        {
            return _trialPeriodStored;
        }

        public string GetRegistrationDate()
        {
            return _registrationDate;
        }

        public void StoreRegistrationDate(string date)
        {
            if (WriteString(LICENCE_DATA_NAMES[(int)LicenceData.LD_REGISTRATION_DATE],
                            date))
            {
                _registrationDate = date;
                _registrationDateStored = true;
            }
        }

        public bool IsRegistrationDateStored()
        {
            return _registrationDateStored;
        }

        public int GetLicenceType()
        {
            return _licenceType;
        }

        public void StoreLicenceType(int type)
        {
            if (WriteInt(LICENCE_DATA_NAMES[(int)LicenceData.LD_LICENCE_TYPE],
                        type))
            {
                _licenceType = type;
                _licenceTypeStored = true;
            }
        }

        public bool IsLicenceTypeStored()
        {
            return _licenceTypeStored;
        }

        public bool IsTrialLicence()
        {
            // -1 marks a licence with no trial period; any other value, including 0, counts as a
            // trial.
            return ((_trialPeriod != -1) ? true : false);
        }

        public bool IsExpired()
        {
            // there is expired only trial licences
            if (_trialPeriod == -1)
            {
                return false;
            }

            int dotIndex, dotIndex2;
            bool expired;

            // For "dd.mm.yyyy" the dots are at 2 and 5, so day, month and year are the substrings
            // at 0 of length 2, at 3 of length 2, and at 6 of length 4.
            dotIndex = _registrationDate.IndexOf('.', 0);
            dotIndex2 = _registrationDate.IndexOf('.', dotIndex + 1);

            // registration date is in the form of dd.mm.yyyy
            if (dotIndex >= 0 && dotIndex2 >= 0)
            {
                int day, month, year;
                int.TryParse(_registrationDate.Substring(0, dotIndex), out day);
                int.TryParse(_registrationDate.Substring(dotIndex + 1, dotIndex2 - dotIndex - 1), out month);
                int.TryParse(_registrationDate.Substring(dotIndex2 + 1, _registrationDate.Length - dotIndex2 - 1), out year);

                DateTime regDate = new DateTime(year,
                                            month,
                                            day);

                // Expired once the whole days since registration exceed the trial period: with a
                // 30-day trial, day 30 still passes and day 31 fails.
                expired = ((DateTime.Now - regDate).Days > _trialPeriod) ?
                                                            true : false;

                int currentDays = GetCurrentDays();

                DateTime startDate = new DateTime(1970, 1, 1);
                TimeSpan tSpan = regDate - startDate;
                int regDays = tSpan.Days;

                // Within the trial, the previous run must fall between registration and today:
                // with regDays 100 and currentDays 130, a last run of 120 passes, while 140 (later
                // than today, as after the clock is set back) or 90 counts as expired.
                if (!expired)
                {
                    if (_lastRunStored == false)
                    {
                        // A trial with no recorded last run is treated as expired; StoreSignature
                        // is what writes the first one.
                        return true;
                    }

                    int lastRun = _lastRun;

                    // check whether last run is in <regDays, currentDays> interval
                    return ((lastRun <= currentDays &&
                                lastRun >= regDays &&
                                currentDays >= regDays) ?
                                        false : true);
                }
                else
                {
                    return expired;
                }
            }
            else
            {
                // this shoundn't happen - if it does, signal expired != 0
                return true;
            }
        }

        /// <summary>
        /// RegistryKey.DeleteValue with only a name throws when the value is absent, so this
        /// expects all six values to exist; the Run value is left in place.
        /// </summary>
        public void RemoveLicenceData()
        {
            _storageLocation.DeleteValue(LICENCE_DATA_NAMES[(int)LicenceData.LD_LICENCE_KEY]);
            _storageLocation.DeleteValue(LICENCE_DATA_NAMES[(int)LicenceData.LD_SIGNATURE]);
            _storageLocation.DeleteValue(LICENCE_DATA_NAMES[(int)LicenceData.LD_ONLINE_CHECK_FLAG]);
            _storageLocation.DeleteValue(LICENCE_DATA_NAMES[(int)LicenceData.LD_TRIAL_PERIOD]);
            _storageLocation.DeleteValue(LICENCE_DATA_NAMES[(int)LicenceData.LD_REGISTRATION_DATE]);
            _storageLocation.DeleteValue(LICENCE_DATA_NAMES[(int)LicenceData.LD_LICENCE_TYPE]);

            _licenceKeyStored = false;
            _signatureStored = false;
            _checkOnlineFlagStored = false;
            _trialPeriodStored = false;
        }

        // utility functions
        private string ReadString(string name, ref bool stored)
        {
            // Resets the flag first so that every early return reports the value as not stored.
            stored = false;

            if (_storageLocation == null)
            {
                return String.Empty;
            }

            // Only a string value (REG_SZ) counts as stored; a value of any other type is treated
            // as absent.
            object o = _storageLocation.GetValue(name, null);
            if (o != null)
            {
                if (o.GetType() == typeof(string))
                {
                    stored = true;
                    return (string)o;
                }
            }

            return String.Empty;

        }

        private int ReadInt(string name,
                    ref bool stored)
        {
            stored = false;

            // A null storage key throws inside the try, and like any read error it gives 0 with
            // stored false.
            try
            {
                object o = _storageLocation.GetValue(name, null);
                if (o != null)
                {
                    // DWORD values are read back as int; a QWORD or string value with the same
                    // name is treated as absent.
                    if (o.GetType() == typeof(int))
                    {
                        stored = true;
                        return (int)o;
                    }
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }

        private bool ReadBool(string name,
                    ref bool stored)
        {
            return ((ReadInt(name, ref stored) != 0) ? true : false);
        }

        private bool WriteString(string name, string value)
        {
            try
            {
                // Failures, including a null storage key, return false instead of throwing, which
                // lets the Store methods leave the cache unchanged.
                _storageLocation.SetValue(name, value,
                                                RegistryValueKind.String);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool WriteInt(string name, int value)
        {
            try
            {
                _storageLocation.SetValue(name, value,
                                                RegistryValueKind.DWord);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool WriteBool(string name, bool value)
        {
            int iValue;

            iValue = value ? 1 : 0;

            return WriteInt(name, iValue);
        }

        // utilities
        private static int GetCurrentDays()
        {
            DateTime startDate = new DateTime(1970, 1, 1);
            TimeSpan tSpan = DateTime.Now - startDate;
            return tSpan.Days;
        }

        /// <summary>
        /// When disposing is true, closes the registry key if one was opened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free managed resources.
                StorageLocationClose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Prevent GC from calling Finalize(), because Dispose() was
            // previously called.
            GC.SuppressFinalize(this);
        }
    }

}

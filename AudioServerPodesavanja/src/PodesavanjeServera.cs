/*
 * Reads the server's settings from a registry key under the local machine hive, substituting
 * defaults for missing values, and caches them in fields. Each property setter updates its field
 * and writes the value straight back to the same key. The key stays open for the object's lifetime
 * and is closed by the finalizer.
 */
using System;
using Microsoft.Win32;

namespace AudioServer.Podesavanja {
    public class PodesavanjeServera {
        #region  Promenljive
        private UInt16 portOsluskivanja;
        private UInt16 portStanja;
        private Int16 maksimalnoSesija;
        private Int16 vremeSesije;
        private String lokacijaBaze;
        private RegistryKey registriKljuc;
        #endregion

        #region  Konstruktori i dekonstruktori
        public PodesavanjeServera() {
            // CreateSubKey opens the key if it exists or creates it, and opens it writable so the
            // setters can save.
            registriKljuc = Registry.LocalMachine.CreateSubKey("Software\\Galrovia\\AudioServer", RegistryKeyPermissionCheck.Default);
            // Each stored value must be a DWORD to unbox as Int32; narrowing to UInt16 keeps only
            // the low 16 bits, so a stored 70000 reads back as 4464.
            portOsluskivanja = (UInt16)((Int32)registriKljuc.GetValue("ListeningPort", 50597));
            portStanja = (UInt16)((Int32)registriKljuc.GetValue("ServerStatePort", 50598));
            maksimalnoSesija = (Int16)((Int32)registriKljuc.GetValue("MaxNumberOfSessions", 10));
            vremeSesije = (Int16)((Int32)registriKljuc.GetValue("IdleSessionTime", 600));
            // The fallback is the working directory at construction time, not a fixed path.
            lokacijaBaze = (String)(registriKljuc.GetValue("DatabaseLocation", Environment.CurrentDirectory));
        }
        ~PodesavanjeServera() {
            // The key is null when the constructor could not open it.
            if (registriKljuc != null) {
                registriKljuc.Close();
            }
        }
        #endregion

        #region  Metode
        #endregion

        #region  Svojstva
        public UInt16 PortOsluskivanja {
            get {
                return portOsluskivanja;
            }

            set {
                portOsluskivanja = value;
                // Casting to Int32 makes SetValue store a DWORD, which the constructor's Int32
                // unboxing needs on the next load.
                registriKljuc.SetValue("ListeningPort", (Int32)portOsluskivanja);
            }
        }
        public UInt16 PortStanja {
            get {
                return portStanja;
            }

            set {
                portStanja = value;
                registriKljuc.SetValue("ServerStatePort", (Int32)portStanja);
            }
        }
        public Int16 MaksimalnoSesija {
            get {
                return maksimalnoSesija;
            }

            set {
                maksimalnoSesija = value;
                registriKljuc.SetValue("MaxNumberOfSessions", (Int32)maksimalnoSesija);
            }
        }
        public Int16 VremeSesije {
            get {
                return vremeSesije;
            }

            set {
                vremeSesije = value;
                registriKljuc.SetValue("IdleSessionTime", (Int32)vremeSesije);
            }
        }
        public String LokacijaBaze {
            get {
                return lokacijaBaze;
            }

            set {
                lokacijaBaze = value;
                registriKljuc.SetValue("DatabaseLocation", lokacijaBaze);
            }
        }
        #endregion
    }
}

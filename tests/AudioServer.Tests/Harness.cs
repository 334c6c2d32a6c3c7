using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AudioServer.Podesavanja;
using Protokol;
using Xunit;

// The server's settings live in one registry key, so tests that start servers run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AudioServer.Tests
{
    static class Harness
    {
        public static readonly string Root = FindRoot();

        /// <summary>The bytes of a song file that clients upload.</summary>
        public static readonly byte[] Mp3 = { 0x49, 0x44, 0x33, 3, 0, 0, 0, 0, 0, 0, 1, 2, 3 };

        // Under Mono, closing one handle to a registry key marks the key deleted for every other
        // handle, and a finalized PodesavanjeServera closes its handle: the settings objects that
        // tests make are kept for the whole run, as the server keeps its own.
        public static readonly List<PodesavanjeServera> Settings = new List<PodesavanjeServera>();

        // Mono's registry gets a folder of its own before any test touches it.
        static Harness()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        static string FindRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "AudioServer.slnx")))
                d = Path.GetDirectoryName(d);
            return d;
        }

        public static string NewFolder()
        {
            string d = Path.Combine(Path.GetTempPath(), "as-test-" + Path.GetRandomFileName());
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>A fresh registry location for licence data.</summary>
        public static string NewLicenceLocation()
        {
            return "Galrovia\\Tests\\" + Path.GetRandomFileName();
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs a program to its end and returns what it printed.</summary>
        public static string Run(string file, string arguments, string folder, string input = null, params string[] environment)
        {
            ProcessStartInfo si = new ProcessStartInfo(file, arguments);
            si.UseShellExecute = false;
            si.WorkingDirectory = folder;
            si.RedirectStandardInput = input != null;
            si.RedirectStandardOutput = true;
            for (int i = 0; i < environment.Length; i += 2)
                si.EnvironmentVariables[environment[i]] = environment[i + 1];
            using (Process p = Process.Start(si))
            {
                if (input != null)
                {
                    p.StandardInput.Write(input);
                    p.StandardInput.Close();
                }
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return output;
            }
        }

        /// <summary>Two connected loopback sockets.</summary>
        public static Socket[] Pair()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Socket a = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            a.Connect(l.LocalEndpoint);
            Socket b = l.AcceptSocket();
            l.Stop();
            return new[] { a, b };
        }

        /// <summary>The bytes that send writes to a socket.</summary>
        public static byte[] Bytes(Action<Socket> send)
        {
            Socket[] pair = Pair();
            send(pair[0]);
            pair[0].Close();
            MemoryStream m = new MemoryStream();
            byte[] buffer = new byte[4096];
            for (int n; (n = pair[1].Receive(buffer)) > 0; )
                m.Write(buffer, 0, n);
            pair[1].Close();
            return m.ToArray();
        }

        /// <summary>Sends bytes as a slow link delivers them: all but the last at once, the last a
        /// moment later.</summary>
        public static void SendInPieces(Socket s, byte[] bytes)
        {
            s.Send(bytes, bytes.Length - 1, SocketFlags.None);
            System.Threading.Thread.Sleep(300);
            s.Send(bytes, bytes.Length - 1, 1, SocketFlags.None);
        }

        /// <summary>A folder holding database.mdb made from the shipped schema.</summary>
        public static string NewDatabase()
        {
            string folder = NewFolder();
            Run("sqlite3", "database.mdb", folder, File.ReadAllText(Path.Combine(Root, "AudioServer", "schema.sql")));
            return folder;
        }
    }

    /// <summary>A server as AudioServis creates it after the licence check, with its own database
    /// and ports, and a client-side UDP port that receives its status.</summary>
    class TestServer : IDisposable
    {
        public Server Server;
        public string Folder = Harness.NewDatabase();
        public int Port = Harness.FreePort();
        public Socket Status = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        public TestServer(short idleSessionTime = 600, short maxSessions = 10)
        {
            int statePort = Harness.FreePort();
            Status.Bind(new IPEndPoint(IPAddress.Loopback, statePort));
            Status.ReceiveTimeout = 10000;
            PodesavanjeServera settings = new PodesavanjeServera();
            Harness.Settings.Add(settings);
            settings.LokacijaBaze = Folder;
            settings.PortOsluskivanja = (ushort)Port;
            settings.PortStanja = (ushort)statePort;
            settings.VremeSesije = idleSessionTime;
            settings.MaksimalnoSesija = maxSessions;
            Server = new Server();
        }

        public Client Login(string user = "admin", string password = "admin")
        {
            Client c = new Client(Port);
            Assert.IsType<IDSesije>(c.Send(new Prijavljivanje(user, password, 0)));
            return c;
        }

        public StatusServera NextStatus()
        {
            StatusServera s = new StatusServera();
            s.Primi(Status);
            return s;
        }

        public void Dispose()
        {
            Server.Zatvori();
            Status.Close();
        }
    }

    /// <summary>A client speaking Protokol over TCP; answers are handed to it as to any Komande.</summary>
    class Client : AdapterServerKomandi, IDisposable
    {
        public Socket Socket;
        public long Sid;
        public string Error;
        public List<long> Ids = new List<long>();
        public object Found;
        public object[] Settings;

        public Client(int port)
        {
            // The server calls Listen on its listener thread, so a freshly started server may
            // refuse for a moment: the connect is tried again for up to five seconds.
            for (int tries = 1; ; tries++)
            {
                Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    Socket.Connect(IPAddress.Loopback, port);
                    break;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused && tries < 50)
                {
                    Socket.Close();
                    System.Threading.Thread.Sleep(100);
                }
            }
            Socket.ReceiveTimeout = 10000;
        }

        public Komanda Receive()
        {
            ZaglavljeKomande z = new ZaglavljeKomande();
            z.Primi(Socket);
            Komanda k = Komanda.NapraviKomandu(z);
            k.Primi(Socket);
            Ids.Clear();
            k.Izvrsi(this);
            return k;
        }

        public Komanda Send(Komanda k)
        {
            k.Posalji(Socket);
            return Receive();
        }

        /// <summary>Sends a command whose last byte comes a moment after the rest.</summary>
        public Komanda SendInPieces(Komanda k)
        {
            Harness.SendInPieces(Socket, Harness.Bytes(k.Posalji));
            return Receive();
        }

        public List<long> List(tipKomande t)
        {
            Send(new PregledSpiska(t, Sid));
            return Ids;
        }

        public List<long> FindSongs(string name, string artist, bool inPieces = false)
        {
            Pretraga p = new Pretraga(false, Sid);
            p.Upakuj(new KriterijumPretragePesama(name, artist));
            Assert.IsType<RezultatPretrage>(inPieces ? SendInPieces(p) : Send(p));
            return Ids;
        }

        public List<long> FindAccounts(string name, int level)
        {
            Pretraga p = new Pretraga(true, Sid);
            p.Upakuj(new KriterijumPretrageNaloga(name, level));
            Assert.IsType<RezultatPretrage>(Send(p));
            return Ids;
        }

        /// <summary>Uploads a song and returns its ID.</summary>
        public long Upload(string name, string artist, short length, byte[] data)
        {
            Assert.IsType<PocetakPrenosaPesme>(Send(new DodavanjePesme(name, artist, length, data.Length, Sid)));
            Socket.Send(data);
            return FindSongs(name, artist)[0];
        }

        /// <summary>The rights error that the server sends for an operator's command.</summary>
        public void AssertRefused(Komanda k)
        {
            Komanda answer = Send(k);
            Assert.IsType<Greska>(answer);
            Assert.Equal("You have no sufficient rights to perform the operation!", Error);
        }

        public override void IDSesije(long sesija, long korisnik, short vreme) { Sid = sesija; }
        public override void Greska(string por) { Error = por; }
        public override void SpisakListePesama(long id, DateTime vr) { Ids.Add(id); }
        public override void SpisakPesama(long id, DateTime vr) { Ids.Add(id); }
        public override void SpisakNaloga(long id, DateTime vr) { Ids.Add(id); }
        public override void RezultatPretrage(bool n, long id, DateTime vr) { Ids.Add(id); }
        public override void RezultatPretragePoID(bool n, object rez) { Found = rez; }
        public override void PodesavanjeListe(bool ponavljanje, bool slIzbor, int duplikati, int duzina) { Settings = new object[] { ponavljanje, slIzbor, duplikati, duzina }; }
        public override void PodesavanjeSistema(short vrSesije, short brSesija) { Settings = new object[] { vrSesije, brSesija }; }

        public void Dispose()
        {
            Socket.Close();
        }
    }
}

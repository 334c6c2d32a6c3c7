/*
 * Drives a live TestServer through logged-in Clients and checks the StatusServera messages it
 * emits, read one at a time with s.NextStatus(). WithTwoSongs uploads and adds two songs and
 * consumes the status each addition produces, so the next status a test reads belongs to its own
 * command. Command pairs each command with its status and checks that rbStanja rises strictly
 * across a test, carrying the last value in a ref local that starts at -1. Disconnected treats a
 * zero-byte read or a socket error as a closed connection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using AudioServer.Podesavanja;
using Protokol;
using Xunit;

namespace AudioServer.Tests
{
    /// <summary>Playback, status, settings and sessions, through a server and a client.</summary>
    public class PlaybackTests
    {
        /// <summary>An operator with two songs of the given lengths in the playlist.</summary>
        static Client WithTwoSongs(TestServer s, short length, out long a, out long b)
        {
            Client c = s.Login();
            a = c.Upload("A", "X", length, Harness.Mp3);
            b = c.Upload("B", "X", length, Harness.Mp3);
            Assert.IsType<Odgovor>(c.Send(new IzmenaListe(true, a, -1, c.Sid)));
            Assert.IsType<Odgovor>(c.Send(new IzmenaListe(true, b, -1, c.Sid)));
            // Each IzmenaListe above yields one status with TPP_REPRODUKCIJA_TREN_PESMA; reading
            // both here keeps either from being taken as the status of a later command.
            Assert.Equal(tipKomande.TPP_REPRODUKCIJA_TREN_PESMA, s.NextStatus().komanda);
            Assert.Equal(tipKomande.TPP_REPRODUKCIJA_TREN_PESMA, s.NextStatus().komanda);
            return c;
        }

        /// <summary>
        /// Returns the status that follows k. With sequence at -1 the first status passes for any
        /// rbStanja of 0 or more; if that is 5, sequence becomes 5 and the next must be 6 or
        /// higher, so a stale or repeated status fails.
        /// </summary>
        static StatusServera Command(TestServer s, Client c, Komanda k, ref long sequence)
        {
            Assert.IsType<Odgovor>(c.Send(k));
            StatusServera st = s.NextStatus();
            Assert.True(st.rbStanja > sequence);
            sequence = st.rbStanja;
            return st;
        }

        static bool Disconnected(Client c)
        {
            try
            {
                // Blocks until a byte, an orderly close or an error; a byte means the connection
                // is still open and gives false.
                return c.Socket.Receive(new byte[1]) == 0;
            }
            catch (SocketException)
            {
                return true;
            }
        }

        [Fact]
        public void PlaybackCommandsSendStatus()
        {
            using (TestServer s = new TestServer())
            {
                long a, b, seq = -1;
                Client c = WithTwoSongs(s, 100, out a, out b);
                // Starting at the default volume puts the first song, index 0, in play and reports
                // jacinaZvuka as 100.
                StatusServera st = Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_START, c.Sid), ref seq);
                Assert.Equal(tipKomande.TPP_REPRODUKCIJA_START, st.komanda);
                Assert.Equal(stanjeReprodukcije.SR_REPRODUKOVANJE, st.stanje);
                Assert.Equal(0, st.trenutnaPesma);
                Assert.Equal(a, st.idPesme);
                Assert.Equal(100, st.jacinaZvuka);

                // After 1.3 s of play the pause reports pozicija 1, so the position is counted in
                // whole seconds.
                Thread.Sleep(1300);
                st = Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_PAUZA, c.Sid), ref seq);
                Assert.Equal(stanjeReprodukcije.SR_PAUZIRANO, st.stanje);
                Assert.Equal(1, st.pozicija);
                st = Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_START, c.Sid), ref seq);
                Assert.Equal(stanjeReprodukcije.SR_REPRODUKOVANJE, st.stanje);

                st = Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_SLEDECA, c.Sid), ref seq);
                Assert.Equal(tipKomande.TPP_REPRODUKCIJA_SLEDECA, st.komanda);
                Assert.Equal(1, st.trenutnaPesma);
                Assert.Equal(b, st.idPesme);
                Assert.Equal(stanjeReprodukcije.SR_REPRODUKOVANJE, st.stanje);
                st = Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_PRETHODNA, c.Sid), ref seq);
                Assert.Equal(a, st.idPesme);

                st = Command(s, c, new PromenaReprodukcije(500, tipKomande.TPP_REPRODUKCIJA_JACINA, c.Sid), ref seq);
                Assert.Equal(500, st.jacinaZvuka);
                // 1001 is still answered with Odgovor and still sends a status with a new
                // rbStanja, but the volume stays at 500.
                st = Command(s, c, new PromenaReprodukcije(1001, tipKomande.TPP_REPRODUKCIJA_JACINA, c.Sid), ref seq);
                Assert.Equal(500, st.jacinaZvuka);

                st = Command(s, c, new PromenaReprodukcije(50, tipKomande.TPP_REPRODUKCIJA_SKOK, c.Sid), ref seq);
                Assert.Equal(50, st.pozicija);
                // 101 is past the end of the 100 s song and is not applied, though a status still
                // follows.
                st = Command(s, c, new PromenaReprodukcije(101, tipKomande.TPP_REPRODUKCIJA_SKOK, c.Sid), ref seq);
                Assert.Equal(50, st.pozicija);
                st = Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_SINHRO, c.Sid), ref seq);
                Assert.Equal(tipKomande.TPP_REPRODUKCIJA_SINHRO, st.komanda);
                Assert.Equal(50, st.pozicija);

                // Choosing index 1 directly plays b from position 0, unlike the seek above, which
                // kept its place.
                st = Command(s, c, new PromenaReprodukcije(1, tipKomande.TPP_REPRODUKCIJA_TREN_PESMA, c.Sid), ref seq);
                Assert.Equal(1, st.trenutnaPesma);
                Assert.Equal(b, st.idPesme);
                Assert.Equal(0, st.pozicija);

                st = Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_STOP, c.Sid), ref seq);
                Assert.Equal(stanjeReprodukcije.SR_STOPIRANO, st.stanje);
            }
        }

        [Fact]
        public void EndOfSongStartsTheNextAfterPauseAndSeekKeepTheRest()
        {
            using (TestServer s = new TestServer())
            {
                long a, b, seq = -1;
                // Songs of 3 s let the server's own end-of-song switch be seen within a few
                // seconds.
                Client c = WithTwoSongs(s, 3, out a, out b);
                Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_START, c.Sid), ref seq);
                Thread.Sleep(1300);
                Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_PAUZA, c.Sid), ref seq);
                // Paused past the song's length: it does not end while paused.
                Thread.Sleep(3500);
                Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_START, c.Sid), ref seq);
                // Still song a after more than 3 s paused shows the pause holds the song; the
                // status read next arrives with no command, sent by the server once a's remaining
                // time runs out.
                Assert.Equal(a, Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_SINHRO, c.Sid), ref seq).idPesme);
                StatusServera st = s.NextStatus();
                Assert.Equal(tipKomande.TPP_REPRODUKCIJA_SLEDECA, st.komanda);
                Assert.Equal(b, st.idPesme);
                Assert.Equal(stanjeReprodukcije.SR_REPRODUKOVANJE, st.stanje);

                // A seek to the very end keeps one second before the next song.
                st = Command(s, c, new PromenaReprodukcije(3, tipKomande.TPP_REPRODUKCIJA_SKOK, c.Sid), ref seq);
                // A seek equal to the length is applied, unlike 101 in the 100 s song of the test
                // above.
                Assert.Equal(3, st.pozicija);
                st = s.NextStatus();
                Assert.Equal(tipKomande.TPP_REPRODUKCIJA_SLEDECA, st.komanda);
                // b is the last of the two songs, so the song after it is a again.
                Assert.Equal(a, st.idPesme);

                // A seek while paused plays from there, and the song ends after the rest.
                Command(s, c, new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_PAUZA, c.Sid), ref seq);
                st = Command(s, c, new PromenaReprodukcije(2, tipKomande.TPP_REPRODUKCIJA_SKOK, c.Sid), ref seq);
                Assert.Equal(stanjeReprodukcije.SR_REPRODUKOVANJE, st.stanje);
                // After the seek to 2 of 3 s, a ends on its own and b follows.
                st = s.NextStatus();
                Assert.Equal(tipKomande.TPP_REPRODUKCIJA_SLEDECA, st.komanda);
                Assert.Equal(b, st.idPesme);
            }
        }

        [Fact]
        public void Settings()
        {
            using (TestServer s = new TestServer())
            using (Client c = s.Login())
            {
                // The first settings arrive split into pieces, so the server must put the message
                // together before applying it.
                Assert.IsType<Odgovor>(c.SendInPieces(new PodesavanjeListe(false, true, 3, 7, c.Sid)));
                Assert.IsType<Odgovor>(c.Send(new PodesavanjeListe(true, false, -1, 4, c.Sid)));
                Assert.IsType<PodesavanjeListe>(c.Send(new PregledPodesavanja(true, c.Sid)));
                // The two flags come from the second PodesavanjeListe while 3 and 7 remain from
                // the first, so its -1 and 4 did not replace them.
                Assert.Equal(new object[] { true, false, 3, 7 }, c.Settings);

                Assert.IsType<Odgovor>(c.Send(new PodesavanjeSistema(30, 4, c.Sid)));
                Assert.IsType<PodesavanjeSistema>(c.Send(new PregledPodesavanja(false, c.Sid)));
                Assert.Equal(new object[] { (short)30, (short)4 }, c.Settings);
                // A newly made PodesavanjeServera, after Harness.Settings.Add, is expected to show
                // 30 and 4, so the system settings are kept beyond the reply.
                PodesavanjeServera saved = new PodesavanjeServera();
                Harness.Settings.Add(saved);
                Assert.Equal(30, saved.VremeSesije);
                Assert.Equal(4, saved.MaksimalnoSesija);
            }
        }

        [Fact]
        public void ServerWhoseSettingsCannotBeOpenedLeavesTheProcessRunning()
        {
            // A file where Mono's registry folder should be: the settings key cannot be made, as
            // on Windows without the rights. The server is started in a process of its own.
            string blocked = Path.Combine(Harness.NewFolder(), "registry");
            File.WriteAllText(blocked, "");
            // csharp runs the script against AudioServer.exe in the test output folder: the
            // constructor's exception type is printed, then a forced collection runs the
            // finalizers before the last print.
            string output = Harness.Run("csharp", "-r:AudioServer.exe", AppDomain.CurrentDomain.BaseDirectory,
                "try { new AudioServer.Server(); } catch (Exception e) { print(e.GetType()); } GC.Collect(); GC.WaitForPendingFinalizers(); print(\"finalized\");",
                "MONO_REGISTRY_PATH", blocked);
            // Both lines mean the constructor fails with IOException and running the finalizers
            // afterwards does not end the process.
            Assert.Equal("System.IO.IOException\nfinalized\n", output);
        }

        [Fact]
        public void PlainUserMaySyncButNotPlay()
        {
            using (TestServer s = new TestServer())
            using (Client op = s.Login())
            {
                Assert.IsType<Odgovor>(op.Send(new DodavanjeNaloga("user", "pw", 0, op.Sid)));
                Client user = s.Login("user", "pw");
                Assert.IsType<Odgovor>(user.Send(new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_SINHRO, user.Sid)));
                // SINHRO alone is answered; starting playback, volume, list settings and system
                // settings are all refused for this user.
                user.AssertRefused(new Reprodukcija(tipKomande.TPP_REPRODUKCIJA_START, user.Sid));
                user.AssertRefused(new PromenaReprodukcije(10, tipKomande.TPP_REPRODUKCIJA_JACINA, user.Sid));
                user.AssertRefused(new PodesavanjeListe(true, true, 1, 5, user.Sid));
                user.AssertRefused(new PodesavanjeSistema(1, 1, user.Sid));
            }
        }

        [Fact]
        public void LogOutAndSessionLimit()
        {
            using (TestServer s = new TestServer(600, 1))
            {
                Client c = s.Login();
                Client second = new Client(s.Port);
                // With c logged in, the server closes a second connection at once.
                Assert.True(Disconnected(second));
                new PrekidVeze(c.Sid).Posalji(c.Socket);
                // After PrekidVeze the server closes c, and the login below succeeds, so the ended
                // session no longer counts.
                Assert.True(Disconnected(c));
                s.Login().Dispose();
            }
        }

        [Fact]
        public void ClientsThatLeaveAtOnceLeaveTheListenerRunning()
        {
            // The backlog holds every connection, so a listener that has ended shows as an
            // unanswered log in rather than a hanging connect.
            using (TestServer s = new TestServer(600, 60))
            {
                // Each Client connects and is disposed at once, fifty in a row, before the login
                // that must still be answered.
                for (int i = 0; i < 50; i++)
                    new Client(s.Port).Dispose();
                s.Login().Dispose();
            }
        }

        [Fact]
        public void IdleSessionIsDisconnected()
        {
            using (TestServer s = new TestServer(5))
            {
                Client c = s.Login();
                // Bounds the wait in Disconnected; c sends nothing after login, so the server is
                // expected to drop it for idleness.
                c.Socket.ReceiveTimeout = 15000;
                Assert.True(Disconnected(c));
            }
        }

        [Fact]
        public void StopDisconnectsEveryClientAndEndsPlayback()
        {
            TestServer s = new TestServer();
            Client a = s.Login(), b = s.Login();
            s.Dispose();
            Assert.True(Disconnected(a));
            Assert.True(Disconnected(b));
            // No playback thread is left to run a command handed on after the stop.
            s.Server.IzvrsiKomanduReprodukcije(new komandaReprodukcije(tipKomande.TPP_REPRODUKCIJA_JACINA, 5));
            // The pause gives any playback thread left time to apply volume 5; jacinaZvuka still
            // at the default 100 shows none did.
            Thread.Sleep(500);
            Assert.Equal(100, s.Server.TrenutnoStanje(tipKomande.TPP_REPRODUKCIJA_SINHRO).jacinaZvuka);
        }
    }
}

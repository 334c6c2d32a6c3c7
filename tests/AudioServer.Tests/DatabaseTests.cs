/*
 * Tests the server's database-backed commands end to end over TCP. Each test starts a TestServer
 * with a fresh database and its own ports, and opens Client connections that send Protokol
 * commands. The answers come back through the Client's overrides into Sid, Error, Ids and Found.
 * Odgovor marks success and Greska a refusal, whose text is checked in Error. Within a test the
 * steps depend on one another: IDs, list order and positions all come from the uploads and edits
 * made before them.
 */
using System.IO;
using Protokol;
using Xunit;

namespace AudioServer.Tests
{
    /// <summary>The jobs that use the database, through a server and a client over TCP.</summary>
    public class DatabaseTests
    {
        [Fact]
        public void LogIn()
        {
            using (TestServer s = new TestServer())
            using (Client c = new Client(s.Port))
            {
                // The wrong password's Greska text reaches c.Error through the Greska override,
                // and the same connection then logs in, so a failed attempt leaves it usable.
                Assert.IsType<Greska>(c.Send(new Prijavljivanje("admin", "wrong", 0)));
                Assert.Equal("Wrong user name or password!", c.Error);
                Assert.IsType<IDSesije>(c.Send(new Prijavljivanje("admin", "admin", 0)));
            }
        }

        [Fact]
        public void Lists()
        {
            using (TestServer s = new TestServer())
            using (Client c = s.Login())
            {
                // A fresh database has no songs and an empty playlist but exactly one account, the
                // one that admin/admin logged into.
                Assert.Empty(c.List(tipKomande.TPP_BAZA));
                Assert.Empty(c.List(tipKomande.TPP_LISTA));
                Assert.Single(c.List(tipKomande.TPP_NALOZI));
                // Upload sends DodavanjePesme, then the raw bytes, then gets the ID by searching
                // for the name and artist.
                long id = c.Upload("Song", "Artist", 100, Harness.Mp3);
                Assert.Equal(new[] { id }, c.List(tipKomande.TPP_BAZA));
                // True adds the song, and position -1 appends it, as the playlist tests show for
                // Dodaj.
                Assert.IsType<Odgovor>(c.Send(new IzmenaListe(true, id, -1, c.Sid)));
                Assert.Equal(new[] { id }, c.List(tipKomande.TPP_LISTA));
            }
        }

        [Fact]
        public void Accounts()
        {
            using (TestServer s = new TestServer())
            using (Client c = s.Login())
            {
                // An account whose message arrives in pieces is added whole.
                Assert.IsType<Odgovor>(c.SendInPieces(new DodavanjeNaloga("user", "pw", 0, c.Sid)));
                // Logging in and disposing at once shows that the account sent in pieces exists
                // with its password.
                s.Login("user", "pw").Dispose();
                // Name search matches substrings, and level -1 means any level: "use" finds user,
                // and with level 1 nothing, since user has level 0. "adm" at level 1 finds the
                // admin, and "" finds both accounts.
                long id = Assert.Single(c.FindAccounts("use", -1));
                Assert.Empty(c.FindAccounts("use", 1));
                Assert.Single(c.FindAccounts("adm", 1));
                Assert.Equal(2, c.FindAccounts("", -1).Count);

                // PretragaPoID with true searches accounts, so Found holds a NalogUBazi whose new
                // name and level are read back.
                Assert.IsType<Odgovor>(c.Send(new IzmenaNaloga(id, "user2", "", 1, c.Sid)));
                c.Send(new PretragaPoID(true, id, c.Sid));
                Assert.Equal("user2", ((NalogUBazi)c.Found).KorisnickoIme);
                Assert.Equal(1, ((NalogUBazi)c.Found).NivoOvlascenja);

                // A new password with a new name and level gets one answer.
                Assert.IsType<Odgovor>(c.Send(new IzmenaNaloga(id, "user3", "pw2", 1, c.Sid)));
                Assert.IsType<RezultatPretrageID>(c.Send(new PretragaPoID(true, id, c.Sid)));
                Assert.Equal("user3", ((NalogUBazi)c.Found).KorisnickoIme);
                s.Login("user3", "pw2").Dispose();

                // With true, BrisanjeIzBaze deletes an account, after which a new connection can
                // no longer log in with it.
                Assert.IsType<Odgovor>(c.Send(new BrisanjeIzBaze(id, true, c.Sid)));
                Assert.IsType<Greska>(new Client(s.Port).Send(new Prijavljivanje("user3", "pw2", 0)));
            }
        }

        [Fact]
        public void SongUploadEditSearchAndDelete()
        {
            using (TestServer s = new TestServer())
            using (Client c = s.Login())
            {
                long id = c.Upload("Name", "Artist", 200, Harness.Mp3);
                long other = c.Upload("Other", "Band", 100, Harness.Mp3);
                // The server stores a song as "Artist - Name.mp3" in the database folder, holding
                // the uploaded bytes unchanged.
                string file = Path.Combine(s.Folder, "Artist - Name.mp3");
                Assert.Equal(Harness.Mp3, File.ReadAllBytes(file));

                Assert.IsType<Odgovor>(c.Send(new IzmenaPesme(id, "New", "Singer", c.Sid)));
                // After the rename, the old name finds nothing, while "ew" and "Sing" match "New"
                // and "Singer" as substrings, even with the search message split.
                Assert.Empty(c.FindSongs("Name", ""));
                Assert.Equal(new[] { id }, c.FindSongs("ew", "Sing", true));

                // A new song of the old name and artist, its message in pieces, leaves the
                // renamed song's file as it is.
                Assert.IsType<PocetakPrenosaPesme>(c.SendInPieces(new DodavanjePesme("Name", "Artist", 10, 3, c.Sid)));
                // Three bytes match the length 3 announced above, which completes the upload, so
                // the third song is found under the old name and artist.
                c.Socket.Send(new byte[] { 1, 2, 3 });
                long again = Assert.Single(c.FindSongs("Name", "Artist"));
                Assert.Equal(Harness.Mp3, File.ReadAllBytes(file));
                Assert.Equal(3, c.FindSongs("", "").Count);
                // False searches songs, and the length 200 given at upload survives the rename.
                c.Send(new PretragaPoID(false, id, c.Sid));
                PesmaUBazi p = (PesmaUBazi)c.Found;
                Assert.Equal("New", p.Naziv);
                Assert.Equal("Singer", p.Izvodjac);
                Assert.Equal(200, p.Duzina);

                // Refused while the song is in the playlist; allowed once it is out of it.
                Assert.IsType<Odgovor>(c.Send(new IzmenaListe(true, other, -1, c.Sid)));
                Assert.IsType<Odgovor>(c.Send(new IzmenaListe(true, id, -1, c.Sid)));
                Assert.IsType<Greska>(c.Send(new BrisanjeIzBaze(id, false, c.Sid)));
                Assert.Equal("Cannot delete item from database!", c.Error);
                Assert.IsType<Odgovor>(c.Send(new IzmenaListe(false, id, 1, c.Sid)));
                Assert.IsType<Odgovor>(c.Send(new BrisanjeIzBaze(id, false, c.Sid)));
                // Deleting a song also deletes its file.
                Assert.False(File.Exists(file));
                Assert.Equal(new[] { again, other }, c.List(tipKomande.TPP_BAZA));
            }
        }

        [Fact]
        public void PlaylistEditing()
        {
            using (TestServer s = new TestServer())
            using (Client op = s.Login())
            {
                long a = op.Upload("A", "X", 100, Harness.Mp3), b = op.Upload("B", "X", 100, Harness.Mp3), c = op.Upload("C", "X", 100, Harness.Mp3);
                Assert.IsType<Odgovor>(op.Send(new DodavanjeNaloga("user", "pw", 0, op.Sid)));
                using (Client user = s.Login("user", "pw"))
                {
                    // A plain user may append but not insert at position 0, which gets its own
                    // error text rather than the rights error that removing and moving get.
                    Assert.IsType<Odgovor>(user.Send(new IzmenaListe(true, a, -1, user.Sid)));
                    Assert.IsType<Greska>(user.Send(new IzmenaListe(true, b, 0, user.Sid)));
                    Assert.Equal("Cannot add song to playlist!", user.Error);
                    user.AssertRefused(new IzmenaListe(false, a, 0, user.Sid));
                    user.AssertRefused(new IzmenaPozPesme(a, 0, 0, user.Sid));
                }
                // Inserting b at 0 puts it before a, and c is appended after a duplicate of a is
                // refused, giving b, a, c.
                Assert.IsType<Odgovor>(op.Send(new IzmenaListe(true, b, 0, op.Sid)));
                Assert.IsType<Greska>(op.Send(new IzmenaListe(true, a, -1, op.Sid)));
                Assert.Equal("There is a duplicate of song in playlist!", op.Error);
                Assert.IsType<Odgovor>(op.Send(new IzmenaListe(true, c, -1, op.Sid)));
                Assert.Equal(new[] { b, a, c }, op.List(tipKomande.TPP_LISTA));

                // The current song (a, moved down by the insert before it) stays.
                Assert.IsType<Greska>(op.Send(new IzmenaListe(false, a, 1, op.Sid)));
                Assert.Equal("Cannot remove the song from playlist!", op.Error);
                // IzmenaPozPesme takes the song, its position and the target: moving a is refused,
                // while moving b from 0 to 2 gives a, c, b.
                Assert.IsType<Greska>(op.Send(new IzmenaPozPesme(a, 0, 2, op.Sid)));
                Assert.IsType<Odgovor>(op.Send(new IzmenaPozPesme(b, 0, 2, op.Sid)));
                Assert.Equal(new[] { a, c, b }, op.List(tipKomande.TPP_LISTA));
                // Removing c at position 1 leaves a, b.
                Assert.IsType<Odgovor>(op.Send(new IzmenaListe(false, c, 1, op.Sid)));
                Assert.Equal(new[] { a, b }, op.List(tipKomande.TPP_LISTA));
            }
        }

        [Fact]
        public void PlainUserIsRefusedOperatorCommands()
        {
            using (TestServer s = new TestServer())
            using (Client op = s.Login())
            {
                Assert.IsType<Odgovor>(op.Send(new DodavanjeNaloga("user", "pw", 0, op.Sid)));
                using (Client user = s.Login("user", "pw"))
                {
                    // Each of these operator commands gets the rights error from a plain user.
                    user.AssertRefused(new DodavanjeNaloga("other", "pw", 1, user.Sid));
                    user.AssertRefused(new BrisanjeIzBaze(0, true, user.Sid));
                    user.AssertRefused(new IzmenaPesme(0, "a", "b", user.Sid));
                    user.AssertRefused(new DodavanjePesme("a", "b", 1, 1, user.Sid));
                    user.AssertRefused(new IzmenaNaloga(1, "admin", "taken", 1, user.Sid));
                    // A plain user changes the own password, with one answer.
                    long own = Assert.Single(op.FindAccounts("user", 0));
                    Assert.IsType<Odgovor>(user.Send(new IzmenaNaloga(own, "user", "pw2", 0, user.Sid)));
                    // A plain user can still list all accounts, the admin and its own.
                    Assert.Equal(2, user.List(tipKomande.TPP_NALOZI).Count);
                }
            }
        }
    }
}

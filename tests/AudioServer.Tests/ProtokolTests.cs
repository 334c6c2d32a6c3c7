/*
 * Checks that Pesma, PesmaUBazi and NalogUBazi come out whole from Primi when their bytes arrive
 * in small pieces. Deliver turns an item into bytes with Posalji and feeds them in pieces into one
 * end of a socket pair while Primi reads the other end on a separate task.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Protokol;
using Xunit;

namespace AudioServer.Tests
{
    /// <summary>The protocol's reads that clients rest on for lists and search results.</summary>
    public class ProtokolTests
    {
        [Fact]
        public void ListAndSearchItemsThatArriveInPiecesAreReadWhole()
        {
            DateTime when = new DateTime(2026, 12, 14, 16, 1, 0);
            Pesma song = Deliver(new Pesma(7, when), new Pesma());
            Assert.Equal(7, song.ID);
            Assert.Equal(when, song.Vreme);
            PesmaUBazi stored = Deliver(new PesmaUBazi(7, "Name", "Artist", 200, when), new PesmaUBazi());
            Assert.Equal("Name", stored.Naziv);
            Assert.Equal("Artist", stored.Izvodjac);
            NalogUBazi account = Deliver(new NalogUBazi(7, "user", 1, when), new NalogUBazi());
            Assert.Equal("user", account.KorisnickoIme);
            Assert.Equal(1, account.NivoOvlascenja);
        }

        /// <summary>Sends p over a slow link and reads it into received.</summary>
        static T Deliver<T>(Parametar p, T received) where T : Parametar
        {
            Socket[] pair = Harness.Pair();
            Task read = Task.Run(() => received.Primi(pair[1]));
            Harness.SendInPieces(pair[0], Harness.Bytes(p.Posalji));
            // A read that waits for bytes that never come fails here after ten seconds instead of
            // hanging the test.
            Assert.True(read.Wait(10000));
            pair[0].Close();
            pair[1].Close();
            return received;
        }
    }
}

/*
 * Tests ListaPesama in memory, without a server. The helpers build a list by appending songs with
 * Dodaj(-1) and read the IDs back in list order through the indexer up to TrenutnaDuzina. Each
 * test then checks one rule on that list: the duplicate window, the maximum length, the current
 * song's position, next and previous, or shuffle.
 */
using System;
using Protokol;
using Xunit;

namespace AudioServer.Tests
{
    /// <summary>The playlist rules that the playlist and playback jobs rest on.</summary>
    public class ListaPesamaTests
    {
        static PesmaUBazi Song(long id)
        {
            return new PesmaUBazi(id, "n", "a", 100, DateTime.Now);
        }

        static ListaPesama List(params long[] ids)
        {
            ListaPesama l = new ListaPesama();
            foreach (long id in ids)
                l.Dodaj(Song(id), -1);
            return l;
        }

        static long[] Ids(ListaPesama l)
        {
            long[] ids = new long[l.TrenutnaDuzina];
            for (int i = 0; i < ids.Length; i++)
                ids[i] = l[i].ID;
            return ids;
        }

        [Fact]
        public void DuplicatesAreRefusedOnlyWithinTheWindow()
        {
            ListaPesama l = List(1, 2, 3, 4, 5);
            l.Duplikati = 2;
            // Dodaj returns the new index, or -1 when the same song is within Duplikati positions:
            // 5 is 1 away from the end and 2 is 1 away from 0, so both are refused. 3 is 3 away
            // from the end and 4 is 3 away from 0, so they go to 5 and 0. With Duplikati at 0, 3
            // is appended at 7.
            Assert.Equal(-1, l.Dodaj(Song(5), -1));
            Assert.Equal(-1, l.Dodaj(Song(2), 0));
            Assert.Equal(5, l.Dodaj(Song(3), -1));
            Assert.Equal(0, l.Dodaj(Song(4), 0));
            l.Duplikati = 0;
            Assert.Equal(7, l.Dodaj(Song(3), -1));
        }

        [Fact]
        public void FullListDropsTheOldestSongButNotTheCurrent()
        {
            ListaPesama l = List(1, 2, 3, 4, 5);
            l.MaksimalnaDuzina = 5;
            // A maximum below the current count of 5 is ignored.
            l.MaksimalnaDuzina = 4;
            Assert.Equal(5, l.MaksimalnaDuzina);
            // The current song is song 1 at position 0, so the oldest other song, 2, is dropped.
            l.Dodaj(Song(6), -1);
            Assert.Equal(new long[] { 1, 3, 4, 5, 6 }, Ids(l));
            l.TrenutnaPozicija = 2;
            // Song 1 is dropped, which shifts the insert at 3 to position 2, and the current song
            // 4 stays.
            l.Dodaj(Song(7), 3);
            Assert.Equal(new long[] { 3, 4, 7, 5, 6 }, Ids(l));
            Assert.Equal(4, l.TrenutnaPesma.ID);
        }

        [Fact]
        public void CurrentSongStaysThroughInsertRemoveAndMove()
        {
            ListaPesama l = List(1, 2, 3, 4);
            l.TrenutnaPozicija = 2;
            // Inserting at 2 gives 1, 2, 5, 3, 4, and removing index 3, the current song, is
            // refused.
            l.Dodaj(Song(5), 2);
            Assert.Equal(3, l.TrenutnaPesma.ID);
            Assert.False(l.Ukloni(3));
            Assert.True(l.Ukloni(0));
            Assert.Equal(3, l.TrenutnaPesma.ID);
            // Moving 2 from 0 to 3 gives 5, 3, 4, 2; later moves shift song 3, and the current
            // position follows it each time.
            l.PromeniPoziciju(0, 3);
            Assert.Equal(new long[] { 5, 3, 4, 2 }, Ids(l));
            Assert.Equal(3, l.TrenutnaPesma.ID);
            l.PromeniPoziciju(1, 0);
            Assert.Equal(0, l.TrenutnaPozicija);
            l.PromeniPoziciju(2, 0);
            Assert.Equal(3, l.TrenutnaPesma.ID);
            l.PromeniPoziciju(0, 1);
            Assert.Equal(3, l.TrenutnaPesma.ID);
            // A position past the end is ignored.
            l.TrenutnaPozicija = 9;
            Assert.Equal(3, l.TrenutnaPesma.ID);
        }

        [Fact]
        public void NextAndPreviousWithAndWithoutRepeat()
        {
            ListaPesama l = List(1, 2, 3);
            // Sledeca and Prethodna move the current song and return it, wrapping at the ends
            // while Ponavljanje is on.
            Assert.Equal(2, l.Sledeca.ID);
            Assert.Equal(3, l.Sledeca.ID);
            Assert.Equal(1, l.Sledeca.ID);
            Assert.Equal(3, l.Prethodna.ID);
            l.Ponavljanje = false;
            // With Ponavljanje off, both stop at the ends with null and leave the current song as
            // it was.
            Assert.Null(l.Sledeca);
            Assert.Equal(3, l.TrenutnaPesma.ID);
            l.TrenutnaPozicija = 0;
            Assert.Null(l.Prethodna);
            Assert.Equal(1, l.TrenutnaPesma.ID);
            Assert.Null(new ListaPesama().Sledeca);
        }

        [Fact]
        public void ShuffleNeverRepeatsTheCurrentSong()
        {
            ListaPesama l = List(1, 2, 3);
            l.SlucajanIzbor = true;
            l.Ponavljanje = false;
            for (int i = 0; i < 20; i++)
            {
                long current = l.TrenutnaPesma.ID;
                // Both directions give a song other than the current one, and never null over 20
                // steps.
                Assert.NotEqual(current, (i % 2 == 0 ? l.Sledeca : l.Prethodna).ID);
            }
            ListaPesama one = List(1);
            one.SlucajanIzbor = true;
            // A one-song list still gives its only song, although it is the current one.
            Assert.Equal(1, one.Sledeca.ID);
        }
    }
}

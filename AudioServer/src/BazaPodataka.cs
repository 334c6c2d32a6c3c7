using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;

namespace AudioServer
{
    /// <summary> Reprezentuje bazu podataka servera.</summary>
    /// <remarks>
    /// 
    /// Tabele baze podataka: 
    ///
    /// Songs
    /// -----
    /// ID(Int32) 
    /// Artist(Text)
    /// Name(Text) 
    /// Location(Text) 
    /// Duration(Int16) 
    /// Modified(DateTime) 
    /// 
    /// Users
    /// -----
    /// ID(Int32) 
    /// UserName(Text) 
    /// Password(Text)
    /// AccessLevel(Byte) 
    /// Modified(DateTime) 
    /// 
    /// Metodi izmena vracaju true ukoliko je akcija uspesno izvrsena, a false u svim ostalim slucajevima.
    /// </remarks>
    public class BazaPodataka
    {
        /** Identifikacija baze. */
        /// <value>Struktura loakcija-konekcija za bazu podataka.</value>
        private string lokacija;
        /// <summary>
        /// The one connection shared by every session thread. It is opened in the constructor and
        /// kept open for the whole life of this object. Every method locks on it, so no two
        /// commands ever run on it at once.
        /// </summary>
        private OleDbConnection konekcija;

        /// <summary>Konstruktor. </summary>
        /// <param name="lok">Lokacija baze.</param>
        /// 
        /// Inicijalizuje novu instancu baze podataka i otvara konekciju ka njoj.
        public BazaPodataka(string lok)
        {
            // Inicijalizuj strukture.
            lokacija = Path.Combine(lok, "database.mdb");
            // Kreiraj string za konekciju ka bazi.
            string konStr = "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + lokacija + ";Mode=Share Deny None;Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;";
            // Stvori konekciju. Nema logovanja.
            konekcija = new OleDbConnection(konStr);
            // Otvori konekciju. Ne zatvarati dok se ne zatvori baza - Jet mod.
            konekcija.Open();
        }  // BazaPodataka.

        /** Akcije nad nalogom. */
        /// <summary> Proverava da li se <b>korisnik</b> sa datim podacima nalazi u bazi. </summary>
        /// <param name="i">Korisnicko ime.</param>
        /// <param name="s">Sifra.</param>
        /// <returns>Vraca identifikator korisnika ukoliko je pronadjen, a -1 u slucaju da nije.</returns>
        public Int64 ProveriKorisnika(string i, string s)
        {
            // Sessions call this from their own threads. The lock serializes commands on the
            // single connection, and it keeps a reader's whole open, read and close inside one
            // holder.
            lock (konekcija)
            {
                // Omoguci parametrizaciju upita.
                OleDbCommand cmd;
                // OLE DB binds ? markers by position and ignores the names given to AddWithValue.
                // Parameters must therefore be added in the same order as the markers.
                cmd = new OleDbCommand("SELECT ID FROM Users WHERE UserName = ? AND Password = ?", konekcija);
        
                // U slucaju unosa SQL komandi u korisnicko ime ili sifru, one se tumace kao cst parametri.
                cmd.Parameters.AddWithValue("@UserName", i);
                cmd.Parameters.AddWithValue("@Password", s);

                try
                {
                    // Proveri da li se korisnik nalazi u bazi i vraca identifikator.
                    object o = cmd.ExecuteScalar();
                    // ExecuteScalar yields null when no row matches. ID is Int32, so the boxed
                    // value is unboxed as int and then widened; unboxing straight to Int64 would
                    // throw. If several rows match, the first ID returned by the query is used.
                    return (o == null) ? -1 : (int) o;
                }
                catch (Exception)
                {
                    // Any database error reads as "not found", so callers cannot tell a failed
                    // query from wrong credentials.
                    return -1;
                }
            }
        }  // ProveriKorisnika().

        /// <summary> Dodaje nov nalog u bazu podataka. </summary>
        /// <param name="n">Nalog koji se dodaje u bazu.</param>
        /// <returns>Vraca true ukoliko je uspesno, u suprotnom false.</returns>
        public bool DodajNalog(Protokol.NalogUBazi n)
        {
            lock (konekcija)
            {
                OleDbCommand cmd;
                // The parameters below follow this column list: UserName, Password, AccessLevel,
                // Modified. ID is not listed, so the database assigns it. Modified is always the
                // server's local time of insertion.
                cmd = new OleDbCommand("INSERT INTO Users ([UserName], [Password], [AccessLevel], [Modified]) VALUES ( ?, ?, ?, ? )", konekcija);
        
                // Dodaj parametre naloga.
                cmd.Parameters.AddWithValue("@UserName", n.KorisnickoIme);
                cmd.Parameters.AddWithValue("@Password", n.Sifra);
                cmd.Parameters.AddWithValue("@AccessLevel", n.NivoOvlascenja);
                cmd.Parameters.AddWithValue("@Modified", DateTime.Now);
        
                try
                {
                    // Izvrsi komandu. Baca izuzetak u slucaju nevalidnog unosa ili rada servera.
                    return (cmd.ExecuteNonQuery() > 0);
                }
                catch (Exception e)
                {
                    // Prosledi false ukoliko nije ispravno izvrsena komanda.
                    return false;
                }
            }
        }  // DodajNalog().

        /// <summary>
        /// Updates the name and access level of one account and stamps Modified with the current
        /// time. The password changes only through PromeniSifru. Returns false when no row has this
        /// ID or when the statement fails.
        /// </summary>
        public bool PromeniNalog(Int64 id, string ni, int nn)
        {
            lock (konekcija)
            {
                OleDbCommand cmd;
                cmd = new OleDbCommand("UPDATE Users SET [UserName] = ?, [AccessLevel] = ?, [Modified] = ? WHERE ID = ?", konekcija);
        
                // Dodaj parametre naloga.
                cmd.Parameters.AddWithValue("@UserName", ni);
                cmd.Parameters.AddWithValue("@AccessLevel", nn);
                cmd.Parameters.AddWithValue("@Modified", DateTime.Now);
                // The ID marker comes last in the statement, so it must be added last.
                cmd.Parameters.AddWithValue("@ID", id);
        
                try
                {
                    // Specificiraj da se menja jedan zapis (ID je u pitanju).
                    return (cmd.ExecuteNonQuery() > 0);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }  // PromeniNalog().

        /// <summary>
        /// Sets only the password. Unlike PromeniNalog, this leaves Modified as it was.
        /// </summary>
        public bool PromeniSifru(Int64 id, string ns)
        {
            lock (konekcija)
            {
                OleDbCommand cmd;
                cmd = new OleDbCommand("UPDATE Users SET [Password] = ? WHERE ID = ?", konekcija);
        
                // Dodaj parametre naloga.
                cmd.Parameters.AddWithValue("@Password", ns);
                cmd.Parameters.AddWithValue("@ID", id);
        
                try
                {
                    // Specificiraj da se menja jedan zapis (ID je u pitanju).
                    return (cmd.ExecuteNonQuery() > 0);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }  // PromeniSifru().

        /// <summary>
        /// False both when the ID does not exist and when the delete fails.
        /// </summary>
        public bool ObrisiNalog(Int64 id)
        {
            lock (konekcija)
            {
                OleDbCommand cmd;
                cmd = new OleDbCommand("DELETE FROM Users WHERE ID = ?", konekcija);
                cmd.Parameters.AddWithValue("@ID", id);
        
                try
                {
                    // Specificiraj da se menja jedan zapis (ID je u pitanju).
                    return (cmd.ExecuteNonQuery() > 0);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }  // ObrisiNalog().

        /// <summary> Vraca nalog sa datim identifikatorom. </summary>
        /// <param name="id">Identifikator naloga.</param>
        /// <returns>Nalog za zadati identifikator alternativno Null za neuspesnu operaciju.</returns>
        public Protokol.NalogUBazi VratiNalog(Int64 id)
        {
            lock (konekcija)
            {
                OleDbDataReader r = null;
                OleDbCommand cmd;
                // SELECT * relies on the column order of Users: 0 ID, 1 UserName, 2 Password, 3
                // AccessLevel, 4 Modified. Reordering the table breaks the ordinals below.
                cmd = new OleDbCommand("SELECT * FROM Users WHERE ID = ?", konekcija);
                cmd.Parameters.AddWithValue("@ID", id);
        
                try
                {
                    r = cmd.ExecuteReader();
                    Protokol.NalogUBazi nal = null;
                    if (r.Read())
                    {
                        // Column 2 is skipped, so the account built here never carries the
                        // password. GetByte requires AccessLevel to stay a Byte column.
                        nal = new Protokol.NalogUBazi(r.GetInt32(0), r.GetString(1), r.GetByte(3), r.GetDateTime(4));
                    }
                    // The reader is closed before the lock is released. The connection takes no
                    // other command while a reader is open on it.
                    r.Close();
                    return nal;
                }
                catch (Exception e)
                {
                    if (r != null)
                    {
                        r.Close();
                    }
                    // A read failure, including a type mismatch in the Get calls, returns null
                    // just like a missing ID.
                    return null;
                }
            }
        }  // VratiNalog().

        /** Akcije nad pesmom. */
        /// <summary> Dodaje novu pesmu u bazu podataka. </summary>
        /// <param name="p">Pesma koja se dodaje u bazu.</param>
        /// <returns>Vraca true ukoliko je uspesno, u suprotnom false.</returns>
        public bool DodajPesmu(Protokol.PesmaUBazi p)
        {
            lock (konekcija)
            {
                OleDbCommand cmd;
                // The parameters below follow this column order. ID is left for the database to
                // assign, and Modified is the time of insertion.
                cmd = new OleDbCommand("INSERT INTO Songs (Artist, Name, Location, Duration, Modified) VALUES ( ?, ?, ?, ?, ? )", konekcija);
        
                // Dodaj parametre pesme.
                cmd.Parameters.AddWithValue("@Artist", p.Izvodjac);
                cmd.Parameters.AddWithValue("@Name", p.Naziv);
                cmd.Parameters.AddWithValue("@Location", p.Lokacija);
                cmd.Parameters.AddWithValue("@Duration", p.Duzina);
                cmd.Parameters.AddWithValue("@Modified", DateTime.Now);
        
                try
                {
                    // Dodaj i vrati ispravan rezultat.
                    return (cmd.ExecuteNonQuery() > 0);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }  // DodajPesmu().

        /// <summary> Menja podatke o pesmi za zadati identifikator. </summary>
        /// <param name="id">identifikator pesme.</param>
        /// <param name="nn">Novi naziv pesme.</param>
        /// <param name="ni">Novi izvodjac.</param>
        /// <returns>True za uspesnu promenu informacija.</returns>
        public bool PromeniPesmu(Int64 id, string nn, string ni)
        {
            lock (konekcija)
            {
                OleDbCommand cmd;
                // Artist takes ni and Name takes nn, matching the marker order rather than the
                // order of the method's arguments.
                cmd = new OleDbCommand("UPDATE Songs SET Artist = ?, Name = ?, Modified = ? WHERE ID = ?", konekcija);
        
                // Dodaj parametre pesme.
                cmd.Parameters.AddWithValue("@Artist", ni);
                cmd.Parameters.AddWithValue("@Name", nn);
                cmd.Parameters.AddWithValue("@Modified", DateTime.Now);
                cmd.Parameters.AddWithValue("@ID", id);
        
                try
                {
                    // Promeni u bazi i vrati ispravan rezultat.
                    return (cmd.ExecuteNonQuery() > 0);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }  // PromeniPesmu().

        /// <summary> Brise datu pesmu. </summary>
        /// <param name="id">ID pesme.</param>
        /// <returns>True za uspesno brisanje pesme.</returns>
        public bool ObrisiPesmu(Int64 id)
        {
            lock (konekcija)
            {
                OleDbCommand cmd;
                cmd = new OleDbCommand("DELETE FROM Songs WHERE ID = ?", konekcija);
                cmd.Parameters.AddWithValue("@ID", id);
        
                try
                {
                    // Izbrisi pesmu i verati rezultat.
                    return (cmd.ExecuteNonQuery() > 0);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }  // ObrisiPesmu().

        /// <summary> Vraca pesmu za dati identifikator. </summary>
        /// <param name="id">Identifikator trazene pesme.</param>
        /// <returns>Pesma za datim identifikatorom misto Null za neuspesno.</returns>
        public Protokol.PesmaUBazi VratiPesmu(Int64 id)
        {
            lock (konekcija)
            {
                OleDbDataReader r = null;
                OleDbCommand cmd;
                // SELECT * relies on the Songs column order: 0 ID, 1 Artist, 2 Name, 3 Location, 4
                // Duration, 5 Modified.
                cmd = new OleDbCommand("SELECT * FROM Songs WHERE ID = ?", konekcija);
                cmd.Parameters.AddWithValue("@ID", id);
        
                // Dohvati komandu.
                try
                {
                    // Nadji zapis u bazi.
                    r = cmd.ExecuteReader();
                    Protokol.PesmaUBazi pes = null;
                    // The constructor takes the name before the artist, hence ordinal 2 before 1.
                    if (r.Read())
                    {
                        // Kreiraj identifikovanu pesmu i popuni podacima.
                        pes = new Protokol.PesmaUBazi(r.GetInt32(0), r.GetString(2), r.GetString(1), r.GetInt16(4), r.GetDateTime(5));
                        // Location is not a constructor argument, so it is set afterwards.
                        // BrisanjeIzBaze uses it to find the file to delete.
                        pes.Lokacija = r.GetString(3);
                    }
                    r.Close();
                    return pes;
                }
                catch (Exception e)
                {
                    if (r != null)
                    {
                        r.Close();
                    }
                    return null;
                }
            }
        }  // VratiPesmu().

        /** Metode spiskova. */
        /// <summary> Kreira spisak svih naloga. </summary>
        /// <param name="lista">Lista koja treba biti popunjena sa svim nalozima.</param>
        public void SpisakNaloga(ArrayList lista)
        {
            lock (konekcija)
            {
                OleDbDataReader r = null;
                OleDbCommand cmd;
                // Only ID and Modified are read; clients fetch the other fields by ID. On an error
                // the list keeps the rows added before the failure, and the caller is not told.
                cmd = new OleDbCommand("SELECT ID, Modified FROM Users ORDER BY UserName ASC", konekcija);
                try
                {
                    r = cmd.ExecuteReader();
                    // Napravi nalog za svaki zapis i dodaj u spisak.
                    while (r.Read())
                    {
                        lista.Add(new Protokol.Nalog(r.GetInt32(0), r.GetDateTime(1)));
                    }
                    r.Close();
                }
                catch (Exception e)
                {
                    // Zatvori citac.
                    if (r != null)
                    {
                        r.Close();
                    }
                }
            }
        }  // SpisakNaloga().

        /// <summary>
        /// Same contract as SpisakNaloga: ID and Modified only, ordered by artist and then title.
        /// Errors are swallowed and may leave a partial list.
        /// </summary>
        public void SpisakPesama(ArrayList lista)
        {
            lock (konekcija)
            {
                OleDbDataReader r = null;
                OleDbCommand cmd;
                // Sve pesme
                cmd = new OleDbCommand("SELECT ID, Modified FROM Songs ORDER BY Artist ASC, Name ASC", konekcija);
                try
                {
                    r = cmd.ExecuteReader();
                    // Napravi pesmu za svaki zapis i dodaj u spisak.
                    while (r.Read())
                    {
                        lista.Add(new Protokol.Pesma(r.GetInt32(0), r.GetDateTime(1)));
                    }
                    r.Close();
                }
                catch (Exception e)
                {
                    // Zatvori citac.
                    if (r != null)
                    {
                        r.Close();
                    }
                }
            }
        }  // SpisakPesama().

        /// <summary> Vrsi pretragu u bazi za zadatim nalozima. </summary>
        /// <param name="i">Korisnicko ime.</param>
        /// <param name="n">Nivo ovlascenja.</param>
        /// <param name="lista">Lista sa rezultatima.</param>
        public void PretragaNaloga(string i, int n, ArrayList lista)
        {
            lock (konekcija)
            {
                OleDbDataReader r = null;
                // Omoguci pretragu za sva ovlascenja vece od datog.
                char ch = (n == -1) ? '>' : '=';
                OleDbCommand cmd;
                // The operator is the only text concatenated into the SQL, and it is one of two
                // fixed characters. With n == -1 the condition becomes AccessLevel > -1, which
                // every Byte value meets, so all levels match. Any other n matches that level
                // exactly.
                cmd = new OleDbCommand("SELECT ID, Modified FROM Users WHERE UserName LIKE ? AND AccessLevel " + ch + " ? ORDER BY UserName ASC", konekcija);
                // Wrapping in % gives a substring match: "ana" becomes "%ana%". An empty name
                // gives "%%", which matches every non-null name. Any % or _ typed by the client
                // acts as a LIKE wildcard.
                cmd.Parameters.AddWithValue("@UserName", "%" + i + "%");
                cmd.Parameters.AddWithValue("@AccessLevel", n);
        
                try
                {
                    r = cmd.ExecuteReader();
                    // Napravi nalog za svaki zapis i dodaj u spisak.
                    while (r.Read())
                    {
                        lista.Add(new Protokol.Nalog(r.GetInt32(0), r.GetDateTime(1)));
                    }
                    r.Close();
                }
                catch (Exception e)
                {
                    // Zatvori citac.
                    if (r != null)
                    {
                        r.Close();
                    }
                }
            }
        }  // PretragaNaloga().

        /// <summary> Vrsi pretragu u bazi za zadatim pesmama. </summary>
        /// <param name="n">Naziv pesme.</param>
        /// <param name="i">Izvodjac.</param>
        /// <param name="lista">Lista sa rezultatima.</param>
        public void PretragaPesama(string n, string i, ArrayList lista)
        {
            lock (konekcija)
            {
                OleDbDataReader r = null;
                OleDbCommand cmd;
                // Artist comes first in the WHERE clause, so its parameter is added first, even
                // though the method takes the title first.
                cmd = new OleDbCommand("SELECT ID, Modified FROM Songs WHERE Artist LIKE ? AND Name LIKE ? ORDER BY Artist ASC, Name ASC", konekcija);
                cmd.Parameters.AddWithValue("@Artist", "%" + i + "%");
                cmd.Parameters.AddWithValue("@Name", "%" + n + "%");
        
                try
                {
                    r = cmd.ExecuteReader();
                    // Napravi pesmu za svaki zapis i dodaj u spisak.
                    while (r.Read())
                    {
                        lista.Add(new Protokol.Pesma(r.GetInt32(0), r.GetDateTime(1)));
                    }
                    r.Close();
                }
                catch (Exception e)
                {
                    // Zatvori citac.
                    if (r != null)
                    {
                        r.Close();
                    }
                }
            }
        }  // PretragaPesama().
    }  // Klasa BazaPodataka.
}

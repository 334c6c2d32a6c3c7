using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Collections;
using System.Threading;

namespace AudioServer
{
    /// <summary> Reprezentuje sesiju sa jednim korisnikom. </summary>
    /// 
    /// Sesija sluzi za komunikaciju sa klijentima koji zele da pristupe serveru.
    /// Ona u sebe ukljucuje taj tok komunikacije, ali i izvrsava odgovarajuce akcije na serveru (koje su prosledjene njoj od strane klijenta). Na ovaj nacin ona
    /// predstavlja kontrolera za server, koji je model u MVC paternu.
    public class Sesija : AdapterServerKomandi
    {
        /// <value>Sledeci slobodan identifikator za sesiju .</value>
        /// <remarks>Inkrementira se pri svakom novom stvaranju sesije.</remarks>
        static long sledeciId;
    
        /// <value>Identifikator za trenutnu sesiju.</value>
        private long sid;
    
        /// <value>Identifikator za korisnika (nalog u bazi podataka).</value>
        private long korisnik;
    
        /// <value>Nivo ovlascenja sesije (korisnika).</value>
        private int nivoOvlascenja;
    
        /// <value>Izvrsna nit sesije. Pruza se osluskivanje ka svakoj akciji koju skaljda klijent.</value>
        private Thread nit;
    
        /// <value>Soket za komunikaciju sa klijentima.</value>
        private Socket soket;
    
        /// <value>Soket za obavestavanje klijenta o stanju. Koristi se povezani UDP tok.</value>
        private Socket portStanja;
    
        /// <value>Preostalo vreme za aktivnost sesije.</value>
        private short preostaloVreme;
    
        /// <value>Da li je sesija zavrsena.</value>
        bool zatvorena;
    
        /// <value>Server u okviru kojeg je sesija.</value>
        private Server server;

        /// <summary> Konstruktor. </summary>
        /// <param name="s">Soket.</param>
        /// <param name="srv">Server.</param>
        /// 
        /// Konstruise instancu sesije, sa odgovarajucim identifikatorom.
        public Sesija(Socket s, Server srv)
        {
            soket = s;
            // sledeciId is post-incremented below, so the first session gets SID 0.
            server = srv;
        
            // Postavi ispravan identifikator.
            sid = sledeciId++;
        
            // Postavi preostalo vreme prema postavkama sistema.
            preostaloVreme = server.Podesavanja.VremeSesije;
        
            // Stvori soket za prenos obavestenja o stanju (povezani, UDP).
            portStanja = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Status datagrams go to the same host as the TCP client, but on the port from the
            // settings, not the client's own port. Connect on UDP only fixes the destination; no
            // packet is exchanged.
            portStanja.Connect(new IPEndPoint(((IPEndPoint) soket.RemoteEndPoint).Address, server.Podesavanja.PortStanja));
        
            // Stvori nit za obradu komandi od strane sesije.
            nit = new Thread(new ThreadStart(this.ObradaKomandi));
            // The thread is started last, so ObradaKomandi sees every field already set.
            nit.Start();
        }

        /** Obrada komandi. */
        /// <summary> Metoda izvrsne niti. Akcije klijenta se izvrsavaju na serveru. </summary>
        /// 
        /// U ovom metodu se svaka komanda klijenta izvrsava na serveru. ovaj projekat je baziran
        /// na TCP-u sto znaci da svaka komanda ceka odgovor od servera pre naredne komande. Prema tome
        /// server ovde proverava da li je dosao do njega zahtev od klijenta, izvrsava ga (ako ima ovlascenja)
        /// i salje klijentu potvrdu ili odgovor, sa svim relevantnim informacijama unutar.
        public void ObradaKomandi()
        {
            // Regulisi zatvaranje promenljivom u slucaju da je prekinuta veza sa klijentom.
            while (!zatvorena)
            {
                  // Pokusaj primiti komandu za obraditi.

                 try
                 {
                      // Primi zaglavlje komande i formiraj komandu od nje.
                      Protokol.ZaglavljeKomande zk;
                      // Reading the header first lets NapraviKomandu pick the command type before
                      // the body is received.
                      zk = new Protokol.ZaglavljeKomande();
                      zk.Primi(soket);

                      Protokol.Komanda komanda = Protokol.Komanda.NapraviKomandu(zk);
                      // An exception here or inside Izvrsi lands in the catch and ends the
                      // session. The activity timer is reset only after a command completes.
                      komanda.Primi(soket);

                      // Izvrsi komandu.
                      komanda.Izvrsi(this);

                      // Resetuj tajmer aktivnosti za sesiju.
                      preostaloVreme = server.Podesavanja.VremeSesije;
                 }
                 catch (Exception e)
                 {
                      // Prekinuta veza sa serverom. Zatvori soket i sesiju.
                      PrekidVeze();
                 }
            }
        }  /* Obrada komandi. */

        /** AdapterServerKomandi. */
        /// <summary> Prijavljuje klijenta na sistem. </summary>
        /// <param name="ki">Korisnicko ime.</param>
        /// <param name="s">Sifra.</param>
        ///
        /// Metoda proverava da li se u bazi podataka nalazi nalog sa zadatim korisnickim imenom
        /// i lozinkom. Ako ga pronadje, dodeljuje se nivo ovlascenja iz naloga sesiji i salje se
        /// ispravan identifikator sesije nazad klijentu. U suprotnom se salje klijentu poruka o gresci
        /// pri prijavi.
        override public void Prijavljivanje(string ki, string s)
        {
            // -1 stands for both wrong credentials and a database error.
            Int64 id = server.Baza.ProveriKorisnika(ki, s);
            if (id < 0)
            {
                // Nije pronadjen korisnik. Posalji klijentu poruku o gresci.
                Protokol.Komanda k = new Protokol.Greska("Wrong user name or password!", sid);
                k.Posalji(soket);
                return;
            }
        
            // Korisnik pronadjen. Postavi identifikator za korisnika.
            this.korisnik = id;
                    
            // Preuzmi nivo ovlascenja iz naloga.
        
            this.nivoOvlascenja = server.Baza.VratiNalog(id).NivoOvlascenja;
        
            // Posalji ispravan identifikator.
            Protokol.Komanda odg = new Protokol.IDSesije(sid, id, server.Podesavanja.VremeSesije);
            // If VratiNalog returned null above, the NullReferenceException reaches ObradaKomandi
            // and closes the session before this reply is sent.
            odg.Posalji(soket);
        }  /* Prijavljivanje(). */
    
        /// <summary> Prekida se veza sa klijentom, <i>sesija se zatvara</i>. </summary>
        /// 
        /// Metoda zatvara sesiju i zaustavlja njenu izvrsnu nit. IZhodi van petlje i izvrsne niti.
        /// To oslobadja resurse koje je sesija zauzimala.
        override public void PrekidVeze()
        {
            // The server drops the session first, then both sockets close. Closing soket makes a
            // Receive blocked in ObradaKomandi throw, and that catch calls PrekidVeze a second
            // time.
            server.ZatvoriSesiju(this);

            soket.Close();
            portStanja.Close();
        
            // Da bi se uzelo u obzir da se izlazi i ne od klijenta (npr. preko vremena).
            zatvorena = true;
        }

        /// <summary>
        /// dod selects adding or removing. When adding, non-admins may only pass poz -1; any other
        /// position needs NOK_ADMIN. Removal goes by poz alone.
        /// </summary>
        override public void IzmenaListe(bool dod, Int64 id, Int64 poz)
        {
            Protokol.Komanda kom;
            // Proveri da li je dodavanje ili brisanje u pitanju.
            if (dod)
            {
                // Metoda za dodavanje.
            
                // Ucitaj zapis iz baze koji odgovara zadatom ID-u.
                Protokol.PesmaUBazi pes = server.Baza.VratiPesmu(id);
            
                // Za dodavanje je dovoljan korisnik sa nivoom korisnika.
                if (pes == null || (poz != -1 && nivoOvlascenja < (int) Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
                {
                    // A missing song and insufficient rights get the same error.
                    kom = new Protokol.Greska("Cannot add song to playlist!", sid);
                }
                else
                {
                    // Pokusaj izvrsiti dodavanje.
                    if (server.Lista.Dodaj(pes, (int) poz) >= 0)
                    {
                        // Potvrdi da je dodato.
                        kom = new Protokol.Odgovor(sid);
                        server.OsvezavanjeStanja(Protokol.tipKomande.TPP_REPRODUKCIJA_TREN_PESMA);
                    }
                    else
                    {
                        kom = new Protokol.Greska("There is a duplicate of song in playlist!", sid);
                    }
                }
            }
            else
            {
                // Proveri ovlascenja korisnika.
                if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
                {
                    // ProveriOvlascenja has already sent the error; returning keeps one reply per
                    // command.
                    return;
                }
            
                if (server.Lista.Ukloni((int) poz))
                {
                    // Potvrdi da je uspesno uklonjeno.
                    kom = new Protokol.Odgovor(sid);
                    server.OsvezavanjeStanja(Protokol.tipKomande.TPP_REPRODUKCIJA_TREN_PESMA);
                }
                else
                {
                    kom = new Protokol.Greska("Cannot remove the song from playlist!", sid);
                }
            }
            kom.Posalji(soket);
        }  // IzmenaListe().

        override public void IzmenaPozListe(Int64 id, Int64 sp, Int64 np)
        {
            // Proveri da li korisnik ima ovlascenja.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
        
            Protokol.Komanda kom;
            // Dohvati stavku na datoj poziciji.
            Protokol.PesmaUBazi pes = server.Lista[(int) sp];
        
            // Ispitaj da li je zadati ID iz baze podataka jednak ID-u pesme na datoj poziciji.
            // Time se obezbedjuje da pozicija promenljivih nije prosla u izmedjuvremenu.
            if (pes == null || pes.ID != id)
            {
                // Nothing is moved when the position is empty or now holds another song.
                kom = new Protokol.Greska("Cannot change position of the song i playlist!", sid);
            }
            else
            {
                server.Lista.PromeniPoziciju((int) sp, (int) np);
            
                // Posalji potvrdu da je uspesno premesteno.
                kom = new Protokol.Odgovor(sid);
                server.OsvezavanjeStanja(Protokol.tipKomande.TPP_LISTA_PROMENA_POZICIJE);
            }
            kom.Posalji(soket);
        }  // IzmenaPozListe().

        /** AdapterServerKomandi. */
        /// <summary> Salje spisak trazenog tipa klijentu. </summary>
        /// <param name="t">Tip spiska.</param>
        ///
        /// Serijalizuje spisak tako da moze biti dostavljen klijentu preko soketa. U slucaju nemogucnosti kreiranja
        /// spiska trazenog tipa, klijentu se salje poruka o gresci.
        override public void PregledSpiska(Protokol.tipKomande t)
        {
            Protokol.Komanda kom;
            ArrayList spisak = new ArrayList();

            switch (t)
            {
                // Izvrsi pretragu prema zadatom tipu i napravi odgovarajucu komandu.
                
                case (Protokol.tipKomande.TPP_LISTA):

                    kom = new Protokol.SpisakListePesama(sid);
                    server.Lista.PopuniSpisakZaSlanje(spisak);
                    break;
                
                case (Protokol.tipKomande.TPP_NALOZI):

                    kom = new Protokol.SpisakNaloga(sid);
                    server.Baza.SpisakNaloga(spisak);
                    break;

                case (Protokol.tipKomande.TPP_BAZA):

                    kom = new Protokol.SpisakPesama(sid);
                    server.Baza.SpisakPesama(spisak);
                    break;

                // An unknown type still gets a reply: an error with nothing packed into it, since
                // spisak stays empty.
                default:
                    kom = new Protokol.Greska("Unknown Error!", sid);
                    break;
            }

            // Upakuj i posalji.
            foreach (Protokol.Parametar par in spisak)
            {
                // Every list fills spisak with Parametar objects. An element of another type would
                // throw here and end the session.
                kom.Upakuj(par);
            }
            kom.Posalji(soket);
        }  // PregledSpiska().

        /** AdapterServerKomandi. */
        override public void DodavanjePesme(string ime, string izv, short duz, int vel)
        {
            // Proveri ovlascenja sesije.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
            // Server prima zadati broj octeta, konkretno pesmu i smesta je u svoj fajl sistem.
    
            // Kreiranje naziva fajla. Format: izvodjac - ime.mp3 (podrazumevan format mp3).
            string fnaziv = Path.Combine(server.Podesavanja.LokacijaBaze, NazivFajla(izv + " - " + ime + ".mp3"));
            // Fajl postojece pesme se ne prepisuje: nova dobija redni broj u nazivu.
            for (int n = 1; File.Exists(fnaziv); n++)
                fnaziv = Path.Combine(server.Podesavanja.LokacijaBaze, NazivFajla(izv + " - " + ime + " (" + n + ").mp3"));
    
            // Posalji odgovor da je prijem pesme otpoceo.
            Protokol.Komanda poc = new Protokol.PocetakPrenosaPesme(sid);
            // By this point fnaziv names a file that did not exist. With "A - B.mp3" taken, the
            // loop tries "A - B (1).mp3", then "(2)", and so on. NazivFajla also replaces path
            // separators, so the name stays inside LokacijaBaze. The start reply goes out before
            // any song bytes are read.
            poc.Posalji(soket);
    
            // Otvaranje ulaznog toka za pisanje.
            FileStream fs = new FileStream(fnaziv, FileMode.Create);
    
            // Priprema za primanje segmenata tokova.
            int velSeg = Protokol.DodavanjePesme.VelicinaSegmenta;
            byte[] niz = new byte[velSeg];

            try
            {
                // Primi i zapisi sve segmente pesme.
                int prenet = 0;
                // vel is the byte count announced by the client. With vel 0 or less the loop is
                // skipped, and an empty file is still created and recorded.
                while (prenet < vel)
                {
                    int velPrijema = vel - prenet;
                    // Each request is capped at one segment and at what is left. With vel 10000
                    // and a 4096-byte segment, the requests are 4096, 4096 and 1808. Receive may
                    // return fewer bytes than asked, so progress is counted by p.
                    if (velPrijema > velSeg)
                    {
                        velPrijema = velSeg;
                    }
                    int p = soket.Receive(niz, velPrijema, SocketFlags.None);
                    // 0 means the peer closed the connection. Without this check the loop would
                    // never end.
                    if (p == 0)
                    {
                        // Klijent je zatvorio vezu pre kraja prenosa.
                        throw new IOException("Veza je prekinuta.");
                    }

                    fs.Write(niz, 0, p);
                    prenet += p;
                }
                // The file is closed before the row is added, so the stored location always names
                // a complete file.
                fs.Close();
                // Nakon prenosa svih segmenata, zavrseno je primanje.

                // Nova pesma je prosledjena serveru i sacuvana je. 
                Protokol.PesmaUBazi pes = new Protokol.PesmaUBazi(ime, izv, fnaziv, duz, DateTime.Now);
                server.Baza.DodajPesmu(pes);
            }
            catch (Exception e)
            {
                // Greska pri prenosu / zapisu. 
                fs.Close();
                // A failure while receiving or writing removes the partial file, and no row is
                // added for it. The exception stops here and does not reach ObradaKomandi.
                File.Delete(fnaziv);
            }
        }  // DodavanjePesme().

        override public void DodavanjeNaloga(string ime, string sifra, int nivo)
        {
            // Proveri da li korisnik ima ovlascenja.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
        
            // Formiranje novog naloga.
            Protokol.NalogUBazi nal = new Protokol.NalogUBazi(ime, sifra, nivo, DateTime.Now);
            Protokol.Komanda kom;
            if (server.Baza.DodajNalog(nal))
            {
                // Nalog je uspesno dodat.
                kom = new Protokol.Odgovor(sid);
            }
            else
            {
                kom = new Protokol.Greska("Cannot add new account in database!", sid);
            }
            kom.Posalji(soket);
        }  // DodavanjeNaloga().

        override public void BrisanjeIzBaze(bool nalog, Int64 id)
        {
            // Proveri da li korisnik ima ovlascenja.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
        
            Protokol.PesmaUBazi pes;
            bool obrisano = false;
        
            // Izvrsi odgovarajucu akciju.
            if (nalog)
            {
                // Akcija na nalogu.
                obrisano = server.Baza.ObrisiNalog(id);
            }
            else
            {
                // Akcija na pesmi.
            
                // Prvo ispitaj da li pesma postoji i da li se nalazi u listi reprodukcije.
                pes = server.Baza.VratiPesmu(id);
                // A song still in the playlist is not deleted, and the client gets the generic
                // error.
                if (pes != null && !server.Lista.PostojiPesma(id))
                {
                    try
                    {
                        // The row is removed first, and obrisano is taken from that. An exception
                        // from File.Delete is swallowed and does not change the reply.
                        obrisano = server.Baza.ObrisiPesmu(id);
                        File.Delete(pes.Lokacija);
                    }
                    catch
                    { }
                }
            }
            Protokol.Komanda  kom;
            if (obrisano)
            {
                kom = new Protokol.Odgovor(sid);
            }
            else
            {
                kom = new Protokol.Greska("Cannot delete item from database!", sid);
            }
            kom.Posalji(soket);
        }  // BrisanjeIzBaze().

        /** AdapterServerKomandi. */
        override public void IzmenaPesme(Int64 id, string nIme, string nIzv)
        {
            // Proveri da li korisnik ima ovlascenja.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
    
            Protokol.Komanda kom;
            if (server.Baza.PromeniPesmu(id, nIme, nIzv))
            {
                kom = new Protokol.Odgovor(sid);
            }
            else
            {
                kom = new Protokol.Greska("Cannot change song information!", sid);
            }
            kom.Posalji(soket);
        }  // IzmenaPesme().

        /// <summary>
        /// An empty ns leaves the password alone. A session may change its own password; another
        /// account's password, and any name or level, need NOK_ADMIN.
        /// </summary>
        override public void IzmenaNaloga(Int64 id, string ni, string ns, int nn)
        {
            Protokol.Komanda kom;
            // Izvrsi odgovarajucu akciju.
            if (ns.Length != 0)
            {
                // Korisnik zeli promeniti sifru. Tudju sifru menja samo operater.
                if (id != korisnik && !ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
                {
                    return;
                }
                if (server.Baza.PromeniSifru(id, ns))
                {
                    kom = new Protokol.Odgovor(sid);
                }
                else
                {
                    kom = new Protokol.Greska("Cannot change password!", sid);
                }
                // Jedan odgovor po komandi: operateru se odgovara tek posle izmene parametara.
                if (kom is Protokol.Greska || nivoOvlascenja < (int) Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN)
                {
                    // A non-admin gets the password result and stops here. An admin goes on only
                    // after success and receives a single reply covering both changes.
                    kom.Posalji(soket);
                    return;
                }
            }

            // Proveri da li korisnik ima ovlascenja za promenu parametara.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                // Reached by a non-admin only with an empty ns; the check sends the error.
                return;
            }
        
            if (server.Baza.PromeniNalog(id, ni, nn))
            {
                kom = new Protokol.Odgovor(sid);
            }
            else
            {
                kom = new Protokol.Greska("Cannot change account information!", sid);
            }
            kom.Posalji(soket);
        }  // IzmenaNaloga().

        override public void Reprodukcija(Protokol.tipKomande kom)
        {
            // Proveri ovlascenja ukoliko je akcija promena statusa (sve akcije osim osvezavanja tajmera).
            if (kom != Protokol.tipKomande.TPP_REPRODUKCIJA_SINHRO && !ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
        
            // Formiraj i posalji server komandu reprodukciji.
            komandaReprodukcije daljeKom = new komandaReprodukcije(kom, 0);
            // vrednost is 0 because these commands carry no argument. The reply follows once the
            // server has taken the command.
            server.IzvrsiKomanduReprodukcije(daljeKom);
                
            // Posalji odgovor.
            Protokol.Komanda odg = new Protokol.Odgovor(sid);
            odg.Posalji(soket);
        }  // Reprodukcija().

        override public void PromenaReprodukcije(Protokol.tipKomande t, int vr)
        {
            // Proveri ovlascenja korisnika.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }

            // Formiraj i posalji server komandu promeni reprodukciji.
            komandaReprodukcije daljeKom = new komandaReprodukcije(t, vr);
            server.IzvrsiKomanduReprodukcije(daljeKom);
        
            // Posalji odgovor.
            Protokol.Komanda odg = new Protokol.Odgovor(sid);
            odg.Posalji(soket);
        }  // PromenaReprodukcije().

        override public void PodesavanjeListe(bool ponavljanje, bool slIzbor, int duplikati, int duzina)
        {
            // Proveri da li korisnik ima ovlascenja.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
        
            server.Lista.Ponavljanje = ponavljanje;
            server.Lista.SlucajanIzbor = slIzbor;
            server.Lista.Duplikati = duplikati;
            server.Lista.MaksimalnaDuzina = duzina;
        
            // Posalji odgovor.
            Protokol.Komanda odg = new Protokol.Odgovor(sid);
            odg.Posalji(soket);
        }  // PodesavanjeListe().

        override public void PodesavanjeSistema(short vrSesije, short brSesija)
        {
            // Proveri da li korisnik ima ovlascenja.
            if (!ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika.NOK_ADMIN))
            {
                return;
            }
        
            // A session picks up the new VremeSesije only when its timer is next reset.
            // preostaloVreme is copied from it at construction and after each command.
            server.Podesavanja.VremeSesije = vrSesije;
            server.Podesavanja.MaksimalnoSesija = brSesija;
        
            // Posalji odgovor.
            Protokol.Komanda odg = new Protokol.Odgovor(sid);
            odg.Posalji(soket);
        }  // PodesavanjeSistema().

        /// <summary>
        /// No rights check here: any session may read both sets of settings.
        /// </summary>
        override public void PregledPodesavanja(bool lst)
        {
            Protokol.Komanda kom;
            if (lst)
            {
                kom = new Protokol.PodesavanjeListe(server.Lista.Ponavljanje, server.Lista.SlucajanIzbor, server.Lista.Duplikati, server.Lista.MaksimalnaDuzina, sid);
            }
            else
            {
                kom = new Protokol.PodesavanjeSistema(server.Podesavanja.VremeSesije, server.Podesavanja.MaksimalnoSesija, sid);
            }
            kom.Posalji(soket);
        }  // PregledPodesavanja().

        override public void PretragaPesama(string n, string i)
        {
            // Posalji odgovor.
            Protokol.Komanda kom = new Protokol.RezultatPretrage(false, sid);
        
            ArrayList spisak = new ArrayList();
            server.Baza.PretragaPesama(n, i, spisak);
        
            // Posalji svaku pesmu u spisku klijentu.
            foreach (Protokol.Pesma p in spisak)
            {
                kom.Upakuj(p);
            }
            kom.Posalji(soket);
        }  // PretragaPesama().

        override public void PretragaNaloga(string ki, int n)
        {
            // Posalji odgovor.
            Protokol.Komanda kom = new Protokol.RezultatPretrage(true, sid);
        
            ArrayList spisak = new ArrayList();
            // n = -1 matches every access level; any other value matches that level exactly.
            server.Baza.PretragaNaloga(ki, n, spisak);
        
            // Posalji svaki nalog u spisku klijentu.
            foreach (Protokol.Nalog nalog in spisak)
            {
                kom.Upakuj(nalog);
            }
            kom.Posalji(soket);
        }  // PretragaNaloga().

        /// <summary>
        /// n selects an account (true) or a song (false). A missing ID still gets a reply, with
        /// nothing packed into it.
        /// </summary>
        override public void PretragaPoID(bool n, Int64 id)
        {
            // Formiraj odgovor.
            Protokol.Komanda kom = new Protokol.RezultatPretrageID(n, DateTime.Now, sid);
        
            if (n)
            {
                // Trazi se nalog.
                Protokol.NalogUBazi nal = server.Baza.VratiNalog(id);
                if (nal != null)
                {
                    // The account comes from VratiNalog, which never reads the password column.
                    kom.Upakuj(nal);
                }
            }
            else
            {
                // Trazi se pesma.
                Protokol.PesmaUBazi p = server.Baza.VratiPesmu(id);
                if (p != null)
                {
                    kom.Upakuj(p);
                }
            }
            kom.Posalji(soket);
        }  /* PretragaPoID(). */
    
    
        /** Ostali metodi. */
        /// <summary> Proverava ovlasceje sesije. </summary>
        /// <param name="n">Nivo ovlascenja.</param>
        /// <returns>True ukoliko korisnik ima barem zadati nivo ovlascenja.</returns>
        private bool ProveriOvlascenja(Protokol.nivoOvlascenjaKorisnika n)
        {
            // Sends the error itself, so callers must return without replying again, keeping one
            // reply per command. Passes when the session's level is at least n.
            if (nivoOvlascenja < (int) n)
            {
                Protokol.Komanda kom = new Protokol.Greska("You have no sufficient rights to perform the operation!", sid);
                kom.Posalji(soket);
                return false;
            }
            return true;
        }  // ProveriOvlascenja(). 

        /// <summary> Zamenjuje znakove koji nisu dozvoljeni u nazivu fajla. </summary>
        /// <param name="naziv">Naziv fajla.</param>
        /// <returns>Naziv fajla bez separatora putanje i nedozvoljenih znakova.</returns>
        private static string NazivFajla(string naziv)
        {
            // "AC/DC - X.mp3" becomes "AC_DC - X.mp3". The length never changes, because every
            // invalid character maps to '_'.
            char[] nedozvoljeni = Path.GetInvalidFileNameChars();
            char[] znakovi = naziv.ToCharArray();
            for (int j = 0; j < znakovi.Length; j++)
            {
                if (Array.IndexOf(nedozvoljeni, znakovi[j]) >= 0)
                {
                    znakovi[j] = '_';
                }
            }
            return new string(znakovi);
        }  // NazivFajla().

        /// <value>Identifikator sesije.</value>
        /// Vraca identifkator trenutne sesije.
        public long SID
        {
            get
            {
                return sid;
            }
        }
    
        /// <value>Soket za prenos obavestenja o stanju.</value>
        /// Vraca soket za prenos obavestenja o stanju.
        public Socket PortStanja
        {
            get
            {
                return portStanja;
            }
        }
    
        /// <value>Preostalo vreme neaktivnosti korisnika.</value>
        public short PreostaloVreme
        {
            get
            {
                return this.preostaloVreme;
            }
            set
            {
                this.preostaloVreme = value;
            }
        }
    }  /* Sesija. */
}

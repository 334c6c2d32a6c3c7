using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AudioServer;

namespace AudioServer
{
	///<summary>
	///Konstruisanje novog servera
	///</summary>
	public class Server
    {
		/// <summary>
		/// Accepts TCP connections for new sessions; it is bound in the constructor and only starts
		/// listening on the listener thread.
		/// </summary>
		private Socket portOsluskivanja;
		private Thread nitOsluskivanja;
		private System.Threading.Thread nitReprodukcije;
		private System.Timers.Timer tajmerSesija;
		private System.Timers.Timer tajmerReprodukcije;
		private Protokol.stanjeReprodukcije stanje = Protokol.stanjeReprodukcije.SR_STOPIRANO;
		private bool otvorenaDatoteka = false;
		private short jacinaZvuka = 100;
		private long sledeciRbStanja;
		/// <summary>
		/// Pozicija reprodukcije pesme izrazena u sekundama
		/// </summary>
		private short pozicijaReprodukcije = 0;
		/// <summary>
		/// Queue of playback commands shared with the playback thread; every access happens under a
		/// lock on this queue, which is also the monitor that Pulse and Wait use.
		/// </summary>
		private System.Collections.Queue komande = new System.Collections.Queue();
		///<summary>
		///Lista sesija na serveru
		///</summary>
		private System.Collections.ArrayList sesije;
		private AudioServer.Podesavanja.PodesavanjeServera podesavanja;
		private ListaPesama lista;
		private BazaPodataka baza;
		[System.Runtime.InteropServices.DllImport("winmm.dll")]
		private static extern long mciSendString(string strCommand,System.Text.StringBuilder strReturn, int iReturnLength, IntPtr hwndCallback);

		/// <summary>
		/// The order matters: settings are loaded first because the database location, port and
		/// session limit come from them, and the socket is bound before the listener thread calls
		/// Listen.
		/// </summary>
		public Server()
		{
			//Preuzimanje podesavanje iz konfiguracionog fajla
			podesavanja = new AudioServer.Podesavanja.PodesavanjeServera();
			lista = new ListaPesama();
			baza = new BazaPodataka(podesavanja.LokacijaBaze);
			//Inicijalizovanje socketa
			IPEndPoint me = new IPEndPoint(IPAddress.Any, podesavanja.PortOsluskivanja);
			me.Create(new SocketAddress(AddressFamily.InterNetwork));
			portOsluskivanja = new Socket(AddressFamily.InterNetwork, SocketType.Stream,ProtocolType.Tcp);
			portOsluskivanja.Bind(me);
			//Inicijalizacija sesija
			sesije=new System.Collections.ArrayList(podesavanja.MaksimalnoSesija);
			//Pokretanje niti za oslkuskivanje na zadatom portu
			nitOsluskivanja = new System.Threading.Thread(new ThreadStart(Osluskivanje));
			nitOsluskivanja.Start();
			//Pokretanje niti za reprodukciju
			nitReprodukcije = new System.Threading.Thread(new System.Threading.ThreadStart(this.Reprodukcija));
			// MCI is driven from this one STA thread, so every mciSendString call for the alias
			// Pesma is made from the same thread.
			nitReprodukcije.TrySetApartmentState(System.Threading.ApartmentState.STA);
			nitReprodukcije.Start();
			//Pokretanje tajmera za sesije klijenata
			tajmerSesija = new System.Timers.Timer(5000);
			tajmerSesija.Elapsed += new System.Timers.ElapsedEventHandler(this.Odbrojavanje);
			tajmerSesija.AutoReset = true;
			tajmerSesija.Enabled = true;
			//Kreiranje tajmera za reprodukciju
			tajmerReprodukcije = new System.Timers.Timer();
			// This timer fires when the current song should end. Its interval is set from the song
			// length in seconds times 1000, so a 240 second song gives 240000 ms.
			tajmerReprodukcije.Elapsed += new System.Timers.ElapsedEventHandler(this.KrajPesme);
		}
		///<summary>
		///Metoda koja se pokrecen u zasebnoj niti za osluskivanje novih sesija
		///</summary> 
		public void Osluskivanje()
		{
			// The backlog equals the session limit; connections accepted beyond the limit are
			// closed at once.
			portOsluskivanja.Listen(podesavanja.MaksimalnoSesija);
			while(true)
			{
				Socket s=portOsluskivanja.Accept();
				lock(sesije)
				{
					if(sesije.Count<this.podesavanja.MaksimalnoSesija)
						sesije.Add(new Sesija(s,this));
					else
						s.Close();
				}
			}
		}
		///<summary>
		///Metoda koja osvezava stanje servera
		///</summary> 
		public void OsvezavanjeStanja(Protokol.tipKomande kom)
		{
            // The status is built once, before the session lock is taken, so every client gets the
            // same sequence number.
            Protokol.StatusServera stan = TrenutnoStanje(kom);
			lock(sesije)
			{
				foreach(Sesija ses in sesije)
				{
					stan.Posalji(ses.PortStanja);
				}
			}
		}
        public Protokol.StatusServera TrenutnoStanje(Protokol.tipKomande kom)
        { 
			long id=-1;
			Protokol.PesmaUBazi trPesma=this.lista.TrenutnaPesma;
			if(trPesma!=null)
				id=trPesma.ID;
            // The sequence number rises by one on every status, which lets clients put updates in
            // order.
            return new Protokol.StatusServera(this.sledeciRbStanja++,this.lista.TrenutnaPozicija,id,this.pozicijaReprodukcije,this.jacinaZvuka,this.stanje,kom);
        }
		///<summary>
		///Ostalje komandu za izvrsavanje reprodukcije 
		///</summary> 
		public void IzvrsiKomanduReprodukcije(komandaReprodukcije kom)
		{
			// Pulse wakes the playback thread only if it is already waiting in Monitor.Wait.
			lock(komande)
			{
				komande.Enqueue(kom);
				System.Threading.Monitor.Pulse(komande);
			}
		}
		///<summary>
		///Metoda koja se pokrecen u zasebnoj niti za reprodukciju
		///</summary> 
		public void Reprodukcija()
		{
			// The lock is held for the whole loop and released only inside Wait, so callers can
			// enqueue only while this thread waits. Because commands also run under the lock, the
			// end-of-song timer and the sessions block until the batch has finished.
			lock(komande)
			while(true)
			{
				System.Threading.Monitor.Wait(komande);
				// The whole backlog is drained into an array, so several queued commands run in
				// arrival order in a single pass.
				komandaReprodukcije[] kol=new komandaReprodukcije[komande.Count];
				int i=0;
				while(komande.Count!=0)
				{
					kol[i]=(komandaReprodukcije)komande.Dequeue();
					i++;
				}
				System.Threading.Monitor.Pulse(komande);
				foreach(komandaReprodukcije kom in kol)
				{
					switch(kom.komanda)
					{
						case Protokol.tipKomande.TPP_REPRODUKCIJA_START:
							this.PocniReprodukciju();
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_STOP:
							this.ZaustaviReprodukciju();
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_PAUZA:
							this.PauzirajReprodukciju();
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_SLEDECA:
							this.SledecaPesma();
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_PRETHODNA:
							this.PrethodnaPesma();
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_SINHRO:
							this.SinhronizacijaReprodukcije();
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_SKOK:
							this.Premotavanje(kom.vrednost);
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_TREN_PESMA:
							this.PromenaTrenutnePesme(kom.vrednost); 
							break;
						case Protokol.tipKomande.TPP_REPRODUKCIJA_JACINA:
							this.JacinaZvuka(kom.vrednost);
							break;
                        default:
                            break;
					}
					// A status goes to every client after each command, including commands the
					// switch does not handle.
					this.OsvezavanjeStanja(kom.komanda);
				}
			}
		}
		///<summary>
		///Metoda koja inicira reprodukciju pesme
		///</summary> 
		public void PocniReprodukciju()
		{
			// A second Play while playing does nothing, so the end timer is not reset.
			if(this.stanje==Protokol.stanjeReprodukcije.SR_REPRODUKOVANJE)
				return;
			if(!this.otvorenaDatoteka)
			{
				Protokol.PesmaUBazi trPesma=this.lista.TrenutnaPesma;
				if(trPesma==null)
					return;
				this.OtvoriDatoteku(trPesma.Lokacija);
				if (!this.otvorenaDatoteka)
				{
					return;
				}
				mciSendString("play Pesma", null, 0, IntPtr.Zero);
				this.stanje = Protokol.stanjeReprodukcije.SR_REPRODUKOVANJE;
				// For a freshly opened file the timer covers the full song length; resuming from
				// pause uses the interval left over by PauzirajReprodukciju.
				this.tajmerReprodukcije.Interval = trPesma.Duzina * 1000;
			}
			else if (this.stanje == Protokol.stanjeReprodukcije.SR_PAUZIRANO)
			{
				mciSendString("resume Pesma", null, 0, IntPtr.Zero);
				this.stanje = Protokol.stanjeReprodukcije.SR_REPRODUKOVANJE;
			}
			this.tajmerReprodukcije.Enabled = true;
		}
		
		///<summary>
		///Metoda koja prekida reprodukciju pesme
		///</summary> 
		public void ZaustaviReprodukciju()
		{
			if (this.otvorenaDatoteka)
			{
				if (this.stanje != Protokol.stanjeReprodukcije.SR_STOPIRANO)
				{
					// Stopping also closes the MCI alias, so the next Play reopens the current
					// song from its start.
					mciSendString("stop Pesma", null, 0, IntPtr.Zero);
					mciSendString("close Pesma", null, 0, IntPtr.Zero);
					this.otvorenaDatoteka = false;
					this.stanje = Protokol.stanjeReprodukcije.SR_STOPIRANO;
					this.pozicijaReprodukcije = 0;
					this.tajmerReprodukcije.Enabled = false;
				}
			}
		}
		///<summary>
		///Metoda koja pauzira reprodukciju
		///</summary> 
		public void PauzirajReprodukciju()
		{
			if (this.otvorenaDatoteka && this.stanje == Protokol.stanjeReprodukcije.SR_REPRODUKOVANJE)
			{
				mciSendString("pause Pesma", null, 0, IntPtr.Zero);
				System.Text.StringBuilder vrednost = new System.Text.StringBuilder(100);
				mciSendString("status Pesma position", vrednost, 100, IntPtr.Zero);
				//Konvertovanje milisekundi u sekunde zaokruzeno na niže
				this.pozicijaReprodukcije = (short)(int.Parse(vrednost.ToString()) / 1000);
				this.stanje = Protokol.stanjeReprodukcije.SR_PAUZIRANO;
				this.tajmerReprodukcije.Enabled = false;
				// The remaining time is stored for the resume, e.g. a 200 s song paused at 83 s
				// gets 117000 ms.
				this.tajmerReprodukcije.Interval = (lista.TrenutnaPesma.Duzina - this.pozicijaReprodukcije) * 1000;
			}
		}
		///<summary>
		///Metoda koja postavlja sledecu pesmu na istom mestu u spisku
		///</summary> 
		public void SledecaPesma()
		{
			// Reading Sledeca moves the current position, so it takes effect before the stop and
			// restart below. A null result means the list is empty or it ended without repeat.
			Protokol.PesmaUBazi p = this.lista.Sledeca;
			if (p != null)
			{
				// Playback restarts only if something was playing or paused; a stopped player
				// stays stopped on the new song.
				bool rep = false;
				if (this.stanje != Protokol.stanjeReprodukcije.SR_STOPIRANO)
					rep = true;
				this.ZaustaviReprodukciju();
				if (rep)
				{
					this.PocniReprodukciju();
				}
			}
		}
		///<summary>
		///Metoda koja postavlja prethodnu pesmu na istom mestu u spisku
		///</summary> 
		public void PrethodnaPesma()
		{
			Protokol.PesmaUBazi p = this.lista.Prethodna;
			if (p != null)
			{
				bool rep = false;
				if (this.stanje != Protokol.stanjeReprodukcije.SR_STOPIRANO)
					rep = true;
				this.ZaustaviReprodukciju();
				if (rep)
				{
					this.PocniReprodukciju();
				}
			}
		}
		///<summary>
		///Metoda koja azurira poziciju reprodukcije
		///</summary> 
		public void SinhronizacijaReprodukcije()
		{
			if (this.otvorenaDatoteka)
			{
				System.Text.StringBuilder vrednost = new System.Text.StringBuilder(100);
				mciSendString("status Pesma position", vrednost, 100, IntPtr.Zero);
				//Konvertovanje milisekundi u sekunde zaokruzeno na niže
				this.pozicijaReprodukcije = (short)(int.Parse(vrednost.ToString()) / 1000);
			}
		}
		///<summary>
		///Metoda koja postavlja pesmu sa zadate pozicije u spisku kao trenutnu i pokrece je
		///</summary> 
		public void PromenaTrenutnePesme(int poz)
		{
			// The setter ignores positions outside the list, and in that case the current song
			// simply restarts.
			lista.TrenutnaPozicija = poz;
			this.ZaustaviReprodukciju();
			this.PocniReprodukciju();
		}
		///<summary>
		///Metoda koja pomera poziciju reprodukcije
		///</summary> 
		public void Premotavanje(int poz)
		{
			// Positions are whole seconds within the song length; both ends are allowed.
			if(lista.TrenutnaPesma==null || poz<0 || poz>lista.TrenutnaPesma.Duzina)
				return;
			if (this.otvorenaDatoteka)
			{
				if(this.stanje!=Protokol.stanjeReprodukcije.SR_STOPIRANO)
				{
					this.pozicijaReprodukcije=(short)poz;
					mciSendString("seek Pesma to " + (poz * 1000), null, 0, IntPtr.Zero);
					mciSendString("play Pesma", null, 0, IntPtr.Zero);
					int preostalo = lista.TrenutnaPesma.Duzina - poz;
					// Seeking exactly to the end would give a zero interval, so at least one
					// second is kept before the end timer fires.
					if (preostalo == 0)
						preostalo++;
					this.tajmerReprodukcije.Interval = preostalo * 1000;
					// The seek plays from the new position, also when paused.
					this.stanje = Protokol.stanjeReprodukcije.SR_REPRODUKOVANJE;
					this.tajmerReprodukcije.Enabled = true;
				}
			}
		}
		///<summary>
		///Metoda koja menja zvuk na odredjeni intenzitet
		///</summary> 
		public void JacinaZvuka(int vr)
		{
			// Values from 0 to 1000 are accepted; the value is stored so OtvoriDatoteku can apply
			// it to the next file opened.
			if (vr < 0 || vr > 1000)
				return;
            this.jacinaZvuka = (short)vr;
			mciSendString("setaudio Pesma volume to " + vr, null, 0, IntPtr.Zero);
		}
		///<summary>
		///Metoda koja uklanja zadatu sesiju
		///</summary> 
		public void ZatvoriSesiju(Sesija s)
		{
			// Under the lock that the listener holds while it makes and adds a session, so a
			// session whose client leaves at once is removed only after it has been added.
			lock(sesije)
				sesije.Remove(s);
		}
		///<summary>
		///Metoda zatvara server
		///</summary> 
		public void Zatvori()
		{
			nitOsluskivanja.Abort();
			portOsluskivanja.Close();
			nitReprodukcije.Abort();
			this.tajmerReprodukcije.Enabled = false;
			this.tajmerSesija.Enabled = false;
			foreach(Sesija s in sesije.ToArray())
			{
				s.PrekidVeze();    
			}
		}
		///<summary>
		///Metoda otvara zadatu datoteku
		///</summary> 
		private void OtvoriDatoteku(string dat)
		{
			long greske=mciSendString("open \"" + dat + "\" type mpegvideo alias Pesma", null, 0, IntPtr.Zero);
			// Only the low byte of the MCI return value is tested as the error code; zero means
			// the file opened.
			if ((greske & 0x000000FF) == 0)
			{
				mciSendString("set Pesma time format milliseconds", null, 0, IntPtr.Zero);
				mciSendString("setaudio Pesma volume to " + this.jacinaZvuka, null, 0, IntPtr.Zero);
				this.otvorenaDatoteka = true;
			}
		}
		///<summary>
		///Metoda koja se poziva periodicno za smanjivanje ostatka vremena u sesiji
		///</summary> 
		private void Odbrojavanje(object izv, System.Timers.ElapsedEventArgs e)
		{
			lock(sesije)
			{
				foreach(Sesija s in sesije.ToArray())
				{
					// The timer fires every 5 seconds, so 5 is taken from each session's remaining
					// time on each tick.
					s.PreostaloVreme-=5;
					if(s.PreostaloVreme<=0)
						s.PrekidVeze();
				}
			}
		}
		///<summary>
		///Metoda koja se poziva kada zavrsi pesma
		///</summary> 
		private void KrajPesme(object izv, System.Timers.ElapsedEventArgs e)
		{
			// The end of a song is handled as a Next command on the playback thread, not on the
			// timer thread.
			IzvrsiKomanduReprodukcije(new komandaReprodukcije(Protokol.tipKomande.TPP_REPRODUKCIJA_SLEDECA,0));
		}
		public ListaPesama Lista
		{
			get
			{ 
				return lista;
			}
		}
		public BazaPodataka Baza
		{
			get
			{
				return baza;
			}
		}
		public AudioServer.Podesavanja.PodesavanjeServera Podesavanja
		{
			get
			{
				return this.podesavanja;
			}
		}
	}
}

using System.Collections;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Objekat pogodan za slanje preko utica komunikacionog protokola
	/// razreda Komanda
	/// sastoji se od zaglavlja i parametara/args
	/// </summary>
	public abstract class Komanda
	{
		/// <summary>
		/// zastavica koja signalizuje smer u kom se salje poruka(od klijenta/servera)
		/// </summary>
		protected bool smer;

		/// <summary>
		/// obavezni sadrzaj komandi
		/// </summary>
		protected ZaglavljeKomande zaglavlje;

		/// <summary>
		/// broj parametara u komandi
		/// </summary>
		protected short brojParametara;

		/// <summary>
		/// ukupna velicina bajtova svih parametara zajedno
		/// </summary>
		protected long velicinaParametara;

		/// <summary>
		/// kolekcija parametara koji se salju u okviru datog protokola i
		/// odgovaraju odredjenoj komandi
		/// </summary>
		protected ArrayList parametri=new ArrayList();

		/// <summary>
		/// metoda koja poziva pretpostavljeni metod u klasi koja predstavlja korisnicki deo
		/// aplikacije kako bi se izvrsila dejstva odgovarajuce dejstvu primljene komande
		/// </summary>
		/// <param name="obrada">objekat koji sadrzi korisnicki deo aplikacije</param>
		public abstract void Izvrsi(Komande obrada);

		/// <summary>
		/// metoda koja salje objekat (slanje parametara je implementirano u nasledjenim 
		/// klasama
		/// </summary>
		/// <param name="s">soket opsluzioca konekcije</param>
		public abstract void Posalji(Socket s);

		/// <summary>
		/// metoda koja prima objekat
		/// </summary>
		/// <param name="s">soket opsluzioca konekcije</param>
		public abstract void Primi(Socket s);

		/// <summary>
		/// konstruktor klase Komanda koji stvara zaglavlje sa datim parametrima i postavlja
		/// zastavicu za smer poruke
		/// </summary>
		/// <param name="sesija">identifikacioni broj sesije</param>
		/// <param name="t">tip komande</param>
		public Komanda(long sesija, tipKomande t)
		{
			zaglavlje=new ZaglavljeKomande(sesija, t);
			brojParametara=0;
			smer=true;
		}

		/// <summary>
		/// konstruktor klase koja koristi gotovo zaglavlje, postavlja zastavicu za smer poruke
		/// </summary>
		/// <param name="zagl">struktura zaglavlja komande</param>
		public Komanda(ZaglavljeKomande zagl)
		{
			zaglavlje=zagl;
			brojParametara=0;
			smer=false;
		}

		/// <summary>
		/// metoda koja u okviru komandu u kolekciju parametara upakovuje dodatni parametar
		/// </summary>
		/// <param name="pod">parametar koji se dodaje u poruku</param>
		public virtual void Upakuj(Parametar pod)
		{
			this.parametri.Add(pod);
			this.brojParametara++;
		}

		/// <summary>
		/// metoda koja prima tacno onoliko bajtova koliko niz prima, jer tok moze stici u vise delova
		/// </summary>
		/// <param name="s">soket opsluzioca konekcije</param>
		/// <param name="b">niz koji se popunjava</param>
		internal static void PrimiSve(Socket s, byte []b)
		{
			for(int primljeno=0; primljeno<b.Length; )
			{
				int p=s.Receive(b, primljeno, b.Length-primljeno, SocketFlags.None);
				if(p==0)
				{
					throw new System.IO.IOException("Veza je prekinuta.");
				}
				primljeno+=p;
			}
		}

		/// <summary>
		/// svojstvo koje vraca upakvane parametre
		/// </summary>
		public virtual ArrayList Parametri
		{
			get
			{
				return parametri;
			}
		}

		/// <summary>
		/// staticka metoda koja koristi status komande (primljeno zaglavlje) za kreiranje odgovarajuce
		/// komande
		/// </summary>
		/// <param name="z">komanda</param>
		/// <returns>Komanda</returns>
		public static Komanda NapraviKomandu(ZaglavljeKomande z)
		{
			//u zavisnosti od tipa komande bira se koja ce se komanda instancirati sa
			//primljenim zaglavljem
			switch(z.tip)
			{
				//***********************
				//UPRAVLJANJE BAZOM
				//***********************
				//brisanje pesme koja se nalazi u bazi iz baze
				case tipKomande.TPP_BAZA_BRISANJE:
				{
					return new BrisanjeIzBaze(z);
				}
				//dodavanje pesme u bazu
				case tipKomande.TPP_BAZA_DODAVANJE:
				{
					return new DodavanjePesme(z);
				}
				//izmena podataka o pesmi koji se nalazi u bazi
				case tipKomande.TPP_BAZA_IZMENA:
				{
					return new IzmenaPesme(z);
				}
				//pregled spiska pesama u bazi
				case tipKomande.TPP_BAZA:
				{
					return new PregledSpiska(z);
				}
				case tipKomande.TPP_BAZA_SPISAK:
				{
					return new SpisakPesama(z);
				}
				case tipKomande.TPP_BAZA_POCETAK_PRENOSA:
				{
					return new PocetakPrenosaPesme(z);
				}
				//***********************
				//UPRAVLJANJE LISTOM
				//***********************
				//izmena podataka o pesmi koji se nalazi u listi
				case tipKomande.TPP_LISTA_IZMENA:
				{
					return new IzmenaListe(z);
				}
				case tipKomande.TPP_LISTA_PROMENA_POZICIJE:
				{
					return new IzmenaPozPesme(z);
				}
				//pregled spiska pesama u listi
				case tipKomande.TPP_LISTA:
				{
					return new PregledSpiska(z);
				}
				case tipKomande.TPP_LISTA_SPISAK:
				{
					return new SpisakListePesama(z);
				}
				//***********************
				//UPRAVLJANJE NALOZIMA
				//***********************
				//brisanje naloga iz baze
				case tipKomande.TPP_NALOZI_BRISANJE:
				{
					return new BrisanjeIzBaze(z);
				}
				//dodavanje naloga u bazu
				case tipKomande.TPP_NALOZI_DODAVANJE:
				{
					return new DodavanjeNaloga(z);
				}
				//izmena podataka o nalogu koji se nalazi u bazi
				case tipKomande.TPP_NALOZI_IZMENA:
				{
					return new IzmenaNaloga(z);
				}
				//pregled spiska naloga
				case tipKomande.TPP_NALOZI:
				{
					return new PregledSpiska(z);
				}
				case tipKomande.TPP_NALOZI_SPISAK:
				{
					return new SpisakNaloga(z);
				}
				//***********************
				//ODGOVOR
				//***********************
				//komanda koja sluzi za odgovor
				case tipKomande.TPP_ODGOVOR:
				{
					return new Odgovor(z);
				}
				//***********************
				//GRESKA
				//***********************
				//komanda koja sluzi za prenos informacija o gresci koja se javila u radu
				case tipKomande.TPP_GRESKA:
				{
					return new Greska(z);
				}
				//***********************
				//Podešavanja
				//***********************
				//komanda koja sluzi za upravljanje podesavanjima u svojstvima koja se odnose na listu
				case tipKomande.TPP_PODESAVANJA:
				{
					return new PodesavanjeListe(z);
				}
				//***********************
				//Podešavanja sistema
				//********************
				//komanda za upravljanje podesavanjima sistema
				case tipKomande.TPP_PODESAVANJA_SISTEM:
				{
					return new PodesavanjeSistema(z);
				}
				//komande za ucitavanje svojstava
				case tipKomande.TPP_PODESAVANJA_LISTE_PREGLED:
				case tipKomande.TPP_PODESAVANJA_SISTEM_PREGLED:
				{
					return new PregledPodesavanja(z);
				}
				//***********************
				//PRETRAGA
				//***********************
				//komanda za pretragu
				case tipKomande.TPP_PRETRAGA:
				{
					return new Pretraga(z);
				}
				case tipKomande.TPP_PRETRAGA_PO_ID:
				{
					return new PretragaPoID(z);
				}
				//primanje rezultata pretrage
				case tipKomande.TPP_PRETRAGA_REZULTAT:
				{
					return new RezultatPretrage(z);
				}
				case tipKomande.TPP_PRETRAGA_REZULTAT_ID:
				{
					return new RezultatPretrageID(z);
				}
				//***********************
				//REPRODUKCIJA
				//***********************
				//promena jacine ili skoka
				case tipKomande.TPP_REPRODUKCIJA_JACINA:
				case tipKomande.TPP_REPRODUKCIJA_SKOK:
				case tipKomande.TPP_REPRODUKCIJA_TREN_PESMA:
				{
					return new PromenaReprodukcije(z);
				}
				//akcija upravljanja reprodukcijom
				case tipKomande.TPP_REPRODUKCIJA:
				case tipKomande.TPP_REPRODUKCIJA_STOP:
				case tipKomande.TPP_REPRODUKCIJA_PAUZA:
				case tipKomande.TPP_REPRODUKCIJA_SLEDECA:
				case tipKomande.TPP_REPRODUKCIJA_PRETHODNA:
				case tipKomande.TPP_REPRODUKCIJA_SINHRO:
				{
					return new Reprodukcija(z);
				}
				//***********************
				//UPRAVLJANJE VEZAMA
				//***********************
				//komanda za dodelu id-ja sesije
				case tipKomande.TPP_VEZA_DODELA_ID_SESIJE:
				{
					return new IDSesije(z);
				}
				//komanda za prekid veze
				case tipKomande.TPP_VEZA_PREKID_VEZE:
				{
					return new PrekidVeze(z);
				}
				case tipKomande.TPP_VEZA:
				{
					return new Prijavljivanje(z);
				}
			}
			return null;
		}
	}
}

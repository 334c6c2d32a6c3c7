using System;
using System.Collections;

namespace AudioServer
{
	///<summary>
	///Reprezentuje spisak pesama za reprodukciju
	///</summary> 
	public class ListaPesama
	{
		/// <summary>
		/// Songs are kept in play order; trenutnaPozicija indexes the current one and is adjusted
		/// on every insert, removal and move so it keeps pointing to the same song.
		/// </summary>
		private System.Collections.ArrayList lista = new ArrayList();
		private int maksimalnaDuzina=10;
		private int trenutnaPozicija;
		private int duplikati=10;
		private bool ponavljanje = true;
		private bool slucajanIzbor;
		private System.Random generatorBrojeva=new Random();

		public ListaPesama()
		{
		}
		///<summary>
		///Vraca slededecu pesmu u odnosu na trenutnu
		///</summary> 
		public Protokol.PesmaUBazi Sledeca
		{
			get
			{
				lock(this)
				{
                    if (lista.Count == 0)
                        return null;
                    // With shuffle on and at least two songs, the pick is never the current song
                    // again; with a single song the code falls through to sequential order.
                    if (slucajanIzbor && lista.Count > 1)
                    {
                        int poz;
                        do
                        {
                            poz = generatorBrojeva.Next(lista.Count);
                        }
                        while (poz == trenutnaPozicija);
                        trenutnaPozicija = poz;
                    }
                    else
                    {
                        trenutnaPozicija++;
                        if (trenutnaPozicija >= lista.Count)
                        {
                            if (ponavljanje)
                                trenutnaPozicija = 0;
                            else
                            {
                                // Without repeat the position stays on the last song and null
                                // tells the caller there is no next song.
                                trenutnaPozicija--;
                                return null;
                            }
                        }
                    }
                    return (Protokol.PesmaUBazi)lista[trenutnaPozicija];
				}
			}
		}
		///<summary>
		///Vraca predhodnu pesmu u odnosu na trenutnu
		///</summary> 
		public Protokol.PesmaUBazi Prethodna
		{
			get
			{
				lock(this)
				{
                    if (lista.Count == 0)
                        return null;
                    if (slucajanIzbor && lista.Count > 1)
                    {
                        int poz;
                        do
                        {
                            poz = generatorBrojeva.Next(lista.Count);
                        }
                        while (poz == trenutnaPozicija);
                        trenutnaPozicija = poz;
                    }
                    else
                    {
                        trenutnaPozicija--;
                        if (trenutnaPozicija < 0)
                        {
                            if (ponavljanje)
                                trenutnaPozicija = lista.Count - 1;
                            else
                            {
                                // Without repeat the position stays on the first song and null is
                                // returned.
                                trenutnaPozicija++;
                                return null;
                            }
                        }
                    }

                    return (Protokol.PesmaUBazi)lista[trenutnaPozicija];
				}
			}
		}
		///<summary>
		///Dodavanje pesme na odredjenu poziciju, vraca poziciju na koju je pesma stavljena
		///</summary>
		public int Dodaj(Protokol.Pesma p,int poz)
		{
            lock (this)
            {
                // A negative position means append at the end.
                poz = poz >= 0 ? poz : lista.Count;
                /* 
                 * Vrsi se provera da li zeljena pesma postoji u listi na pozicijama
                 * u okviru intervala broja duplikata sa zadnjim parametrom metode
                 * kao centrom.Ako je zeljena pesma u okviru tog intervala vraca se 
                 * -1 koji oznacava neuspeh i pesma se ne dodaje u listu
                 */
                int pocetak = poz - duplikati;
                if (pocetak < 0)
                    pocetak = 0;
                int kraj = poz + duplikati;
                if (kraj >= lista.Count)
                    kraj = lista.Count;
                for (int i = pocetak; i < kraj; i++)
                {
                    if (((Protokol.PesmaUBazi)lista[i]).ID == p.ID)
                    {
                        return -1;
                    }
                }
                // When the list is full the oldest song is dropped, but never the current one:
                // index 0 goes if it is not current, otherwise index 1. The target position shifts
                // to match.
                if (lista.Count >= maksimalnaDuzina)
                {
                    if (trenutnaPozicija != 0)
                    {
                        trenutnaPozicija--;
                        lista.RemoveAt(0);
                        if (poz > 0)
                            poz--;
                    }
                    else
                    {
                        lista.RemoveAt(1);
                        if (poz > 1)
                            poz--;
                    }
                }
                // The current song moves down one when something is inserted at or before it. On
                // an empty list it stays at 0.
                if (poz <= trenutnaPozicija && lista.Count > 0)
                    trenutnaPozicija++;
                lista.Insert(poz, p);
                return poz;
            }
		}
		///<summary>
		///Brisanje pesme na odredjenoj  poziciji, vraca true ako je izvrseno osnosno false za neuspeh
		///</summary>
		public bool Ukloni(int poz)
		{
            lock (this)
            {
                if (poz < 0 || poz >= lista.Count)
                    return false;
                // The song that is playing cannot be removed.
                if (poz == trenutnaPozicija)
                    return false;
                if (poz < trenutnaPozicija)
                    trenutnaPozicija--;
                lista.RemoveAt(poz);
                return true;
            }
		}
		///<summary>
		///Promena pozicije pesme u listi
		///</summary>
		public void PromeniPoziciju(int sp,int np)
		{
            lock (this)
            {
                if (np < 0 || np >= lista.Count)
                    return;
                if (sp < 0 || sp >= lista.Count)
                    return;
                object pom = lista[sp];
                // Moving a song across the current one shifts the current index by one; moving the
                // current song itself makes the target its new index.
                if (sp < trenutnaPozicija && np >= trenutnaPozicija)
                    trenutnaPozicija--;
                else if (sp > trenutnaPozicija && np <= trenutnaPozicija)
                    trenutnaPozicija++;
                else if(sp==trenutnaPozicija)
                    trenutnaPozicija=np;
                lista.RemoveAt(sp);
                lista.Insert(np, pom);
            }
		}
		///<summary>
		///Popunjava spisak za slanje klijentu
		///</summary>
        public void PopuniSpisakZaSlanje(System.Collections.ArrayList l)
        {
			lock(this)
			{
                foreach (Protokol.PesmaUBazi p in lista)
                {
                    l.Add(new Protokol.Pesma(p.ID, p.Vreme));
                }
			}
        }
		///<summary>
		///Proverava da li se pesma nalazi u listi
		///</summary>
		public bool PostojiPesma(long id)
		{
			lock(this)
			{
				foreach(Protokol.Pesma p in lista)
				{
					if(p.ID==id)
						return true;
				}
			}
			return false;
		}

		public int TrenutnaPozicija
		{
			get
			{
				int pozicija;
				lock(this)
				{
					pozicija=trenutnaPozicija;
				}
				return pozicija;
			}
			set
			{
				lock(this)
				{
					// Out-of-range values are ignored without error.
					if(value<0 || value>=lista.Count)
						return;
					trenutnaPozicija=value;
				}
			}
		}
		public Protokol.PesmaUBazi TrenutnaPesma
		{
			get
			{
				lock(this)
				{
					if(lista.Count==0)
						return null;
					return ((Protokol.PesmaUBazi)lista[trenutnaPozicija]);
				}
			}
		}

		public int TrenutnaDuzina
		{
			get
			{
				int duzina;
				lock(this)
				{
					duzina=this.lista.Count;
				}
				return duzina;
			}
		}
		///<summary>
		///Parametar koji vraca ili postavlja maksimalnu duzinu
		///</summary>
		public int MaksimalnaDuzina
		{
			get{return this.maksimalnaDuzina;}
			set
			{
				/* 
				 * Stavljena ogranicenje na minimalnu duzinu
				 * kako bi se izbegle greske pri dodavanju
				 */
				if(value>=5)
					maksimalnaDuzina=value;
			}
		}
		///<summary>
		///Parametar koji vraca ili postavlja udaljenost izmedju duplikata
		///</summary>
		public int Duplikati
		{
			get{return this.duplikati;}
			set
			{
				if(value>=0)
					duplikati=value;
			}
		}
		///<summary>
		///Parametar koji vraca ili postavlja ponavljanje nakon zavrsetka liste u jednom smeru
		///</summary>
		public bool Ponavljanje
		{
			get{return this.ponavljanje;}
			set
			{
				this.ponavljanje=value;
			}
		}
		///<summary>
		///Parametar koji vraca ili postavlja slucajan izbor pesama
		///</summary>
		public bool SlucajanIzbor
		{
			get
			{return this.slucajanIzbor;}
			set
			{this.slucajanIzbor=value;}
		}
		///<summary>
		///Indekser poziva pesme na odredjenoj poziciji
		///</summary>
		public Protokol.PesmaUBazi this[int poz]
		{
			get
			{
				lock(this)
				{
					// Negative indices are not checked here and reach the ArrayList.
					if(poz>=lista.Count)
						return null;
					return (Protokol.PesmaUBazi)lista[poz];
				}
			}
		}
	}
}

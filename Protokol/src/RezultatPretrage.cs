using System;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Komanda koja predstavlja vraca niz parova trazenog tipa koji se upakovani u komandu
	/// saljnu klijentu
	/// </summary>
	public class RezultatPretrage : Komanda
	{
		private bool nalozi;

		/// <summary>
		/// konstruktor za slanje komande
		/// </summary>
		/// <param name="pn">tip naloga</param>
		/// <param name="sid">identifikacioni broj sesije uredjaja</param>
		public RezultatPretrage(bool pn, long sid):base(sid, tipKomande.TPP_PRETRAGA_REZULTAT)
		{
			nalozi=pn;
		}

		/// <summary>
		/// konstruktor za prijem komande
		/// </summary>
		/// <param name="zagl">zaglavlje komande koja se salje</param>
		public RezultatPretrage(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		/// <summary>
		/// metoda koja pokrece odgovarajucu akciju u zavisnosti od primljene komande
		/// </summary>
		/// <param name="obrada">objekat koji sadrzi kod sa akcijama</param>
		public override void Izvrsi(Komande obrada)
		{
			//izvrsava se odgovarajuca akcija za svaki primljeni element
			foreach(Parametar p in this.parametri)
			{
				if(nalozi==true)
				{
					// Every element is cast by the same flag, so all of them must be of the flag's
					// type or the cast throws.
					obrada.RezultatPretrage(true, ((Nalog)p).ID, ((Nalog)p).Vreme);
				}
				else
				{
					obrada.RezultatPretrage(false, ((Pesma)p).ID, ((Pesma)p).Vreme);
				}
			}
		}

		/// <summary>
		/// metoda koja salje podatke o  pretrage koji se nalaze u serijalizovanoj kolekciji poruka
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public override void Posalji(Socket s)
		{
			// The fixed part is the flag (1 byte) and the element count (2 bytes). Elements
			// follow, each with its own size prefix, and are not counted in duzina. An empty
			// result sends only the header and these 3 bytes.
			int vel=3;//sizeof(bool)+sizeof(short)
			//increment za preostale bajtove ka velicini poruke
			this.zaglavlje.duzina+=vel;
			byte []b=new byte[vel];

			zaglavlje.Posalji(s);
			//paketiranje podatka
			BitConverter.GetBytes(nalozi).CopyTo(b, 0);
			BitConverter.GetBytes(brojParametara).CopyTo(b, 1);
			s.Send(b);

			foreach(Parametar p in this.parametri)
			{
				p.Posalji(s);			
			}

		}

		/// <summary>
		/// metoda koja prima podatke o pretrage koji se nalaze u serijalizovanoj kolekciji poruka
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public override void Primi(Socket s)
		{
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];
			
			PrimiSve(s, b);
			nalozi=BitConverter.ToBoolean(b, 0);
			brojParametara=BitConverter.ToInt16(b, 1);

			// Each element is read with the Nalog or Pesma layout according to the flag, so the
			// sender's elements must write that same layout. Reading stops after brojParametara
			// elements.
			for(int i=0;i<brojParametara;i++)
			{
				Parametar p;
				//primanje bajtova parametra i smestanje
				if(nalozi==true)
				{
					p=new Nalog();
				}
				else
				{
					p=new Pesma();
				}
				p.Primi(s);
				this.parametri.Add(p);

			}//kraj for i
		}//kraj metode
	}//kraj klase
}//kraj name space

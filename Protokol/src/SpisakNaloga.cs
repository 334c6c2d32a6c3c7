using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// Objekat koji predstavlja serijalizovanu kolekciju elemanata koji se salju kada vlasnik treba 
	/// da vidi listu svih naloga
	/// </summary>
	public class SpisakNaloga : Komanda
	{
		/// <summary>
		/// konstruktor za slanje poruke
		/// </summary>
		/// <param name="sid">identifikacioni broj sesije uredjaja</param>
		public SpisakNaloga(long sid):base(sid, tipKomande.TPP_NALOZI_SPISAK)
		{
			
		}

		/// <summary>
		/// konstruktor za prijem komande
		/// </summary>
		/// <param name="zagl">zaglavlje komande koja se salje</param>
		public SpisakNaloga(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		/// <summary>
		/// metoda koja pokrece odgovarajucu akciju u zavisnosti od primljene komande
		/// </summary>
		/// <param name="obrada">objekat koji sadrzi kod sa akcijama</param>
		public override void Izvrsi(Komande obrada)
		{
			//izvrsava se odgovarajuca akcija za svaki nalog
			foreach(Parametar n in this.parametri)
			{
				obrada.SpisakNaloga(((Nalog)n).ID, ((Nalog)n).Vreme);
			}
		}

		/// <summary>
		/// metoda koja salje zaglavlje i jednu strcturu u kojoj je informacija o velicini parametara (short u ovom slucaju)
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public override void Posalji(Socket s)
		{
			// Only the 2-byte count is counted in duzina, which gives 20 with the header. The
			// accounts follow, each with its own size prefix.
			int vel=2;//sizeof(short) velicina prenesenog bafera, samo se salje broj naloga
			//kraj zaglavlja
			this.zaglavlje.duzina+=vel;
			byte []b=new byte[vel];
			
			zaglavlje.Posalji(s);
			
			//prenos velicine parametara
			//broj naloga koji se salje
			BitConverter.GetBytes(this.brojParametara).CopyTo(b, 0);
			s.Send(b);

			//slanje svakog naloga
			foreach(Parametar p in this.parametri)
			{
				p.Posalji(s);			
			}

		}//kraj metode

		/// <summary>
		/// metoda koja prima podatke koji se salju kao serijalizovana kolekcija parametara
		/// </summary>
		/// <param name="s">soket preko kojeg se salju elementi naloga</param>
		public override void Primi(Socket s)
		{
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			//primanje bajtova
			PrimiSve(s, b);

			this.brojParametara=BitConverter.ToInt16(b, 0);

			// Each entry is read as a base Nalog, so the sender must write the Nalog layout of id
			// and ticks, not a subclass layout. With a count of 0, nothing follows the header and
			// the count.
			for(int i=0;i<this.brojParametara;i++)
			{
				Nalog n=new Nalog();

				n.Primi(s);
				this.parametri.Add(n);
			}
			//kraj primanja poruke
		}//kraj metode

	}//kraj klase
}//kraj namespace

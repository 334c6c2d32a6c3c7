using System;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Zaglavlje koje se koristi kao uvodni deo komunikacionog protokola
	/// sadrzi tip komande i dodatne informacije neophodne za prepoznavanje
	/// validnosti i povezivanje sa sesijom
	/// </summary>
	public struct ZaglavljeKomande
	{
		/// <summary>
		/// Header size on the wire: potpis 4, verzija 1, podverzija 1, sesija 4, tip 4, duzina 4,
		/// which is 18 bytes.
		/// </summary>
		public const long duzinaZaglavlja=18;

		/// <summary>
		/// struktura koja sadrzi dodatne informacije o svakoj od komandi
		/// </summary>
		public long potpis;
		public byte verzija;
		public byte podverzija;
		public long sesija;
		public tipKomande tip;
		public long duzina;

		/// <summary>
		/// konstruktor koji inicijalizuje zaglavlje komande sa dodeljenim parametrima
		/// </summary>
		/// <param name="ses">id dodeljene sesije</param>
		/// <param name="t">komanda</param>
		public ZaglavljeKomande(long ses, tipKomande t)
		{
			potpis=3315929278;
			verzija=1;
			podverzija=0;
			sesija=ses;
			tip=t;
			// duzina counts the whole message including this header. Commands add their payload
			// size to it before sending.
			duzina=duzinaZaglavlja;
		}

		/// <summary>
		/// metoda za slanje stavki u zaglavlju
		/// </summary>
		/// <param name="s">soket preko kojeg se salju elementi strukture</param>
		public void Posalji(Socket s)
		{
			// potpis, sesija and duzina are longs but go out as 4-byte ints. BitConverter uses the
			// machine byte order, so both ends must share it.
			byte []b=new byte[ZaglavljeKomande.duzinaZaglavlja];

			//pripremanje bajtova za slanje i slanje
			BitConverter.GetBytes((int)this.potpis).CopyTo(b, 0);
			b[4]=this.verzija;
			b[5]=this.podverzija;
			BitConverter.GetBytes((int)this.sesija).CopyTo(b, 6);
			BitConverter.GetBytes((int)this.tip).CopyTo(b, 10);
			BitConverter.GetBytes((int)this.duzina).CopyTo(b, 14);
			s.Send(b);

		}

		/// <summary>
		/// metoda za primanje stavki u zaglavlju sa utica
		/// </summary>
		/// <param name="s">soket preko kojeg se primaju elementi strukture</param>
		public void Primi(Socket s)
		{
			byte []b=new byte[ZaglavljeKomande.duzinaZaglavlja];

			//primanje i pretvaranje bajtova u odgovarajuci tip, stavljanje na mesto
			Komanda.PrimiSve(s, b);
			this.potpis=BitConverter.ToInt32(b, 0);
			this.verzija=b[4];
			this.podverzija=b[5];
			this.sesija=BitConverter.ToInt32(b, 6);
			this.tip=(tipKomande)BitConverter.ToInt32(b, 10);
			this.duzina=BitConverter.ToInt32(b, 14);
		}
	}//kraj klase
}//kraj name space

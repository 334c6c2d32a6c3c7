using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// Objekat koji se salje/prima - sadrzi parametre neophodne za dodavanje 
	/// pesme u bazu
	/// </summary>
	public class DodavanjePesme : Komanda
	{
		/// <summary>
		/// Podaci o pesmi koja se dodaje u bazu
		/// </summary>
		private string naziv;
		private string izvodjac;
		private short duzina;
		private int velicinaDatoteke;

		/// <summary>
		/// Konstruktor koji postavlja atribute parametara pre slanja poruke
		/// </summary>
		/// <param name="n">naziv pesme</param>
		/// <param name="i">izvodjac</param>
		/// <param name="duz">duzina pesme</param>
		/// <param name="vel">velicina datoteke</param>
		/// <param name="sid">id sesije</param>
		public DodavanjePesme(string n, string i, short duz, int vel, long sid):base(sid, tipKomande.TPP_BAZA_DODAVANJE)
		{
			naziv=n;
			izvodjac=i;
			duzina=duz;
			velicinaDatoteke=vel;
		}

		/// <summary>
		/// Konstruktor za prijem komande
		/// </summary>
		/// <param name="zagl">zaglavlje primljene poruke</param>
		public DodavanjePesme(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		public override void Izvrsi(Komande obrada)
		{
			obrada.DodavanjePesme(this.naziv, this.izvodjac, this.duzina, this.velicinaDatoteke);
		}

		/// <summary>
		/// metoda koja salje podatke o pesmi
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public override void Posalji(Socket s)
		{
			byte []na=Encoding.UTF8.GetBytes(naziv);
			byte []iz=Encoding.UTF8.GetBytes(izvodjac);

			//bajtovi za slanje == 14+duzina naziva+duzina izvodjaca
			int vel=14+na.Length+iz.Length;
			//dovlacim kraj zaglavlja komande
			this.zaglavlje.duzina+=vel;
			// The payload is duzina as a 2-byte short, the file size (4), the title length (4),
			// the artist length (4), then both strings, hence the 14. Example: title "abc" and
			// artist "xy" give 14+3+2=19 payload bytes.
			byte []b=new byte[vel];

			// If the header were sent before the increase, it would announce only 18 bytes and the
			// receiver would read no payload at all.
			zaglavlje.Posalji(s);
			//pakovanje bajtova u niz za slanje
			BitConverter.GetBytes(this.duzina).CopyTo(b, 0);
			BitConverter.GetBytes(this.velicinaDatoteke).CopyTo(b, 2);
			BitConverter.GetBytes(na.Length).CopyTo(b, 6);
			BitConverter.GetBytes(iz.Length).CopyTo(b, 10);
			na.CopyTo(b, 14);
			iz.CopyTo(b, 14+na.Length);

			s.Send(b);
		}//kraj metode

		/// <summary>
		/// metoda koja prima podatke o pesmi
		/// </summary>
		/// <param name="s">soket preko kojeg se prima poruka</param>
		public override void Primi(Socket s)
		{
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);
			// Offsets must match Posalji: the short takes bytes 0-1, so the file size starts at 2,
			// not 4.
			this.duzina=BitConverter.ToInt16(b, 0);
			this.velicinaDatoteke=BitConverter.ToInt32(b, 2);
			int vnaziva=BitConverter.ToInt32(b, 6);
			int vizvodjaca=BitConverter.ToInt32(b, 10);

			//konvertovanje bajtova u stringove
			this.naziv=Encoding.UTF8.GetString(b, 14, vnaziva);
			this.izvodjac=Encoding.UTF8.GetString(b, vnaziva+14, vizvodjaca);
		}//kraj metode

		/// <summary>
		/// velicina segmenta za prenos datoteke
		/// </summary>
		public static int VelicinaSegmenta
		{
			get
			{
				// 65536 bytes, that is 64 KiB per segment.
				return 65536;
			}
		}

	}//kraj klase
}//kraj namespace

using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// Objekat koji se salje/prima - sadrzi parametre neophodne za dodavanje 
	/// naloga u bazu.
	/// </summary>
	public class DodavanjeNaloga : Komanda
	{
		/// <summary>
		/// Podaci o nalogu koji se dodaje u bazu
		/// </summary>
		private string ime;
		private string sifra;
		private int nivo;

		/// <summary>
		/// Konstruktor koji postavlja atribute parametara pre slanja poruke, velicina
		/// poruke koja se salje izracunava se kesnije na mestu slanja
		/// </summary>
		/// <param name="ki">korisnicko ime</param>
		/// <param name="s">sifra</param>
		/// <param name="np">nivo pristupa nalogu</param>
		/// <param name="sid">id sesije</param>
		public DodavanjeNaloga(string ki, string s, int np, long sid):base(sid, tipKomande.TPP_NALOZI_DODAVANJE)
		{
			ime=ki;
			sifra=s;
			nivo=np;
		}

		/// <summary>
		/// Konstruktor koji poseduje pozvana metoda serverskog dela aplikacije, pri cemu se za stvaranje
		/// koristi zaglavlje koje je stiglo sa klijenta
		/// </summary>
		/// <param name="zagl">zaglavlje primljene poruke</param>
		public DodavanjeNaloga(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		/// <summary>
		/// metoda koja poziva akciju koja se ocekuje od trenutno primljene komande
		/// </summary>
		/// <param name="obrada">trenutni objekat koji sadrzi pretpostavljene implementacije vezane za destinacije protokola</param>
		public override void Izvrsi(Komande obrada)
		{
			//izvrsava se odgovarajuci metod koji se upravlja komunikacijom i rukovanjem sa uredjajima 
			//razdvaja upravljanje komunikacijom od operacija nad bazom podataka
			obrada.DodavanjeNaloga(this.ime, this.sifra, this.nivo);
		}

		/// <summary>
		/// metoda koja salje podatke o nalogu
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public override void Posalji(System.Net.Sockets.Socket s)
		{
			//instanciranje novog niza bajtova neophodnog za slanje korisnickog imena i sifre
			//iskljucivo kao stringova
			byte []im=Encoding.UTF8.GetBytes(ime);
			byte []sif=Encoding.UTF8.GetBytes(sifra);

			//inicijalizacija bajtova za slanje == 12+duzina stringa imena+duzina stringa sifre
			int vel=12+im.Length+sif.Length;
			//dovlacim kraj zaglavlja komande
			this.zaglavlje.duzina+=vel;
			// The payload is nivo (4), the name length (4), the password length (4), then both
			// strings. The lengths are UTF-8 byte counts, not character counts. Example: ime "ana"
			// and sifra "abcd" give vel 12+3+4=19 and a header duzina of 18+19=37.
			byte []b=new byte[vel];
			
			// The header goes out first and must already carry the enlarged duzina, because the
			// receiver sizes its buffer from it.
			zaglavlje.Posalji(s);
			//pakovanje bajtova u niz za slanje
			BitConverter.GetBytes(this.nivo).CopyTo(b, 0);
			BitConverter.GetBytes(im.Length).CopyTo(b, 4);
			BitConverter.GetBytes(sif.Length).CopyTo(b, 8);
			im.CopyTo(b, 12);
			sif.CopyTo(b, 12+im.Length);

			s.Send(b);

		}//kraj metode

		/// <summary>
		/// metoda koja prima podatke o nalogu koji je kreirala druga strana 
		/// </summary>
		/// <param name="s">soket preko kojeg se salju elementi naloga</param>
		public override void Primi(Socket s)
		{
			// duzina includes the header, so only the payload is left to read here. It is read in
			// full before any field is decoded.
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			//primanje bajtova
			PrimiSve(s, b);
			//dodatna stavka za prenos == 12 bajtova
			this.nivo=BitConverter.ToInt32(b, 0);
			int vimeni=BitConverter.ToInt32(b, 4);
			int vsifri=BitConverter.ToInt32(b, 8);
			//kraj prijema podataka

			//konvertovanje bajtova u stringove
			this.ime=Encoding.UTF8.GetString(b, 12, vimeni);
			// The password starts right after the name, at 12 plus the name's byte count, in the
			// same order as Posalji.
			this.sifra=Encoding.UTF8.GetString(b, vimeni+12, vsifri);

		}//kraj primanja poruke

	}//kraj klase
}//kraj namespace

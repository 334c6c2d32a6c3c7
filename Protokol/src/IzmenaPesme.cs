using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// Objekat poruke koji se salje sa klijentskog na serversko rasprostranjeno okruzenje
	/// Sadrzi informacije neophodne za izmenu elementa baze pesama
	/// </summary>
	public class IzmenaPesme:Komanda
	{
		/// <summary>
		/// informacije o novim podacima elementa selektovanog za izmenu
		/// </summary>
		private long id;
		private string noviNaziv;
		private string noviIzvodjac;

		/// <summary>
		/// Konstruktor koji kreira novo zaglavlje i dodeljuje ostale potrebne podatke neophodne za slanje
		/// poruke iz klijentskog konteksta
		/// </summary>
		/// <param name="i">id elementa za izmenu</param>
		/// <param name="nn">novi naziv pesme</param>
		/// <param name="ni">novi izvodjac pesme</param>
		/// <param name="sid">id trenutne sesije</param>
		public IzmenaPesme(long i, string nn, string ni, long sid):base(sid, tipKomande.TPP_BAZA_IZMENA)
		{
			id=i;
			noviNaziv=nn;
			noviIzvodjac=ni;
		}

		/// <summary>
		/// Konstruktor koji na serverskom kontekstu prima poruku od klijenta
		/// Poziva se i instancira objekat na primanju poruke
		/// </summary>
		/// <param name="zagl">zaglavlje primljenog paketa</param>
		public IzmenaPesme(ZaglavljeKomande zagl):base(zagl)
		{

		}

		public override void Izvrsi(Komande obrada)
		{
			//izvrsava se odgovarajuci metod koji se upravlja komunikacijom i rukovanjem sa uredjajima 
			//razdvaja upravljanje komunikacijom od operacija nad bazom podataka
			obrada.IzmenaPesme(id, this.noviNaziv, this.noviIzvodjac);
		}

		/// <summary>
		/// metoda koja salje parametre komunikacionog protokola zajedno sa zaglavljem
		/// </summary>
		/// <param name="s">objekat za slanje preko neprekidnog toka</param>
		public override void Posalji(Socket s)
		{
			//tacan izracunanje od kojih se instancira niz bajtova
			byte []nn, ni;
			nn=Encoding.UTF8.GetBytes(noviNaziv);
			ni=Encoding.UTF8.GetBytes(noviIzvodjac);

			int vel=12+nn.Length+ni.Length;//==12+[naziv]+[izvodjac]
			//prosirivanje zaglavlja sa parametrima
			this.zaglavlje.duzina+=vel;
			// id is cast to int and takes only 4 bytes, so only its low 32 bits travel. Example:
			// names "ab" and "cde" give vel 12+2+3=17, and duzina becomes 18+17=35.
			byte []b=new byte[vel];

			//slanje zaglavlja
			zaglavlje.Posalji(s);

			//pripremanje bajtova (0-3 id, 4-7 duzina naziva, 8-11 duzina izvodjaca)
			BitConverter.GetBytes((int)this.id).CopyTo(b, 0);
			BitConverter.GetBytes(nn.Length).CopyTo(b, 4);
			BitConverter.GetBytes(ni.Length).CopyTo(b, 8);
			nn.CopyTo(b, 12);
			ni.CopyTo(b, 12+nn.Length);

			s.Send(b);
		}//kraj metode

		/// <summary>
		/// metoda koje prima preko soketa elemente tpp komande na prostom socketu
		/// </summary>
		/// <param name="s">--,--</param>
		public override void Primi(Socket s)
		{
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);

			// id comes back from 4 bytes, so the receiver gets the sign-extended 32-bit value that
			// was sent.
			this.id=BitConverter.ToInt32(b, 0);
			int velNaziv=BitConverter.ToInt32(b, 4);
			int velIzv=BitConverter.ToInt32(b, 8);
			// The artist string starts at 12 plus the title's byte count, matching the order in
			// Posalji.
			this.noviNaziv=Encoding.UTF8.GetString(b, 12, velNaziv);
			this.noviIzvodjac=Encoding.UTF8.GetString(b, 12+velNaziv, velIzv);
		}//kraj metode

	}//kraj klase
}//kraj namespace

using System;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Objekat koji predstavlja komandu za promenu podesavanja liste pesama koji se trenutno
	/// emituju.
	/// Objekat sadrzi parametre neophodne za operacije slanja i prijema ove komande iz konteksta
	/// razlicitih aplikacija u okruzenju (slanje ka serveru i slanje od servera prema klijentima)
	/// </summary>
	public class PodesavanjeListe:Komanda
	{
		/// <summary>
		/// informacije koje se salju i primaju 
		/// </summary>
		private bool ponavljanjeListe;
		private bool slucajanIzbor;
		private int duplikatiPesama;
		private int duzinaListe;

		/// <summary>
		/// konstruktor koji stvara novu instancu komande za podesavanje lista
		/// </summary>
		/// <param name="pl">informacija da li se ponavlja cela lista</param>
		/// <param name="si">informacija da li je izbor slucajan</param>
		/// <param name="dp">informacija o dozvoljenom broju duplikata</param>
		/// <param name="dl">informacija o trajanju liste</param>
		/// <param name="sid">identifikacioni broj trenutne sesije</param>
		public PodesavanjeListe(bool pl, bool si, int dp, int dl, long sid):base(sid, tipKomande.TPP_PODESAVANJA)
		{
			ponavljanjeListe=pl;
			slucajanIzbor=si;
			duplikatiPesama=dp;
			duzinaListe=dl;
		}

		/// <summary>
		/// Konstruktor koji server instancira po prijemu komande sa klijenta
		/// </summary>
		/// <param name="zagl">zaglavlje TPP poruke koja je primljena</param>
		public PodesavanjeListe(ZaglavljeKomande zagl):base(zagl)
		{

		}

		public override void Izvrsi(Komande obrada)
		{
			//izvrsava se odgovarajuca akcija
			//provera flaga i odgovarajuci event
			obrada.PodesavanjeListe(ponavljanjeListe, slucajanIzbor, duplikatiPesama, duzinaListe);
		}

		/// <summary>
		/// metoda koja salje komandu sa inicijalizovanim parametrima
		/// </summary>
		/// <param name="s">utic preko kog se salje poruka</param>
		public override void Posalji(System.Net.Sockets.Socket s)
		{
			//alokacija niza bajtova pre slanja
			int plVel, siVel, dpVel, dlVel;
			//broj bajtova koji odgovara bool 
			plVel=siVel=1;

			// BitConverter.GetBytes of an int gives 4 bytes, so dpVel and dlVel are 4 each. That
			// makes vel 1+1+4+4=10, and duzina becomes 28.
			dpVel=BitConverter.GetBytes(duplikatiPesama).Length;
			dlVel=BitConverter.GetBytes(duzinaListe).Length;
            
			int vel=plVel+siVel+dpVel+dlVel;
			//kraj zaglavlja
			this.zaglavlje.duzina+=vel;
			byte []b=new byte[vel];
			
			// The header must be sent after duzina has grown by these 10 bytes, or the receiver
			// allocates too small a buffer.
			zaglavlje.Posalji(s);

			// BitConverter writes a bool as a single byte, which matches plVel and siVel.
			BitConverter.GetBytes(ponavljanjeListe).CopyTo(b, 0);
			BitConverter.GetBytes(slucajanIzbor).CopyTo(b, plVel);
			BitConverter.GetBytes(duplikatiPesama).CopyTo(b, plVel+siVel);
			BitConverter.GetBytes(duzinaListe).CopyTo(b, plVel+siVel+dpVel);

			s.Send(b);
		}

		/// <summary>
		/// metoda koja prima parametre pregrednog komunikacionog protokola
		/// </summary>
		/// <param name="s"></param>
		public override void Primi(Socket s)
		{
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);//primanje bajtova
			// Offsets 0, 1, 2 and 6 are fixed here and must follow the sizes used in Posalji.
			// Changing a field type there shifts every later offset.
			this.ponavljanjeListe=BitConverter.ToBoolean(b, 0);
			this.slucajanIzbor=BitConverter.ToBoolean(b, 1);
			this.duplikatiPesama=BitConverter.ToInt32(b, 2);
			this.duzinaListe=BitConverter.ToInt32(b, 6);
		}//kraj metode

	}//kraj klase
}//kraj namespace

using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Objekat koji izvrsava prekid trenutne sesije (odjavljivanje klijenta).
	/// </summary>
	public class PrekidVeze : Komanda
	{
		/// <summary>
		/// Konstruktor koji koriste komande pozvane od strane klijenta, pri cemu se prepoznavanje sesije
		/// vrsi na kontroli trenutnog id-a sesije
		/// </summary>
		/// <param name="sid">id trenutne sesije</param>
		public PrekidVeze(long sid):base(sid, tipKomande.TPP_VEZA_PREKID_VEZE)
		{
			
		}

		/// <summary>
		/// Konstruktor za prepoznavanje poruke koju je server primio
		/// </summary>
		/// <param name="zagl">zaglavlje poruke koja je primljena</param>
		public PrekidVeze(ZaglavljeKomande zagl):base(zagl)
		{		
			
		}

		/// <summary>
		/// metoda koja pokrece odgovarajucu akciju u zavisnosti od primljene komande
		/// </summary>
		/// <param name="obrada">objekat koji sadrzi kod sa akcijama</param>
		public override void Izvrsi(Komande obrada)
		{
			//izvrsava se odgovarajuci metod koji se upravlja komunikacijom i rukovanjem sa uredjajima 
			//razdvaja upravljanje komunikacijom od operacija nad bazom podataka
			obrada.PrekidVeze();
		}

		/// <summary>
		/// metoda koja salje samo zaglavlje komande u kom se sadrze neophodne informacije
		/// </summary>
		/// <param name="s">soket (utic) preko kog se salje poruka</param>
		public override void Posalji(Socket s)
		{
			// Only the header is sent, and the session id in it identifies which session ends.
			// duzina stays at 18, so the receiver's Primi reads nothing more and the next bytes on
			// the socket belong to the next message.
			this.zaglavlje.Posalji(s);
		}

		/// <summary>
		/// metoda za prijem komande, komanda nema dodatnih podataka osim zaglavlja
		/// </summary>
		/// <param name="s">soket (utic) na kom se prima okvir poruke</param>
		public override void Primi(Socket s)
		{
			//ne prima se dodatna informacija
		}

	}//kraj klase
}//kraj name space

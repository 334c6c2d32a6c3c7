using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Komanda koja oznacava pocetak prenosa pesme
	/// </summary>
	public class PocetakPrenosaPesme : Komanda
	{
		public PocetakPrenosaPesme(long sid):base(sid, tipKomande.TPP_BAZA_POCETAK_PRENOSA)
		{
			
		}

		public PocetakPrenosaPesme(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		public override void Izvrsi(Komande obrada)
		{
			obrada.PocetakPrenosaPesme();
		}

		public override void Posalji(Socket s)
		{
			// Header only: duzina stays at 18, which is why Primi reads nothing further.
			this.zaglavlje.Posalji(s);
		}

		public override void Primi(Socket s)
		{
			//ne prima se dodatna informacija
		}

	}//kraj klase
}//kraj name space

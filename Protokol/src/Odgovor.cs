using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Za signalizaciju odgovora potvrdno
	/// </summary>
	public class Odgovor:Komanda
	{
		public Odgovor(long sid):base(sid, tipKomande.TPP_ODGOVOR)
		{
			
		}

		public Odgovor(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		public override void Izvrsi(Komande obrada)
		{
			obrada.Odgovor();
		}
		
		public override void Posalji(System.Net.Sockets.Socket s)
		{
			// Only the 18-byte header is sent. duzina stays at 18, so the receiver has no payload
			// to read.
			this.zaglavlje.Posalji(s);
		}

		public override void Primi(Socket s)
		{
			//ne prima se dodatna informacija
		}

	}
}

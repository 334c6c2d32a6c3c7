using System;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Komanda za promenu jacine gde se ubacuje vrednost
	/// </summary>
	public class PromenaReprodukcije : Komanda
	{
		/// <summary>
		/// vrednost koja se setuje za komandu koja se trenutno salje
		/// </summary>
		private int vrednost;

		/// <summary>
		/// konstruktor koji instancira komandu za promenu reprodukcije i postavlja vrednost
		/// </summary>
		/// <param name="vr">vrednost</param>
		/// <param name="t">tip komande</param>
		/// <param name="sid">id sesije</param>
		public PromenaReprodukcije(int vr, tipKomande t, long sid):base(sid, t)
		{
			vrednost=vr;
		}

		/// <summary>
		/// konstruktor za komandu koja se primila
		/// </summary>
		/// <param name="zagl">zaglavlje komande</param>
		public PromenaReprodukcije(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		public override void Izvrsi(Komande obrada)
		{
			// The action is picked by the header tip given to the sending constructor, so this one
			// class serves several command types.
			obrada.PromenaReprodukcije(zaglavlje.tip, vrednost);
		}

		/// <summary>
		/// metoda koja salje vrednost odredjene ugradjene promenljive
		/// </summary>
		/// <param name="s">soket za slanje</param>
		public override void Posalji(Socket s)
		{
			// The payload is one 4-byte int, so duzina becomes 18+4=22.
			int vel=4;//sizeof(int)
			//kraj zaglavlja
			this.zaglavlje.duzina+=vel;
			byte []b=new byte[vel];
			
			zaglavlje.Posalji(s);
			BitConverter.GetBytes(vrednost).CopyTo(b, 0);
			s.Send(b);
			
		}

		/// <summary>
		/// metoda koja prima vrednost odredjene ugradjene promenljive
		/// </summary>
		/// <param name="s">utica za primanje poruke</param>
		public override void Primi(Socket s)
		{
			byte []b=new byte[zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);
			vrednost=BitConverter.ToInt32(b, 0);
		}

	}//kraj klase
}//kraj name space

using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// obicna komanda, moguce je prosirivanje da vraca kod vise gresaka
	/// </summary>
	public class Greska:Komanda
	{
		private string poruka;

		public Greska(string por, long sid):base(sid, tipKomande.TPP_GRESKA)
		{
			poruka=por;
		}

		public Greska(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		public override void Izvrsi(Komande obrada)
		{
			obrada.Greska(poruka);
		}

		/// <summary>
		/// The payload is a 4-byte length and then the UTF-8 message. An empty message sends just a
		/// zero length and is read back as an empty string.
		/// </summary>
		public override void Posalji(System.Net.Sockets.Socket s)
		{
			//id sesije se ne salje posebno, daje se u konstruktoru
			byte []gr=Encoding.UTF8.GetBytes(poruka);

			//za dodelu bajtova za slanje == 4(int)+gr.Length
			int vel=4+gr.Length;

			//dovlacim kraj zaglavlja komande
			this.zaglavlje.duzina+=vel;
			byte []b=new byte[vel];
			
			zaglavlje.Posalji(s);
			
			//prenos velicine i poruke
			BitConverter.GetBytes(gr.Length).CopyTo(b, 0);
			gr.CopyTo(b, 4);

		  s.Send(b);
		}

		public override void Primi(Socket s)
		{
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);
			int vel=BitConverter.ToInt32(b, 0);
			// vel is the UTF-8 byte count written by Posalji, not a character count.
			poruka=Encoding.UTF8.GetString(b, 4, vel);
		}


	}
}

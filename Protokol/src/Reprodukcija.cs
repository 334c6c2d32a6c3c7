/*
 * A header-only command that forwards its type to the handler's Reprodukcija. The type is its
 * whole content, so Primi has nothing to read.
 */
using System.Net.Sockets;

namespace Protokol
{
	public class Reprodukcija : Komanda
	{

		public Reprodukcija(tipKomande t, long sid) : base(sid, t)
		{ }

		public Reprodukcija(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.Reprodukcija(zaglavlje.tip);
		}

		public override void Posalji(Socket s)
		{
			zaglavlje.Posalji(s);
		}

		public override void Primi(Socket s)
		{}
	}
}

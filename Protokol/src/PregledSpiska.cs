/*
 * A header-only command that forwards whatever type it was built with to the handler's
 * PregledSpiska. The type is its entire content, so Primi has nothing to read.
 */
using System.Net.Sockets;

namespace Protokol
{
	public class PregledSpiska: Komanda
	{
		public PregledSpiska(tipKomande t, long sid)
			: base(sid, t)
		{}

		public PregledSpiska(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.PregledSpiska(zaglavlje.tip);
		}

		public override void Posalji(Socket s)
		{
			zaglavlje.Posalji(s);
		}

		public override void Primi(Socket s)
		{}
	}
}

/*
 * A header-only request whose command type alone selects which settings to view:
 * TPP_PODESAVANJA_LISTE_PREGLED when lst is true, the system variant otherwise. Primi reads
 * nothing because no payload follows.
 */
using System.Net.Sockets;

namespace Protokol
{
	public class PregledPodesavanja : Komanda
	{
		public PregledPodesavanja(bool lst, long sid)
			: base(sid,
			lst ? tipKomande.TPP_PODESAVANJA_LISTE_PREGLED : tipKomande.TPP_PODESAVANJA_SISTEM_PREGLED)
		{}

		public PregledPodesavanja(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			// Recovers the flag by comparing the received type.
			obrada.PregledPodesavanja(zaglavlje.tip == tipKomande.TPP_PODESAVANJA_LISTE_PREGLED);
		}

		public override void Posalji(Socket s)
		{
			zaglavlje.Posalji(s);
		}

		public override void Primi(Socket s)
		{}
	}
}

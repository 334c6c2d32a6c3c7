/*
 * Carries a delete request for either an account or a database entry. The choice is encoded only
 * in the command type, and a single 32-bit id follows the header. Izvrsi turns the type back into
 * the boolean that the handler receives.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class BrisanjeIzBaze : Komanda
	{
		long id;

		/// <summary>
		/// bn true selects TPP_NALOZI_BRISANJE and false selects TPP_BAZA_BRISANJE. The header
		/// length grows by the 4 bytes of the id here, because Posalji adds nothing.
		/// </summary>
		public BrisanjeIzBaze(long i, bool bn, long sid)
			: base(sid,bn ? tipKomande.TPP_NALOZI_BRISANJE : tipKomande.TPP_BAZA_BRISANJE)
		{
			id = i;
			zaglavlje.duzina += sizeof(Int32);
		}

		public BrisanjeIzBaze(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.BrisanjeIzBaze(zaglavlje.tip == tipKomande.TPP_NALOZI_BRISANJE, id);
		}

		public override void Posalji(Socket s)
		{
			zaglavlje.Posalji(s);
			// Only the low 32 bits of id are sent, so larger ids do not survive the round trip.
			s.Send(BitConverter.GetBytes((Int32)id));
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[4];
			PrimiSve(s, b);
			id = BitConverter.ToInt32(b, 0);
		}
	}
}

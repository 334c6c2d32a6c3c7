/*
 * Carries a boolean flag and a 32-bit id to the handler's PretragaPoID. They are packed in a
 * 5-byte payload with no padding between them.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class PretragaPoID : Komanda
	{
		bool nalog;
		long id;

		public PretragaPoID(bool pn, long id, long sid): base(sid, tipKomande.TPP_PRETRAGA_PO_ID)
		{
			this.id = id;
			nalog = pn;
		}

		public PretragaPoID(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.PretragaPoID(nalog, id);
		}

		public override void Posalji(Socket s)
		{
			// sizeof(bool) is 1, so the id starts at offset 1 and the payload is 1 + 4 = 5 bytes.
			int velicina = sizeof(bool) + sizeof(Int32);
			byte[] b = new byte[velicina];

			zaglavlje.duzina += velicina;

			zaglavlje.Posalji(s);

			BitConverter.GetBytes(nalog).CopyTo(b, 0);
			// Only the low 32 bits of id are sent.
			BitConverter.GetBytes((Int32)id).CopyTo(b, 1);
			s.Send(b);
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];
			PrimiSve(s, b);

			nalog = BitConverter.ToBoolean(b, 0);
			id = BitConverter.ToInt32(b, 1);
		}
	}
}

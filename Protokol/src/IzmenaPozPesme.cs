/*
 * Carries a song id and two positions to the handler's IzmenaPozListe. All three are sent as
 * 32-bit values in a 12-byte payload after the header, and Primi decodes them at the same offsets.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class IzmenaPozPesme : Komanda
	{
		long idPesme;
		long staraPozicija;
		long novaPozicija;

		public IzmenaPozPesme(long id, long sp, long np, long sid)
			: base(sid, tipKomande.TPP_LISTA_PROMENA_POZICIJE)
		{
			idPesme = id;
			staraPozicija = sp;
			novaPozicija = np;
		}

		public IzmenaPozPesme(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.IzmenaPozListe(idPesme, staraPozicija, novaPozicija);
		}

		public override void Posalji(Socket s)
		{
			// 3 × 4 = 12 bytes at offsets 0, 4 and 8. Values outside the Int32 range lose their
			// high bits in the casts below.
			int velicina = sizeof(Int32) + sizeof(Int32) + sizeof(Int32);
			zaglavlje.duzina += velicina;

			byte[] b = new byte[velicina];

			zaglavlje.Posalji(s);

			BitConverter.GetBytes((Int32)idPesme).CopyTo(b, 0);
			BitConverter.GetBytes((Int32)staraPozicija).CopyTo(b, 4);
			BitConverter.GetBytes((Int32)novaPozicija).CopyTo(b, 8);
			s.Send(b);
		}

		public override void Primi(Socket s)
		{
			// The buffer size comes from the received header, so the sender must have added these
			// 12 bytes to duzina before sending the header.
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);

			idPesme = BitConverter.ToInt32(b, 0);
			staraPozicija = BitConverter.ToInt32(b, 4);
			novaPozicija = BitConverter.ToInt32(b, 8);
		}
	}
}

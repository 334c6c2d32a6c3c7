/*
 * Carries a list change of type TPP_LISTA_IZMENA to the handler. It holds a song id, a position
 * and a boolean flag, packed into 9 bytes after the header.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class IzmenaListe : Komanda
	{
		bool dodavanje;
		long idPesme;
		long pozicija;

		public IzmenaListe(bool d, long id, long poz, long sid)
			: base(sid, tipKomande.TPP_LISTA_IZMENA)
		{
			dodavanje = d;
			idPesme = id;
			pozicija = poz;
		}

		public IzmenaListe(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.IzmenaListe(dodavanje, idPesme, pozicija);
		}

		public override void Posalji(Socket s)
		{
			// sizeof(bool) is 1, so the payload is 4 + 4 + 1 = 9 bytes: the song id at 0, the
			// position at 4 and the flag at 8.
			int velicina = sizeof(Int32) + sizeof(Int32) + sizeof(bool);
			zaglavlje.duzina += velicina;

			byte[] b = new byte[velicina];

			zaglavlje.Posalji(s);

			// Casting to Int32 keeps only the low 32 bits of the id and the position.
			BitConverter.GetBytes((Int32)idPesme).CopyTo(b, 0);
			BitConverter.GetBytes((Int32)pozicija).CopyTo(b, 4);
			BitConverter.GetBytes(dodavanje).CopyTo(b, 8);

			s.Send(b);
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);

			idPesme = BitConverter.ToInt32(b, 0);
			pozicija = BitConverter.ToInt32(b, 4);
			// ToBoolean reads any nonzero byte as true.
			dodavanje = BitConverter.ToBoolean(b, 8);
		}

	}
}

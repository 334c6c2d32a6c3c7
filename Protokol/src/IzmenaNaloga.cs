/*
 * Carries an account id, a new level, a new name and a new secret string to the handler. The
 * payload has a fixed 14-byte part with two length prefixes, followed by both UTF-8 strings.
 * Posalji must encode the strings before it can compute the header length.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class IzmenaNaloga : Komanda
	{

		long id;
		string novoIme;
		string novaSifra;
		int noviNivo;

		public IzmenaNaloga(long i, string ni, string ns, int nn, long sid):base(sid,tipKomande.TPP_NALOZI_IZMENA)
		{
			id = i;
			novoIme = ni;
			novaSifra = ns;
			noviNivo = nn;
		}

		public IzmenaNaloga(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.IzmenaNaloga(id, novoIme, novaSifra, noviNivo);
		}

		public override void Posalji(Socket s)
		{
			byte[] ime = System.Text.Encoding.UTF8.GetBytes(novoIme);
			byte[] sif = System.Text.Encoding.UTF8.GetBytes(novaSifra);

			// Fixed part: id (4 bytes) at 0, level as Int16 at 4, name length at 6, secret length
			// at 10. The strings follow from offset 14. Example: a 3-byte name and a 5-byte secret
			// give 14 + 3 + 5 = 22 bytes.
			int len = sizeof(Int32) + sizeof(Int16) + sizeof(Int32) + sizeof(Int32) + ime.Length + sif.Length;

			zaglavlje.duzina += len;

			byte[] b = new byte[len];

			zaglavlje.Posalji(s);

			BitConverter.GetBytes((Int32)id).CopyTo(b, 0);
			// noviNivo is an int, but only 16 bits travel, so Primi returns it within the Int16
			// range.
			BitConverter.GetBytes((Int16)noviNivo).CopyTo(b, 4);

			BitConverter.GetBytes(ime.Length).CopyTo(b, 6);
			BitConverter.GetBytes(sif.Length).CopyTo(b, 10);

			ime.CopyTo(b, 14);
			sif.CopyTo(b, 14 + ime.Length);

			s.Send(b);
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);

			id = BitConverter.ToInt32(b, 0);
			noviNivo = BitConverter.ToInt16(b, 4);

			int il = BitConverter.ToInt32(b, 6);
			int sl = BitConverter.ToInt32(b, 10);

			// The secret starts right where the name's il bytes end, so both lengths must match
			// what was written.
			novoIme = Encoding.UTF8.GetString(b, 14, il);
			novaSifra = Encoding.UTF8.GetString(b, 14 + il, sl);
		}

	}
}

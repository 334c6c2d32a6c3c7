/*
 * Delivers a session id, a user id and a timeout to the handler. Posalji first adds a fixed
 * 10-byte payload to the header length, then sends the header and the payload. Primi sizes its
 * buffer from the received header and decodes the same offsets.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class IDSesije : Komanda
	{
		long sesija;
		long idKorisnika;
		short istekVremena;

		public IDSesije(long ses, long kor, short vreme): base(ses,tipKomande.TPP_VEZA_DODELA_ID_SESIJE)
		{
			sesija = ses;
			idKorisnika = kor;
			istekVremena = vreme;
		}

		public IDSesije(ZaglavljeKomande zagl)
			: base(zagl)
		{ }

		public override void Izvrsi(Komande obrada)
		{
			obrada.IDSesije(sesija, idKorisnika, istekVremena);
		}

		public override void Posalji(Socket s)
		{
			// 4 + 4 + 2 = 10 bytes: the session at offset 0, the user at 4 and the timeout at 8.
			int velicina = sizeof(Int32) + sizeof(Int32) + sizeof(Int16);
			byte[] b = new byte[velicina];
			
			// The header must already include the payload when it goes out, because the receiving
			// Primi computes its buffer as duzina minus duzinaZaglavlja.
			zaglavlje.duzina += velicina;
			zaglavlje.Posalji(s);
			
			BitConverter.GetBytes((Int32)sesija).CopyTo(b, 0);
			BitConverter.GetBytes((Int32)idKorisnika).CopyTo(b, 4);
			BitConverter.GetBytes(istekVremena).CopyTo(b, 8);

			s.Send(b);
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);

			sesija = BitConverter.ToInt32(b, 0);
			idKorisnika = BitConverter.ToInt32(b, 4);
			istekVremena = BitConverter.ToInt16(b, 8);
		}
	}
}

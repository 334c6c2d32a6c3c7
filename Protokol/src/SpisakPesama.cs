/*
 * Sends a song list under TPP_BAZA_SPISAK in the same framing as SpisakListePesama: a 2-byte count
 * in the payload, then each parameter serialized after it. Izvrsi calls the handler's SpisakPesama
 * once per received entry.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class SpisakPesama : Komanda
	{

		public SpisakPesama(long sid) : base(sid,tipKomande.TPP_BAZA_SPISAK)
		{}

		public SpisakPesama(ZaglavljeKomande zagl) : base(zagl)
		{ }

		public override void Izvrsi(Komande obrada)
		{
			foreach (Pesma p in parametri)
				obrada.SpisakPesama(p.ID, p.Vreme);
		}

		public override void Posalji(Socket s)
		{
			int velicina = sizeof(Int16);
			byte[] b = new byte[velicina];

			zaglavlje.duzina += velicina;

			zaglavlje.Posalji(s);

			BitConverter.GetBytes(brojParametara).CopyTo(b, 0);
			s.Send(b);
			
			// The parameters follow the header outside its length, so the receiver relies on the
			// count to know how many to read.
			foreach(Parametar p in parametri)
				p.Posalji(s);
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];
			PrimiSve(s, b);
			brojParametara = BitConverter.ToInt16(b, 0);

			// A count of 0 reads nothing more from the socket.
			for (int i = 0; i < brojParametara; i++)
			{
				Parametar par = new Pesma();
				par.Primi(s);
				parametri.Add(par);
			}
		}
	}
}

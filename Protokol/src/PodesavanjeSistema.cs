/*
 * Carries two short settings values to the handler's PodesavanjeSistema. The payload holds
 * vremeSesije at offset 0 and brojSesija at offset 2 as Int16 values.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class PodesavanjeSistema : Komanda
	{
		short vremeSesije;
		short brojSesija;


		public PodesavanjeSistema(short vrSes, short maksSes, long sid) 
			: base(sid, tipKomande.TPP_PODESAVANJA_SISTEM)
		{
			vremeSesije = vrSes;
			brojSesija = maksSes;
		}

		public PodesavanjeSistema(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.PodesavanjeSistema(vremeSesije, brojSesija);
		}

		public override void Posalji(Socket s)
		{
			
			int velicina = sizeof(Int32) + sizeof(Int32);
			byte[] b = new byte[velicina];

			// duzina grows by the buffer size before the header goes out. Primi on the other side
			// sizes its read from that value, so both sides agree on how many bytes follow.
			zaglavlje.duzina += velicina;
			zaglavlje.Posalji(s);
			
			BitConverter.GetBytes(vremeSesije).CopyTo(b, 0);
			// Each short takes 2 bytes, hence offset 2 for the second value.
			BitConverter.GetBytes(brojSesija).CopyTo(b, 2);

			s.Send(b);

		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);

			vremeSesije = BitConverter.ToInt16(b, 0);
			brojSesija = BitConverter.ToInt16(b, 2);
		}
	}
}

/*
 * Carries the result of an id search: a flag and a count in a 3-byte payload, then at most one
 * Parametar with its own framing. The flag picks how the receiver decodes that object: NalogUBazi
 * when true, PesmaUBazi otherwise. Upakuj forwards to the base only while brojParametara is below
 * 1.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class RezultatPretrageID: Komanda
	{
		bool nalozi;

		public RezultatPretrageID(bool n, DateTime vr, long sid)
			: base(sid, tipKomande.TPP_PRETRAGA_REZULTAT_ID)
		{
			nalozi = n;
		}

		public RezultatPretrageID(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			// Makes one handler call per received parameter, and none when the count was 0.
			foreach (Parametar p in parametri)
				obrada.RezultatPretragePoID(nalozi, p);
		}

		public override void Posalji(Socket s)
		{
			// 2 + 1 = 3 bytes: the flag at 0 and the count at 1.
			int velicina = sizeof(Int16) + sizeof(bool);
			byte[] b = new byte[velicina];

			zaglavlje.duzina += velicina;

			zaglavlje.Posalji(s);

			BitConverter.GetBytes(nalozi).CopyTo(b, 0);
			BitConverter.GetBytes(brojParametara).CopyTo(b, 1);
			s.Send(b);

			// The object follows outside the header length and carries its own framing. For any
			// count other than 1, nothing more is sent.
			if(brojParametara == 1)
				((Parametar)parametri[0]).Posalji(s);
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];
			PrimiSve(s, b);
		
			nalozi = BitConverter.ToBoolean(b, 0);
			brojParametara = BitConverter.ToInt16(b, 1);

			if (brojParametara == 1)
			{
				Parametar par;

				// The flag must match the type the sender used, because each type reads its own
				// layout.
				if (nalozi)
					par = new NalogUBazi();
				else
					par = new PesmaUBazi();

				par.Primi(s);
				parametri.Add(par);
			}
		}

		public override void Upakuj(Parametar pod)
		{
			if (brojParametara < 1)
				base.Upakuj(pod);
		}
	}
}

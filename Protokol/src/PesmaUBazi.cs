/*
 * A song record with two strings, a length and a timestamp, sent as a length-prefixed Parametar.
 * Posalji writes a 4-byte body length, then a 22-byte fixed part and the two UTF-8 strings. Primi
 * reads the prefix and then the body at the same offsets. Lokacija stays local and is never put on
 * the wire.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class PesmaUBazi : Pesma
	{
		string naziv;
		string izvodjac;
		string lokacija;

		short duzina;

		/// <summary>
		/// This constructor leaves lokacija null.
		/// </summary>
		public PesmaUBazi(long i, string n, string iz, short duz, DateTime vr)
			: base(i, vr)
		{
			naziv = n;
			izvodjac = iz;
			duzina = duz;
		}
		public PesmaUBazi()
		{}

		/// <summary>
		/// Builds a record without an id, passing 0 to the base, and sets lokacija, which the other
		/// constructor omits.
		/// </summary>
		public PesmaUBazi(string n, string iz, string lok, short duz, DateTime vr)
			: base(0, vr)
		{
			naziv = n;
			izvodjac = iz;
			lokacija = lok;
			duzina = duz;
		}

		public string Naziv
		{
			get { return naziv; }
		}
		public string Izvodjac
		{
			get { return izvodjac; }
		}
		public short Duzina
		{
			get { return duzina; }
		}

		public string Lokacija
		{
			get { return lokacija; }
			set { lokacija = value; }
		}

		public override void Posalji(Socket s)
		{
			byte[] naz = System.Text.Encoding.UTF8.GetBytes(naziv);
			byte[] izv = System.Text.Encoding.UTF8.GetBytes(izvodjac);
			// Ticks keep the DateTime's value but not its Kind. Primi rebuilds the time with new
			// DateTime(ticks).
			long vrem = this.vreme.Ticks;

			// 22 = 4 (id) + 2 (duzina) + 8 (ticks) + 4 + 4 (string lengths). For example, names of
			// 5 and 7 bytes make len 34.
			int len = 22 + naz.Length + izv.Length;

			byte[] b = new byte[len];

			s.Send(BitConverter.GetBytes(len));
			
			BitConverter.GetBytes((Int32)id).CopyTo(b, 0);
			BitConverter.GetBytes(duzina).CopyTo(b, 4);
			BitConverter.GetBytes(vrem).CopyTo(b, 6);
			BitConverter.GetBytes(naz.Length).CopyTo(b, 14);
			BitConverter.GetBytes(izv.Length).CopyTo(b, 18);

			naz.CopyTo(b, 22);
			izv.CopyTo(b, naz.Length + 22);

			s.Send(b);
		}

		public override void Primi(Socket s)
		{
			byte[] b0 = new byte[4];

			Komanda.PrimiSve(s, b0);
			
			int len = BitConverter.ToInt32(b0, 0);

			byte[] b = new byte[len];

			Komanda.PrimiSve(s, b);

			id = BitConverter.ToInt32(b, 0);
			duzina = BitConverter.ToInt16(b, 4);
			long vrem = BitConverter.ToInt64(b, 6);
			vreme = new DateTime(vrem);

			int nl = BitConverter.ToInt32(b, 14);
			int il = BitConverter.ToInt32(b, 18);

			naziv = Encoding.UTF8.GetString(b, 22, nl);
			izvodjac = Encoding.UTF8.GetString(b, 22 + nl, il);
		}
	}
}

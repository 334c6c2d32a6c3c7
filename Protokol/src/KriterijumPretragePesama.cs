/*
 * Holds two search strings and serializes them as a Parametar with its own 4-byte length prefix,
 * not through a command header. Primi therefore reads the prefix first and then exactly that many
 * body bytes.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class KriterijumPretragePesama : Parametar
	{
		string naziv;
		string izvodjac;

		public KriterijumPretragePesama(string n, string i)
		{
			naziv = n;
			izvodjac = i;
		}
		/// <summary>
		/// Leaves both strings null until Primi sets them. Posalji needs them set, since
		/// Encoding.GetBytes throws on a null string.
		/// </summary>
		public KriterijumPretragePesama()
		{ }

		public string NazivPesme
		{
			get { return naziv; }
		}
		public string ImeIzvodjaca
		{
			get { return izvodjac; }
		}


		public override void Posalji(Socket s)
		{
			byte[] naz = System.Text.Encoding.UTF8.GetBytes(naziv);
			byte[] izv = System.Text.Encoding.UTF8.GetBytes(izvodjac);

			// The prefix counts only the body: two 4-byte lengths plus both UTF-8 strings. For
			// example, "ab" and "xyz" give 4 + 4 + 2 + 3 = 13.
			int len = 4 + 4 + naz.Length + izv.Length;

			byte[] b = new byte[len];

			// The prefix is sent before the body so the receiver can size its buffer.
			s.Send(BitConverter.GetBytes(len));

			BitConverter.GetBytes(naz.Length).CopyTo(b, 0);
			BitConverter.GetBytes(izv.Length).CopyTo(b, 4);

			naz.CopyTo(b, 8);
			izv.CopyTo(b, naz.Length + 8);

			s.Send(b);

		}

		public override void Primi(Socket s)
		{
			byte[] b0 = new byte[4];

			Komanda.PrimiSve(s, b0);

			int len = BitConverter.ToInt32(b0, 0);

			byte[] b = new byte[len];

			Komanda.PrimiSve(s, b);

			int nl = BitConverter.ToInt32(b, 0);
			int il = BitConverter.ToInt32(b, 4);

			naziv = Encoding.UTF8.GetString(b, 8, nl);
			izvodjac = Encoding.UTF8.GetString(b, 8 + nl, il);
		}
	}
}

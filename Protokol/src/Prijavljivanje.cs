/*
 * Sends a user name and a secret string under TPP_VEZA. The payload is two 4-byte lengths followed
 * by both UTF-8 strings, and Primi uses those lengths to split the body back into the two strings.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Protokol
{
	public class Prijavljivanje : Komanda
	{
		string korisnickoIme;
		string sifra;
		
		public Prijavljivanje(string i, string s, long sid):
			base(sid,tipKomande.TPP_VEZA)
		{
			korisnickoIme = i;
			sifra = s;
		}

		public Prijavljivanje(ZaglavljeKomande zagl)
			: base(zagl)
		{}

		public override void Izvrsi(Komande obrada)
		{
			obrada.Prijavljivanje(korisnickoIme, sifra);
		}
	
		public override void Posalji(Socket s)
		{
			byte[] kor = System.Text.Encoding.UTF8.GetBytes(korisnickoIme);
			byte[] sif = System.Text.Encoding.UTF8.GetBytes(sifra);

			// Example: a 4-byte name and a 6-byte secret give 4 + 4 + 4 + 6 = 18 payload bytes.
			// The name sits at 8 and the secret at 12.
			int velicina = sizeof(Int32) + sizeof(Int32) + kor.Length + sif.Length;
			zaglavlje.duzina += velicina; 

			byte[] b = new byte[velicina];

			zaglavlje.Posalji(s);

			BitConverter.GetBytes(kor.Length).CopyTo(b, 0);
			BitConverter.GetBytes(sif.Length).CopyTo(b, 4);
			
			kor.CopyTo(b, 8);
			sif.CopyTo(b, 8 + kor.Length);

			s.Send(b);
		}

		public override void Primi(Socket s)
		{
			byte[] b = new byte[zaglavlje.duzina - ZaglavljeKomande.duzinaZaglavlja];
			PrimiSve(s, b);

			int cl = BitConverter.ToInt32(b, 0);
			int sl = BitConverter.ToInt32(b, 4);

			// cl and sl come from the sender. Their slices must fit inside b, which is sized from
			// the header length.
			korisnickoIme = System.Text.Encoding.UTF8.GetString(b, 8, cl);
			sifra = System.Text.Encoding.UTF8.GetString(b, 8 + cl, sl);
		}
	}
}

using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// Parametar pretrage naloga, sadrzi korisnicko ime i nivo ovlascenja
	/// </summary>
	public class KriterijumPretrageNaloga : Parametar
	{
		private string korisnickoIme;
		private int nivoOvlascenja;

		/// <summary>
		/// konstruktor koji postavlja kriterijume pretrage
		/// </summary>
		/// <param name="ki">korisnicko ime</param>
		/// <param name="no">nivo ovlascenja</param>
		public KriterijumPretrageNaloga(string ki, int no)
		{
			korisnickoIme=ki;
			nivoOvlascenja=no;
		}

		/// <summary>
		/// prazan konstruktor za potrebe prijema
		/// </summary>
		public KriterijumPretrageNaloga()
		{
			
		}

		#region Svojstva
		public string KorisnickoIme
		{
			get
			{
				return korisnickoIme;
			}
		}

		public int NivoOvlascenja
		{
			get
			{
				return nivoOvlascenja;
			}
		}
		#endregion

		/// <summary>
		/// metoda koja salje kriterijum pretrage, prvo se salje velicina pa podaci
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public override void Posalji(Socket s)
		{
			// As a Parametar this travels outside the command header length, so it carries its own
			// 4-byte size prefix. vel counts only the bytes after that prefix. Example: name "ana"
			// gives a prefix of 11, then 11 bytes.
			byte []ki=Encoding.UTF8.GetBytes(korisnickoIme);

			int vel=8+ki.Length;//sizeof(int)+sizeof(int)+[ime]
			byte []b=new byte[vel];

			s.Send(BitConverter.GetBytes(vel));

			BitConverter.GetBytes(nivoOvlascenja).CopyTo(b, 0);
			BitConverter.GetBytes(ki.Length).CopyTo(b, 4);
			ki.CopyTo(b, 8);

			s.Send(b);
		}

		/// <summary>
		/// metoda koja prima kriterijum pretrage
		/// </summary>
		/// <param name="s">soket preko kojeg se prima poruka</param>
		public override void Primi(Socket s)
		{
			//velicina parametra
			byte []b=new byte[sizeof(int)];
			Komanda.PrimiSve(s, b);
			// The prefix is read first so the body buffer has the exact size. Reading more would
			// consume the next item on the stream.
			int buffLen=BitConverter.ToInt32(b, 0);
			byte []p=new byte[buffLen];

			Komanda.PrimiSve(s, p);
			this.nivoOvlascenja=BitConverter.ToInt32(p, 0);
			int vime=BitConverter.ToInt32(p, 4);
			this.korisnickoIme=Encoding.UTF8.GetString(p, 8, vime);
		}

	}//kraj klase
}//kraj name space

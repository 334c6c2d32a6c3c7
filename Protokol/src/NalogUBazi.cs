using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// Predstavlja objekat koji sadrzi informacije o nalogu i sadrzaj je metode koja pristupa stvarima iz baze
	/// </summary>
	public class NalogUBazi : Nalog
	{
		/// <summary>
		/// This layout differs from Nalog's, so the receiver must use NalogUBazi.Primi. Nalog.Primi
		/// would read the ovlascenja bytes as part of the ticks.
		/// </summary>
		private string ime;
		private string sifra;
		private int ovlascenja;

		public NalogUBazi(long i, string ki, int no, DateTime vr):base(i, vr)
		{
			ime=ki;
			ovlascenja=no;
		}

		public NalogUBazi()
		{
			
		}

		/// <summary>
		/// This form sets id to 0 and is the only constructor that stores a password.
		/// </summary>
		public NalogUBazi(string ki, string s, int no, DateTime vr):base(0, vr)
		{
			ime=ki;
			sifra=s;
			ovlascenja=no;
		}

		#region Svojstva
		public string KorisnickoIme
		{
			get
			{
				return ime;
			}
		}

		public string Sifra
		{
			get
			{
				return sifra;
			}
			set
			{
				sifra=value;
			}
		}

		public int NivoOvlascenja
		{
			get
			{
				return ovlascenja;
			}
		}
		#endregion

		/// <summary>
		/// metoda koja salje podatke o nalogu (bez sifre), prvo se salje velicina pa podaci
		/// </summary>
		/// <param name="s">soket ka kom se salje poruka</param>
		public override void Posalji(Socket s)
		{
			// sifra is never written, so after Primi it stays null on the receiving side. Example:
			// name "ana" gives vel 20+3=23.
			byte []im=Encoding.UTF8.GetBytes(ime);
			long vr=vreme.Ticks;

			int vel=20+im.Length;//4(id)+4(ovlascenja)+8(vreme)+4(duzina imena)+[ime]
			byte []b=new byte[vel];

			s.Send(BitConverter.GetBytes(vel));

			BitConverter.GetBytes((int)id).CopyTo(b, 0);
			BitConverter.GetBytes(ovlascenja).CopyTo(b, 4);
			BitConverter.GetBytes(vr).CopyTo(b, 8);
			BitConverter.GetBytes(im.Length).CopyTo(b, 16);
			im.CopyTo(b, 20);

			s.Send(b);
		}

		/// <summary>
		/// metoda koja prima podatke o nalogu
		/// </summary>
		/// <param name="s">soket preko kojeg se prima poruka</param>
		public override void Primi(Socket s)
		{
			byte []b=new byte[sizeof(int)];
			Komanda.PrimiSve(s, b);
			int buffLen=BitConverter.ToInt32(b, 0);
			byte []p=new byte[buffLen];

			Komanda.PrimiSve(s, p);
			this.id=BitConverter.ToInt32(p, 0);
			this.ovlascenja=BitConverter.ToInt32(p, 4);
			long vr=BitConverter.ToInt64(p, 8);
			this.vreme=new DateTime(vr);
			// The name length sits after the 8-byte ticks, at 16, and the name itself starts at
			// 20.
			int vime=BitConverter.ToInt32(p, 16);
			this.ime=Encoding.UTF8.GetString(p, 20, vime);
		}

	}//kraj klase
}//kraj name space

using System;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// struktura koja predstavlja objekat za slanje tpp poruka, nije deo klase komande
	/// zato sto periodicne poruke ne sadrze zaglavlje kakvo imaju
	/// ostale komande; poruke koje server pravi za promenu statusa reprodukcije
	/// </summary>
	public struct StatusServera
	{		
		/// <summary>
		/// redni broj promene stanja reprodukcije
		/// </summary>
		public long rbStanja;

		/// <summary>
		/// trenutna pesma za playlistu
		/// </summary>
		public long trenutnaPesma;

		/// <summary>
		/// id pesme za rad sa playlistama, jer pesma moze postojati i u razlicitim playlistama
		/// </summary>
		public long idPesme;

		/// <summary>
		/// polozaj na skali 0-100
		/// </summary>
		public short pozicija;

		/// <summary>
		/// jacina zvuka skale 0-100
		/// </summary>
		public short jacinaZvuka;

		/// <summary>
		/// status: play, pause, stop
		/// </summary>
		public stanjeReprodukcije stanje;

		/// <summary>
		/// tip komande koja je dovela do promene stanja
		/// </summary>
		public tipKomande komanda;

		/// <summary>
		/// konstruktor koji instancira objekat koji predstavlja status servera
		/// </summary>
		/// <param name="rb">broj promena statusa</param>
		/// <param name="t">pesma u listi</param>
		/// <param name="id">jedinstveni id pesme za playlistu</param>
		/// <param name="p">polozaj reprodukcije</param>
		/// <param name="jz">jacina zvuka</param>
		/// <param name="s">stanje aplikacije</param>
		/// <param name="kom">tip komande koja dovodi do promene stanja</param>
		public StatusServera(long rb, long t, long id, short p, short jz, stanjeReprodukcije s, tipKomande kom)
		{
			rbStanja=rb;

			trenutnaPesma=t;

			idPesme=id;

			pozicija=p;
			jacinaZvuka=jz;

			stanje=s;

			komanda=kom;

		}//kraj konstruktora

		/// <summary>
		/// metoda koja salje objekat statusa (ne sadrzi zaglavlje)
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public void Posalji(Socket s)
		{
			// Layout: rbStanja is 8 bytes at 0, trenutnaPesma and idPesme are 4 bytes each at 8
			// and 12, and pozicija and jacinaZvuka sit at 16 and 18. stanje is a short at 20 and
			// komanda an int at 22, so 22+4=26.
			byte []b=new byte[26];//8+4+4+2+2+2+4

			BitConverter.GetBytes(rbStanja).CopyTo(b, 0);

			// These longs are narrowed to int, so only 32 bits of each id travel.
			BitConverter.GetBytes((int)trenutnaPesma).CopyTo(b, 8);
			BitConverter.GetBytes((int)idPesme).CopyTo(b, 12);

			BitConverter.GetBytes(pozicija).CopyTo(b, 16);
			BitConverter.GetBytes(jacinaZvuka).CopyTo(b, 18);

			BitConverter.GetBytes((short)stanje).CopyTo(b, 20);
			BitConverter.GetBytes((int)komanda).CopyTo(b, 22);

			// Locking on the socket keeps this 26-byte block from interleaving with other sends
			// that lock the same socket object. Sends made without that lock are not covered.
			lock(s)
			{
				s.Send(b);
			}
		}//kraj metode

		/// <summary>
		/// metoda koja prima objekat statusa (ne sadrzi zaglavlje)
		/// </summary>
		/// <param name="s">soket preko kojeg se salje poruka</param>
		public void Primi(Socket s)
		{
			byte []b=new byte[26];//8+4+4+2+2+2+4

			s.Receive(b);

			rbStanja=BitConverter.ToInt64(b, 0);

			trenutnaPesma=BitConverter.ToInt32(b, 8);
			idPesme=BitConverter.ToInt32(b, 12);

			pozicija=BitConverter.ToInt16(b, 16);
			jacinaZvuka=BitConverter.ToInt16(b, 18);

			stanje=(stanjeReprodukcije)BitConverter.ToInt16(b, 20);
			komanda=(tipKomande)BitConverter.ToInt32(b, 22);

		}//kraj metode

	}//kraj strukture

}//kraj name space

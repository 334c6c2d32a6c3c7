using System;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Objekat za slanje/prijem komande, sadrzi zaglavlje kao i parametar koji predstavlja
	/// jedan od dva argument pretrage
	/// </summary>
	public class Pretraga : Komanda
	{
		private bool nalozi;

		public Pretraga(bool pn, long sid):base(sid, tipKomande.TPP_PRETRAGA)
		{
			nalozi=pn;
		}

		public Pretraga(ZaglavljeKomande zagl):base(zagl)
		{
			
		}

		public override void Izvrsi(Komande obrada)
		{
			//izvrsava se odgovarajuca akcija
			//provera flaga i odgovarajuci event

			KriterijumPretrageNaloga kpn;

			if(nalozi==true)
			{
				kpn=(KriterijumPretrageNaloga)parametri[0];
				obrada.PretragaNaloga(kpn.KorisnickoIme, kpn.NivoOvlascenja);
			}
			else
			{
				KriterijumPretragePesama kpp=(KriterijumPretragePesama)this.parametri[0];
				obrada.PretragaPesama(kpp.NazivPesme, kpp.ImeIzvodjaca);
			}
		}

		/// <summary>
		/// Metoda za slanje komande, jedini argument se inicijalizuje 
		/// metodom za dodavanje parametara
		/// </summary>
		/// <param name="s">utic preko kog se salje poruka</param>
		public override void Posalji(Socket s)
		{
			// Unless exactly one criterion is packed, nothing is sent, not even the header.
			if(this.brojParametara!=1)
			{
				return;
			}

			// The payload is the bool flag and the parameter count as a 2-byte short. The
			// criterion follows with its own size prefix and is not counted in duzina.
			int vel=3;//1(bool)+2(short)
			//zaglavlje
			this.zaglavlje.duzina+=vel;
			byte []b=new byte[vel];
			
			zaglavlje.Posalji(s);
			//pakovanje
			BitConverter.GetBytes(nalozi).CopyTo(b, 0);
			BitConverter.GetBytes(brojParametara).CopyTo(b, 1);
			s.Send(b);

			((Parametar)parametri[0]).Posalji(s);	
		}

		/// <summary>
		/// metoda za prijem komande, zove se indirektno cim se primi i info o potom stvori
		/// instanca klase na kojoj je pozvana ova metoda
		/// </summary>
		/// <param name="s">utic preko kog se salje poruka</param> 
		public override void Primi(Socket s)
		{
			byte []b=new byte[this.zaglavlje.duzina-ZaglavljeKomande.duzinaZaglavlja];

			PrimiSve(s, b);
			nalozi=BitConverter.ToBoolean(b, 0);
			// The criterion class is chosen by the flag, so it must match the class the sender
			// packed. Izvrsi casts parametri[0] on the same flag.
			brojParametara=BitConverter.ToInt16(b, 1);

			Parametar kriterijum;
			//kriterijum se prima i upakuje u kolekciju parametara komande
			if(nalozi==true)
			{
				kriterijum=new KriterijumPretrageNaloga();
			}
			else
			{
				kriterijum=new KriterijumPretragePesama();
			}
			kriterijum.Primi(s);
			this.parametri.Add(kriterijum);
		}//kraj metode

		/// <summary>
		/// metoda koja uz ogranicenje broja parametara vrsi dodavanje parametara u kolekciju
		/// parametara ovog objekta komande
		/// </summary>
		/// <param name="pod">parametar koji se dodaje u poruku</param>
		public override void Upakuj(Parametar pod)
		{
			// Only the first criterion is kept; later calls are ignored.
			if(this.brojParametara>=1)
			{
				return;
			}
			base.Upakuj(pod);
		}

	}//kraj klase
}//kraj name space

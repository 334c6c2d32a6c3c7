using System;
using System.Net.Sockets;
using System.Text;

namespace Protokol
{
	/// <summary>
	/// Predstavlja element niza kada je potrebno preneti objekat ovog tipa kao argument metode 
	/// koja vraca niz elemenata
	/// </summary>
	public class Pesma : Parametar
	{
		/// <summary>
		/// promenljive koje predstavljaju vrednosti koje se salju u paketu
		/// </summary>
		protected long id;
		protected DateTime vreme;
		
		/// <summary>
		/// konstruktor koji stvara novoinstancirani objekat sa dodeljenim vrednostima
		/// </summary>
		/// <param name="i">id jedica</param>
		/// <param name="vr">vreme stvaranja zapisa u bazi</param>
		public Pesma(long i, DateTime vr)
		{
			id=i;
			vreme=vr;
		}

		/// <summary>
		/// prazan konstruktor za potrebe prijema
		/// </summary>
		public Pesma()
		{
			
		}

		#region Svojstva
		/// <summary>
		/// svojstvo kojim se pristupa id-ju objekta
		/// </summary>
		public long ID
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// svojstvo koje se koristi za prosledjivanje vremena objekta
		/// </summary>
		public DateTime Vreme
		{
			get
			{
				return vreme;
			}
		}
		#endregion

		/// <summary>
		/// metoda koja salje element jedne sernijalizovane kolekcije, pored id-ja
		/// stvari podatak o velicini svakog tipa tako da to ne radi metod u predatku (jednoduzi prenos)
		/// </summary>
		/// <param name="s">objekat soketa</param>
		public override void Posalji(Socket s)
		{
			long vr=vreme.Ticks;

			int vel=12;//sizeof(long)+sizeof(int)
			
			byte []b=new byte[vel];

			//zaglavlje ne stavljam zato sto je tip akcije implicitan
			s.Send(BitConverter.GetBytes(vel));

			//pakuje se int koji se posle otpakuje kao -> (long)(int)
			BitConverter.GetBytes((int)id).CopyTo(b, 0);
			BitConverter.GetBytes(vr).CopyTo(b, 4);
			
			s.Send(b);
		}

		/// <summary>
		/// metoda koja prima element jedne serijalizovane kolekcije
		/// </summary>
		/// <param name="s">--,--</param>
		public override void Primi(Socket s)
		{
			//koliki je to objekat
			//kako bih znao duzinu buffera
			byte []b=new byte[sizeof(int)];
			Komanda.PrimiSve(s, b);
			int buffLen=BitConverter.ToInt32(b, 0);
			b=new byte[buffLen];

			Komanda.PrimiSve(s, b);
			this.id=BitConverter.ToInt32(b, 0);
			long vr=BitConverter.ToInt64(b, 4);
			this.vreme=new DateTime(vr);
		}

	}//kraj klase
}//kraj name space

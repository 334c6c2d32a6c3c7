using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Osnovna klasa za parametre koji se upakuju u komandu i salju zajedno sa njom
	/// </summary>
	public abstract class Parametar
	{
		/// <summary>
		/// velicina parametra u bajtovima
		/// </summary>
		protected long velicina;

		/// <summary>
		/// metoda koja salje parametar
		/// </summary>
		/// <param name="s">soket preko kojeg se salje parametar</param>
		public abstract void Posalji(Socket s);

		/// <summary>
		/// metoda koja prima parametar
		/// </summary>
		/// <param name="s">soket preko kojeg se prima parametar</param>
		public abstract void Primi(Socket s);

		/// <summary>
		/// Parameters follow the command payload and are not counted in the header length. Each
		/// Posalji must therefore write its own size prefix for Primi to read.
		/// </summary>
		public Parametar()
		{
			
		}

	}//kraj klase
}//kraj name space

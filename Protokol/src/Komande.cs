/*
 * Declares the callbacks that the shown commands' Izvrsi methods dispatch to. A received command
 * decodes its fields and calls the matching method with plain values. Spisak commands and
 * RezultatPretrageID make one call per carried parameter, so an implementer never touches wire
 * bytes.
 */
using System;
using System.Net.Sockets;

namespace Protokol
{
	/// <summary>
	/// Interfejs obrade komandi
	/// Svaka klasa za obradu komandi treba da implementira
	/// tj da definise funkcije ove klase
	/// </summary>
	public interface Komande
	{
		void Prijavljivanje(string ki, string s);
		void IDSesije(long sesija, long korisnik, short vreme);
		void PrekidVeze();

		void SpisakListePesama(long id, DateTime vr);
		void IzmenaListe(bool dod, long id, long poz);
		void IzmenaPozListe(long id, long sp, long np);

		/// <summary>
		/// Receives the raw command type, so one method serves every type a PregledSpiska can be
		/// built with. Reprodukcija below works the same way.
		/// </summary>
		void PregledSpiska(tipKomande t);
		void SpisakPesama(long id, DateTime vr);
		void SpisakNaloga(long id, DateTime vr);

		void DodavanjePesme(string ime, string izv, short duz, Int32 vel);
		void DodavanjeNaloga(string ime, string sifra, int nivo);
		/// <summary>
		/// nalog is true only when the command type was TPP_NALOZI_BRISANJE.
		/// </summary>
		void BrisanjeIzBaze(bool nalog, long id);
		void IzmenaPesme(long id, string nIme, string nIzv);
		void IzmenaNaloga(long id, string ni, string ns, int nn);

		void Reprodukcija(tipKomande kom);
		void PromenaReprodukcije(tipKomande t, int vr);
		void PodesavanjeListe(bool ponavljanje, bool slIzbor, int duplikati, int duzina);
		void PodesavanjeSistema(short vrSesije, short brSesija);
		/// <summary>
		/// lst is true when the command type was TPP_PODESAVANJA_LISTE_PREGLED.
		/// </summary>
		void PregledPodesavanja(bool lst);

		void PretragaPesama(string n, string i);
		void PretragaNaloga(string ki, int n);
		void RezultatPretrage(bool n, long id, DateTime vr);
		void PretragaPoID(bool n, long id);
		/// <summary>
		/// rez is the received Parametar: a NalogUBazi when n is true, otherwise a PesmaUBazi.
		/// </summary>
		void RezultatPretragePoID(bool n, object rez);

		void PocetakPrenosaPesme();
		void Odgovor();
		void Greska(string por);
		void ObradaStanja();
	}
}

/*
 * Gives a do-nothing implementation of the Komande interface: every command method is virtual with
 * an empty body. A subclass overrides only the commands it handles, and each command it does not
 * override is accepted and ignored. No state is kept here, and no method calls another, so the
 * order of calls does not matter.
 */
using System;
using System.Net.Sockets;
using Protokol;

namespace AudioServer
{
	///<summary>
	///Klasa koja predstavlja adapter za obradu pristiglih komandi
	///</summary> 
	public class AdapterServerKomandi : Komande
	{
        /// <summary>
        /// Empty body: a subclass that leaves this out ignores the command without error.
        /// </summary>
        public virtual void Prijavljivanje(string ki, string s) { }

        public virtual void IDSesije(long sesija, long korisnik, short vreme) { }

        public virtual void PrekidVeze() { }

        public virtual void SpisakListePesama(long id, DateTime vr) { }

        public virtual void IzmenaListe(bool dod, long id, long poz) { }

        public virtual void IzmenaPozListe(long id, long sp, long np) { }

        /// <summary>
        /// The command type argument lets one override tell apart several list-view requests.
        /// </summary>
        public virtual void PregledSpiska(tipKomande t) { }

        public virtual void SpisakPesama(long id, DateTime vr) { }

        public virtual void SpisakNaloga(long id, DateTime vr) { }

        public virtual void DodavanjePesme(string ime, string izv, short duz, int vel) { }

        public virtual void DodavanjeNaloga(string ime, string sifra, int nivo) { }

        public virtual void BrisanjeIzBaze(bool nalog, long id) { }

        public virtual void IzmenaPesme(long id, string nIme, string nIzv) { }

        public virtual void IzmenaNaloga(long id, string ni, string ns, int nn) { }

        /// <summary>
        /// One handler for all playback commands, chosen by the command type.
        /// </summary>
        public virtual void Reprodukcija(tipKomande kom) { }

        /// <summary>
        /// Like Reprodukcija, plus an integer value for commands that need one.
        /// </summary>
        public virtual void PromenaReprodukcije(tipKomande t, int vr) { }

        public virtual void PodesavanjeListe(bool ponavljanje, bool slIzbor, int duplikati, int duzina) { }

        public virtual void PodesavanjeSistema(short vrSesije, short brSesija) { }

        public virtual void PregledPodesavanja(bool lst) { }

        public virtual void PretragaPesama(string n, string i) { }

        public virtual void PretragaNaloga(string ki, int n) { }

        public virtual void RezultatPretrage(bool n, long id, DateTime vr) { }

        public virtual void PretragaPoID(bool n, long id) { }

        /// <summary>
        /// The result comes as object, so an override must check or cast it to the type it expects.
        /// </summary>
        public virtual void RezultatPretragePoID(bool n, object rez) { }

        public virtual void PocetakPrenosaPesme() { }

        public virtual void Greska(string por) { }

        public virtual void ObradaStanja() { }

        /// <summary>
        /// Takes no arguments, so an override gets nothing from the caller.
        /// </summary>
        public virtual void Odgovor() { }

	}
}

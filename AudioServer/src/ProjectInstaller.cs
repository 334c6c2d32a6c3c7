using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace AudioServer
{
    /// <summary>
    /// Klasa sluzi za instalaciju ove aplikacije kao servisa.
    /// </summary>
    /// <remarks>
    /// Servisi su specijalni tipovi procesa za Widows, koji mogu pokrenuti i raditi bez interakcije
    /// sa korisnikom. Sesije koje se koriste za pokretanje takvih aplikacija nakon logovanja (logon) nemaju pristup
    /// desktopu uopste, odnosno bilo kojoj vrsti drugih mogucnosti. Klasa 'Installer' je klasa, koju treba  
    /// da nasledi svaka klasa, koja obavlja instalcije. MS Visual Studio .NET ima ocigledno jednostavnu podrsku, 
    /// da ovu klasu konvertujete u instalacionu klasu. Primetite, da je instalaciona klasa popunjena sa jos dve 
    /// klase, koje predstavljaju instalaciju servisa i instalaciju procesa servisa.
    /// </remarks>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {

        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller AudioServerInstaller;
        private System.ComponentModel.Container components = null;
        public ProjectInstaller(){
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        protected override void Dispose(bool disposing){
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region Component Designer generated code
        /// <summary>
        /// The service runs as LocalSystem, which needs no account of its own, hence the null
        /// Username and Password. ServiceName is the key the service control manager uses, so
        /// changing it installs a separate service. Automatic start launches it at boot without a
        /// logged-on user.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.AudioServerInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            //
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // AudioServerInstaller
            //
            this.AudioServerInstaller.DisplayName = "Galrovia Audio Server";
            this.AudioServerInstaller.ServiceName = "Galrovia Audio Server";
            this.AudioServerInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                                                                                       this.serviceProcessInstaller1,
                                                                                       this.AudioServerInstaller});

        }
        #endregion

    }

    /// <summary>
    /// A playback command passed from a session to the server. vrednost carries the argument from
    /// PromenaReprodukcije; Reprodukcija always passes 0.
    /// </summary>
    public struct komandaReprodukcije
    {
        public Protokol.tipKomande komanda;
        public int vrednost;

        public komandaReprodukcije(Protokol.tipKomande k, int v)
        {
            komanda = k;
            vrednost = v;
        }
    };
}

/*
 * Provides the single ServidorFixture shared by every class in the SigISS collection, plus the
 * ComServidor base that hands those classes the plug-in and the fixture. The fixture starts
 * ServidorSigISS on a loopback port and makes a new temp folder the process's current directory,
 * so the plug-in's relative lotes/ paths land there. Dispose stops the server, restores the
 * directory and deletes the folder. Envio gives each call its own lot and RPS numbers from a
 * static counter, so records written by different tests never share file names.
 */
namespace plugin_tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using nfsecomum;
    using nfsetipos;
    using plugins;
    using sigiss_servidor;
    using Xunit;

    /// <summary>
    /// Starts the SigISS stand-in on a free port of 127.0.0.1 and runs the tests in an empty
    /// folder, where the plug-in writes lotes/.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public static readonly XNamespace ns = "http://www.abrasf.org.br/nfse.xsd";
        public const string Cnpj = "11222333000181";
        /// <summary>
        /// Incremented before use, so the first Envio yields lot 000101 and RPS 101.
        /// </summary>
        private static int sequencia = 100;
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "plugin_tests_" + Guid.NewGuid().ToString("N"));
        private readonly string amostra = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "amostras", "enviar.xml");
        private readonly string anterior = Directory.GetCurrentDirectory();
        public readonly ServidorSigISS SigISS;

        public ServidorFixture()
        {
            // Port 0 lets the system pick a free port; the listener is stopped once the number is
            // read so the server can bind that port.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            SigISS = new ServidorSigISS(porta);
            SigISS.Iniciar();
            Directory.CreateDirectory(pasta);
            // The current directory is process-wide, so the tests that depend on it are kept in
            // one collection and run one after another.
            Directory.SetCurrentDirectory(pasta);
        }

        /// <summary>
        /// The sample lot (examples/amostras/enviar.xml) under a new zero-padded lot number and a
        /// new RPS number.
        /// </summary>
        public BeltaroEnviarLoteRpsEnvio Envio()
        {
            BeltaroEnviarLoteRpsEnvio envio;
            using (FileStream f = File.OpenRead(amostra))
                envio = (BeltaroEnviarLoteRpsEnvio)new XmlSerializer(typeof(BeltaroEnviarLoteRpsEnvio)).Deserialize(f);
            sequencia++;
            envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote = "000" + sequencia;
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = sequencia.ToString();
            return envio;
        }

        public static tcInfDeclaracaoPrestacaoServico Rps(BeltaroEnviarLoteRpsEnvio envio)
        {
            return envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
        }

        public void Dispose()
        {
            SigISS.Parar();
            // Restored before the delete so the process no longer runs inside the folder being
            // removed.
            Directory.SetCurrentDirectory(anterior);
            Directory.Delete(pasta, true);
        }
    }

    /// <summary>
    /// Base of the tests that call the plug-in, as the host does, against the stand-in.
    /// </summary>
    public abstract class ComServidor
    {
        protected readonly ServidorFixture servidor;
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets its own plug-in
        /// object, called the way the host would call it.
        /// </summary>
        protected readonly IPluginSolucao plugin = new plugin_sigiss_lorvitix();

        protected ComServidor(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        protected string Envia(BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = null;
            plugin.BeltaroEnviarLoteRps(envio, servidor.SigISS.Url, null, ref resposta);
            return resposta;
        }
    }

    /// <summary>
    /// Ties the fixture to the SigISS collection, so one server and one folder serve every class
    /// marked with that name.
    /// </summary>
    [CollectionDefinition("SigISS")]
    public class ColecaoSigISS : ICollectionFixture<ServidorFixture>
    {
    }
}

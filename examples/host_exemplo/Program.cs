// Plays the host program's part: reads a request file into the host's envelope, creates the
// plug-in, calls it through IPluginSolucao and prints resposta.
// Use: mono host_exemplo.exe <operacao> [arquivo.xml] [url]
namespace host_exemplo
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using nfsecomum;
    using nfsetipos;

    public static class Program
    {
        /// <summary>
        /// args[0] picks the operation; args[1], the request XML file, is read only by the Beltaro
        /// cases, and args[2] is optional, so url becomes "" when it is absent. On success resposta
        /// goes to standard output and the exit code is 0. Any exception, including
        /// IndexOutOfRangeException when args is empty, puts its message on standard error and
        /// gives 1.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                // The plug-in is built directly, and every call below passes null as the
                // certificate.
                IPluginSolucao plugin = new plugins.plugin_sigiss_lorvitix();
                string resposta = "", homologacao = "";
                string url = args.Length > 2 ? args[2] : "";
                switch (args[0])
                {
                    case "Versao":
                        plugin.Versao(ref resposta);
                        break;
                    case "RetornaURLs":
                        plugin.RetornaURLs(ref resposta, ref homologacao);
                        // RetornaURLs fills two ref strings, which are joined here into two
                        // labelled lines.
                        resposta = "producao: " + resposta + Environment.NewLine + "homologacao: " + homologacao;
                        break;
                    case "BeltaroEnviarLoteRps":
                        plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                        break;
                    case "BeltaroEnviarLoteRpsSincrono":
                        // This passes 1 as tentativas and 0 as intervalo in the IPluginSolucao
                        // signature.
                        plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, null, 1, 0, ref resposta);
                        break;
                    case "BeltaroConsultarLoteRps":
                        plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), url, null, ref resposta);
                        break;
                    case "BeltaroConsultarNfseRps":
                        plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), url, null, ref resposta);
                        break;
                    case "BeltaroConsultarNfse":
                        plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), url, null, ref resposta);
                        break;
                    case "BeltaroCancelarNfse":
                        plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(args[1]), url, null, ref resposta);
                        break;
                    default:
                        throw new ArgumentException("Operação desconhecida: " + args[0]);
                }
                Console.WriteLine(resposta);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// XmlSerializer reads the whole file as T, so the root element must match T's root name
        /// and the ABRASF namespace, or Deserialize throws and Main returns 1. The using block
        /// closes the file once deserialization ends.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (FileStream f = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(f);
        }
    }
}

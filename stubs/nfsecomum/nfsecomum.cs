// Stand-in for the host's library (namespace nfsecomum): only what plugin_sigiss_lorvitix uses.
// The host program hands the real one to its plug-ins; no registry serves it.
namespace nfsecomum
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Serialization;
    using nfsetipos;

    /// <summary>
    /// Interface que o host chama em cada plug-in de solução.
    /// </summary>
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        /// <summary>
        /// Escreve a linha, com a hora, na saída de erro.
        /// </summary>
        public static void WriteLine(string texto)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + texto);
        }
    }

    public static class Rotinas
    {
        /// <summary>
        /// Resposta ABRASF (ListaMensagemRetorno) para uma operação que o plug-in não implementa.
        /// </summary>
        public static string OperacaoNaoImplementada(string operacao)
        {
            ListaMensagemRetorno lista = new ListaMensagemRetorno();
            lista.MensagemRetorno = new tcMensagemRetorno[1];
            lista.MensagemRetorno[0] = new tcMensagemRetorno();
            lista.MensagemRetorno[0].Codigo = "E999";
            lista.MensagemRetorno[0].Mensagem = "Operação " + operacao + " não implementada";
            StringWriter texto = new StringWriter();
            new XmlSerializer(typeof(ListaMensagemRetorno)).Serialize(texto, lista);
            return texto.ToString();
        }
    }
}

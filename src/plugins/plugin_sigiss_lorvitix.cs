/*
 * Adapts a generic RPS and NFS-e plugin interface to a municipal web service reached through a
 * generated web service proxy. BeltaroEnviarLoteRps converts the first RPS of a lot into the
 * proxy's request and calls GerarNota. It answers with an EnviarLoteRpsResposta and records the
 * outcome in text files under a "lotes" folder, keyed by lot, by RPS and, on success, by note
 * number. The query methods never call the service: they read those files back through
 * CarregaDados and rebuild an answer, so a query finds data only when a file with its key exists.
 * The service is called only from BeltaroEnviarLoteRps (directly or through
 * BeltaroEnviarLoteRpsSincrono) and from BeltaroCancelarNfse. GravaDados and CarregaDados share a
 * fixed line layout, and CaminhoLote keeps every key inside the folder.
 */
namespace plugins
{
    using nfsecomum;
    using nfsetipos;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Apart from constants the class holds one field; the data shared between sending and querying
    /// lives in the files under "lotes", so a query does not need the same instance that sent the
    /// lot.
    /// </summary>
    public class plugin_sigiss_lorvitix : IPluginSolucao
    {
        /// <summary>
        /// VERSAONOVA is what Versao reports to the caller; VERSAO only appears in log lines.
        /// </summary>
        private const string VERSAONOVA = "3";
        private const string VERSAO = "v3 25/11/2020";
        private EnviarLoteRpsResposta respEnvio = null;

        private const string NAMESPACE = "";
        private const string CABECALHO = "";

        /// <summary>
        /// Reports VERSAONOVA through the ref parameter; the incoming value is ignored.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Only the production address is filled; homologacao is set to an empty string, so a
        /// caller choosing the homologation environment gets no endpoint from this plugin.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://saojoaodemeriti.sigiss.com.br:443/saojoaodemeriti/ws/sigiss_ws.php?wsdl";
            homologacao = "";
        }

        /// <summary>
        /// Registered as the process-wide server certificate callback before each service call. It
        /// logs the server certificate's name and accepts the connection only when the TLS stack
        /// reported no policy errors, so a name mismatch or an untrusted chain makes the call fail.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends one lot: converts it, passes the request through XML text, calls GerarNota,
        /// serializes the converted answer into resposta and then writes the data files the query
        /// methods read. resposta is assigned before any file is written, so an exception while
        /// writing files leaves it already set. Only ListaRps[0] is used, both for the request and
        /// for the keys.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_sigiss_lorvitix BeltaroEnviarLoteRps " + VERSAO);

            // Cria o serviço
            proxy_sigiss_lorvitix.tcDescricaoRps req = ConverteEnviarLoteRpsEnvio(envio);

            //Converte para string
            Stream strm = new MemoryStream(512000);
            XmlSerializer xml = new XmlSerializer(typeof(proxy_sigiss_lorvitix.tcDescricaoRps));
            xml.Serialize(strm, req);
            strm.Seek(0, SeekOrigin.Begin);
            // strm.Length is read after the Seek, so the array holds everything the serializer
            // wrote; the cast to int limits this to streams under 2 GB.
            byte[] b = new byte[strm.Length];
            strm.Read(b, 0, (int)strm.Length);
            string input = System.Text.Encoding.UTF8.GetString(b);
            // Each Replace drops an element only when it matches exactly the element holding 0,
            // e.g. "<rps_num>0</rps_num>"; "<rps_num>10</rps_num>" is untouched. The edited text
            // is logged and then deserialized, so the request actually sent is the object rebuilt
            // from this text, not the one ConverteEnviarLoteRpsEnvio returned.
            input = input.Replace("<rps_num>0</rps_num>", "").Replace("<rps_dia>0</rps_dia>", "").Replace("<rps_mes>0</rps_mes>", "").Replace("<rps_ano>0</rps_ano>", "").Replace("<crc>0</crc>", "");
            Log.WriteLine("ENVIO convertido\r\n" + input);
            strm = new MemoryStream(512000);
            b = System.Text.Encoding.UTF8.GetBytes(input);
            strm.Write(b, 0, b.Length);
            strm.Seek(0, SeekOrigin.Begin);
            req = (proxy_sigiss_lorvitix.tcDescricaoRps)xml.Deserialize(strm);

            // Envia o XML do envio
            proxy_sigiss_lorvitix.WebServiceSigISS service = new proxy_sigiss_lorvitix.WebServiceSigISS();
            service.Url = url;
            // These ServicePointManager settings are static and apply to the whole process, not
            // only to this proxy: TLS 1.2 is the only protocol offered, requests go out without
            // waiting for a 100 Continue reply, and ValidaCertificado replaces any callback set
            // elsewhere.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            proxy_sigiss_lorvitix.tcEstruturaDescricaoErros[] erros;
            // GerarNota returns the result object and fills erros through the out parameter;
            // Resultado on the result drives every branch below.
            proxy_sigiss_lorvitix.tcRetornoNota respSigISS = service.GerarNota(req, out erros);

            // Converte o objeto de retorno para string
            strm = new MemoryStream(512000);
            xml = new XmlSerializer(typeof(proxy_sigiss_lorvitix.tcRetornoNota));
            // The raw answer is serialized only for the log; the conversion below works on
            // respSigISS itself.
            xml.Serialize(strm, respSigISS);
            strm.Seek(0, SeekOrigin.Begin);
            b = new byte[strm.Length];
            strm.Read(b, 0, (int)strm.Length);
            input = System.Text.Encoding.UTF8.GetString(b);
            Log.WriteLine("RESPOSTA\r\n" + input);

            // Converte para retorno BELTARO
            string consultarLote;
            // The request's lot number is passed through unchanged; consultarLote comes back
            // holding an error XML when Resultado is 0 and an empty string for any other value.
            EnviarLoteRpsResposta retorno = this.ConverteEnviarLoteRpsResposta(envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote, respSigISS, erros, out consultarLote);
            strm = new MemoryStream(512000);
            xml = new XmlSerializer(typeof(EnviarLoteRpsResposta));
            xml.Serialize(strm, retorno);
            strm.Seek(0, SeekOrigin.Begin);
            b = new byte[strm.Length];
            strm.Read(b, 0, (int)strm.Length);
            resposta = System.Text.Encoding.UTF8.GetString(b);

            string chave;
            tcInfNfse infNfse;
            string strInfNfse;
            XmlDocument xmlDoc;

            // Grava arquivo de dados 
            if (!System.IO.Directory.Exists("lotes"))
                System.IO.Directory.CreateDirectory("lotes");


            // Lot key: document number plus the lot number without leading zeros, e.g. NumeroLote
            // "00042" gives "<CpfCnpj>.42". BeltaroConsultarLoteRps must rebuild exactly this
            // text.
            chave = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote).ToString();
            // Any Resultado other than 1 is treated as failure: the lot file and the RPS file both
            // receive the note data as returned plus consultarLote as a tenth line, which the
            // query methods return when the stored note number reads "0". With Resultado 0 that
            // line is the error XML; with any other value it is an empty line.
            if (respSigISS.Resultado != 1)
            {
                GravaDados(chave, envio, respSigISS, null, consultarLote);
                // RPS key: document, RPS number without leading zeros, series and type, e.g.
                // "<CpfCnpj>.17.A.1". BeltaroConsultarNfseRps builds the same format.
                chave = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToString() + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
                GravaDados(chave, envio, respSigISS, null, consultarLote);
            }
            else
            {
                Log.WriteLine("respSigISS.Resultado:" + respSigISS.Resultado);
                // On success the lot and RPS files are written without an error line, so
                // CarregaDados reaches the end of the stream after the ninth line and leaves
                // xmlConsultarLoteErros null.
                GravaDados(chave, envio, respSigISS, null, null);

                chave = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "." + long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero).ToString() + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;
                GravaDados(chave, envio, respSigISS, null, null);

                // Criar XML NFS
                chave = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + ".nfse" + respSigISS.Nota.ToString();
                // The stored note is assembled locally from the sent RPS plus the note number and
                // verification code returned by the service; its issue date is this machine's
                // clock when the answer arrived, not a value from the service.
                infNfse = new tcInfNfse();
                infNfse.DeclaracaoPrestacaoServico = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0];
                infNfse.Numero = respSigISS.Nota.ToString();
                infNfse.CodigoVerificacao = respSigISS.autenticidade;
                infNfse.DataEmissao = DateTime.Now;

                // Montando informações do cálculo
                infNfse.ValoresNfse = new tcValoresNfse();
                // Aliquota is copied as sent and marked present even when the RPS left it
                // unspecified.
                infNfse.ValoresNfse.Aliquota = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.Aliquota;
                infNfse.ValoresNfse.AliquotaSpecified = true;
                // baseCalculo = ValorServicos -  ValorDeducoes - DescontoIncondicionado
                infNfse.ValoresNfse.BaseCalculo = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos;
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorDeducoesSpecified)
                {
                    infNfse.ValoresNfse.BaseCalculo -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorDeducoes;
                }
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionadoSpecified)
                {
                    infNfse.ValoresNfse.BaseCalculo -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado;
                }
                infNfse.ValoresNfse.BaseCalculoSpecified = true;
                // ValorIss is copied together with the presence flag of the sent value, unlike
                // Aliquota and BaseCalculo, which are always marked present.
                infNfse.ValoresNfse.ValorIss = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIss;
                infNfse.ValoresNfse.ValorIssSpecified = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIssSpecified;
                // ValorLiquidoNfse = ValorServicos - (IssRetido == 1 ? ValorIss : 0) - ValorIssRetidoSpecified ? ValorIssRetido :0 - outrasRetencoes
                infNfse.ValoresNfse.ValorLiquidoNfse = 0;
                // Example: ValorServicos 1000, IssRetido 1 with ValorIss 50, ValorPis 6.50
                // specified and nothing else specified gives 943.50. Only the ISS depends on
                // IssRetido; each federal retention and each discount is subtracted whenever its
                // own Specified flag is set.
                infNfse.ValoresNfse.ValorLiquidoNfse = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos;
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.IssRetido == 1)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIss;
                }

                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPisSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorPis;
                }
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCofinsSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCofins;
                }
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorInssSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorInss;
                }
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIrSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorIr;
                }
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCsllSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorCsll;
                }
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.OutrasRetencoesSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.OutrasRetencoes;
                }

                // DescontoIncondicionado is subtracted here on its own account as well as from
                // BaseCalculo above; the net value is computed from ValorServicos, not from the
                // base.
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionadoSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoIncondicionado;
                }

                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionadoSpecified)
                {
                    infNfse.ValoresNfse.ValorLiquidoNfse -= envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.DescontoCondicionado;
                }


                // Passar a infNfse para a string e depois para o respEnvio
                strm = new MemoryStream(512000);
                // The serialized tcInfNfse is the text BeltaroConsultarNfse later splices into its
                // answer after renaming the root element.
                xml = new XmlSerializer(typeof(tcInfNfse));
                xml.Serialize(strm, infNfse);
                strm.Seek(0, SeekOrigin.Begin);
                b = new byte[strm.Length];
                strm.Read(b, 0, (int)strm.Length);
                strInfNfse = System.Text.Encoding.UTF8.GetString(b);

                // Convert a string para XmlDocument
                xmlDoc = new XmlDocument();
                // Loading the text into an XmlDocument and writing OuterXml drops the indentation
                // whitespace, so the whole note becomes a single line; GravaDados and CarregaDados
                // keep one value per line, and a multi-line XML would push every later field out
                // of place.
                xmlDoc.LoadXml(strInfNfse);

                // The note file carries the XML as its ninth line and no error line.
                GravaDados(chave, envio, respSigISS, xmlDoc.OuterXml, null);
            }

        }

        /// <summary>
        /// Sends the lot and, when the converted answer contains a Protocolo element, immediately
        /// reads the stored result back through BeltaroConsultarLoteRps, which overwrites resposta.
        /// No wait happens between the two calls; the query only reads the file the send has just
        /// written.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_sigiss_lorvitix BeltaroEnviarLoteRpsSincrono " + VERSAO);
            this.BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            if (resposta.Contains("<Protocolo>"))
            {
                // The query is built from the first RPS's provider. Its CpfCnpj.Item must equal
                // LoteRps.CpfCnpj.Item, which named the lot file, or CarregaDados will not find
                // the file.
                BeltaroConsultarLoteRpsEnvio consultarLoteRpsEnvio = new BeltaroConsultarLoteRpsEnvio();
                consultarLoteRpsEnvio.ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio();
                consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador = new tcIdentificacaoPrestador();
                consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = new tcCpfCnpj();
                consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName;
                consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;
                // The lot number is used as the protocol, matching the Protocolo item that
                // ConverteEnviarLoteRpsResposta fills with the same value; BeltaroConsultarLoteRps
                // parses it back into the lot key.
                consultarLoteRpsEnvio.ConsultarLoteRpsEnvio.Protocolo = envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote;

                BeltaroConsultarLoteRps(consultarLoteRpsEnvio, url, certificado, ref resposta);
            }
            else
            {
                ConsultarLoteRpsResposta respConsultaLote = new ConsultarLoteRpsResposta();
                respConsultaLote.Situacao = 3;
                respConsultaLote.Item = respEnvio.Items[0];
            }
        }

        /// <summary>
        /// Answers a lot query from the lot file alone, without calling the service. A key with no
        /// file makes CarregaDados throw, and a Protocolo that is not a whole number makes
        /// long.Parse throw.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_sigiss_lorvitix BeltaroConsultarLoteRps " + VERSAO);
            // Protocolo is the lot number; like the key that BeltaroEnviarLoteRps writes, it loses
            // its leading zeros, so "00042" finds "<CpfCnpj>.42".
            string chave = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + long.Parse(envio.ConsultarLoteRpsEnvio.Protocolo).ToString();
            Dados dados = CarregaDados(chave);
            // A stored note number other than "0" means a note was issued: the answer then has
            // Situacao 4 and one CompNfse rebuilt from the file. Otherwise the stored error XML is
            // returned with "Verificar erros: " put at the start of each Correcao element and
            // every "&" deleted; ConverteEnviarLoteRpsResposta inserted the messages into that XML
            // without escaping.
            if (!dados.NumeroNota.Equals("0"))
            {
                ConsultarLoteRpsResposta respConsultaLote = new ConsultarLoteRpsResposta();
                respConsultaLote.Situacao = 4;
                ConsultarLoteRpsRespostaListaNfse ListaNfse = new ConsultarLoteRpsRespostaListaNfse();
                ListaNfse.CompNfse = new tcCompNfse[1];
                ListaNfse.CompNfse[0] = new tcCompNfse();
                ListaNfse.CompNfse[0].Nfse = new tcNfse();
                ListaNfse.CompNfse[0].Nfse.InfNfse = new tcInfNfse();
                // NumeroNota and autenticacao come straight from the file's text; DataEmissao is
                // the time the file was written, and EmissaoRps below is the RPS date from the
                // fourth line.
                ListaNfse.CompNfse[0].Nfse.InfNfse.Numero = dados.NumeroNota;
                ListaNfse.CompNfse[0].Nfse.InfNfse.CodigoVerificacao = dados.autenticacao;
                ListaNfse.CompNfse[0].Nfse.InfNfse.DataEmissao = dados.EmissaoNota;
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps = new tcInfRps();
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new tcIdentificacaoRps();
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = dados.NumeroRps;
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = dados.serie;
                // The stored type line is parsed to int and cast to sbyte, so "1" becomes 1; a
                // non-numeric line throws FormatException.
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = (sbyte)Int32.Parse(dados.tipo);
                // OptanteSimplesNacional and IncentivoFiscal are fixed at 2 here; the file does
                // not store them, so the answer does not carry the values that were sent.
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = 2;
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = 2;
                ListaNfse.CompNfse[0].Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao = dados.EmissaoRps;

                respConsultaLote.Item = ListaNfse;
                MemoryStream strm = new MemoryStream(512000);
                XmlSerializer xml = new XmlSerializer(typeof(ConsultarLoteRpsResposta));
                xml.Serialize(strm, respConsultaLote);
                strm.Seek(0, SeekOrigin.Begin);
                byte[] b = new byte[strm.Length];
                strm.Read(b, 0, (int)strm.Length);

                resposta = System.Text.Encoding.UTF8.GetString(b);
            }
            else
                resposta = dados.xmlConsultarLoteErros.Replace("<Correcao>", "<Correcao>Verificar erros: ").Replace("&", "");
        }

        /// <summary>
        /// Answers an RPS query the same way, from the RPS file. Example: Numero "0005", Serie "B"
        /// and Tipo 2 give "&lt;CpfCnpj&gt;.5.B.2"; Tipo is appended through its own ToString, so
        /// it must render the same as when the file was written.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_sigiss_lorvitix BeltaroConsultarNfseRps " + VERSAO);
            string chave = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item + "." + long.Parse(envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero).ToString() + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;
            Dados dados = CarregaDados(chave);
            // On failure the lot-query error XML is reused: the root name ConsultarLoteRpsResposta
            // in both start and end tags becomes ConsultarNfseRpsResposta, and the
            // <Situacao>3</Situacao> element written by ConverteEnviarLoteRpsResposta is removed
            // before the Correcao prefix and "&" deletion.
            if (!dados.NumeroNota.Equals("0"))
            {
                ConsultarNfseRpsResposta respConsultaNfseRps = new ConsultarNfseRpsResposta();
                tcCompNfse CompNfse = new tcCompNfse();
                CompNfse.Nfse = new tcNfse();
                CompNfse.Nfse.InfNfse = new tcInfNfse();
                CompNfse.Nfse.InfNfse.Numero = dados.NumeroNota;
                CompNfse.Nfse.InfNfse.CodigoVerificacao = dados.autenticacao;
                CompNfse.Nfse.InfNfse.DataEmissao = dados.EmissaoNota;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps = new tcInfRps();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new tcIdentificacaoRps();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = dados.NumeroRps;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = dados.serie;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = (sbyte)Int32.Parse(dados.tipo);
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = 2;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = 2;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao = dados.EmissaoRps;

                // The CompNfse is the response's single item directly, with no list wrapper as in
                // the lot answer.
                respConsultaNfseRps.Item = CompNfse;
                MemoryStream strm = new MemoryStream(512000);
                XmlSerializer xml = new XmlSerializer(typeof(ConsultarNfseRpsResposta));
                xml.Serialize(strm, respConsultaNfseRps);
                strm.Seek(0, SeekOrigin.Begin);
                byte[] b = new byte[strm.Length];
                strm.Read(b, 0, (int)strm.Length);
                resposta = System.Text.Encoding.UTF8.GetString(b);
            }
            else
                resposta = dados.xmlConsultarLoteErros.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta").Replace("<Situacao>3</Situacao>", "").Replace("<Correcao>", "<Correcao>Verificar erros: ").Replace("&", "");

        }

        /// <summary>
        /// Looks up one note by the start of the requested range; only the initial number is read,
        /// so at most one note is returned, and without calling the service.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_sigiss_lorvitix BeltaroConsultarNfse " + VERSAO);
            string NumeroNfseInicial = envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            // Numbers longer than 11 characters lose their first four characters before parsing.
            // Example: "123400000056" (12 characters) becomes "00000056", and long.Parse turns
            // that into 56, giving "<CpfCnpj>.nfse56"; "56" alone is used as is.
            if (NumeroNfseInicial.Length > 11)
            {
                NumeroNfseInicial = NumeroNfseInicial.Substring(4);
            }
            string chave = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item + ".nfse" + long.Parse(NumeroNfseInicial).ToString();
            Dados dados = CarregaDados(chave);
            // Note files written by the success path of BeltaroEnviarLoteRps hold the note XML on
            // their ninth line and enter here. CarregaDados sets xmlNfse to null only when the
            // file ends before that line; an empty ninth line gives an empty string, which still
            // enters this branch.
            if (dados.xmlNfse != null)
            {
                // The stored tcInfNfse text is spliced into a ConsultarNfseFaixaResposta envelope.
                // Its root is renamed to InfNfse and its own namespace declarations are removed,
                // so it takes the envelope's default namespace. The XML declaration and the root
                // start tag are matched whatever the order of their attributes: .NET Framework
                // writes xmlns:xsi first, Mono xmlns:xsd.
                resposta = @"<?xml version=""1.0""?><ConsultarNfseFaixaResposta xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse.xsd""><ListaNfse><CompNfse><Nfse>" + System.Text.RegularExpressions.Regex.Replace(dados.xmlNfse, "^<\\?xml[^>]*\\?><tcInfNfse[^>]*>", "<InfNfse>").Replace("</tcInfNfse>", "</InfNfse>").Replace(" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"", "") + "</Nfse></CompNfse></ListaNfse></ConsultarNfseFaixaResposta>";
            }
            else if (!dados.NumeroNota.Equals("0"))
            {
                // Built from the short fields when no note XML was read, in the same shape as the
                // other two query methods.
                ConsultarNfseFaixaResposta respConsultaNfse = new ConsultarNfseFaixaResposta();
                tcCompNfse CompNfse = new tcCompNfse();
                CompNfse.Nfse = new tcNfse();
                CompNfse.Nfse.InfNfse = new tcInfNfse();
                CompNfse.Nfse.InfNfse.Numero = dados.NumeroNota;
                CompNfse.Nfse.InfNfse.CodigoVerificacao = dados.autenticacao;
                CompNfse.Nfse.InfNfse.DataEmissao = dados.EmissaoNota;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps = new tcInfRps();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new tcIdentificacaoRps();
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = dados.NumeroRps;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = dados.serie;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = (sbyte)Int32.Parse(dados.tipo);
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.OptanteSimplesNacional = 2;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IncentivoFiscal = 2;
                CompNfse.Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.DataEmissao = dados.EmissaoRps;

                respConsultaNfse.Item = CompNfse;
                MemoryStream strm = new MemoryStream(512000);
                XmlSerializer xml = new XmlSerializer(typeof(ConsultarNfseFaixaResposta));
                xml.Serialize(strm, respConsultaNfse);
                strm.Seek(0, SeekOrigin.Begin);
                byte[] b = new byte[strm.Length];
                strm.Read(b, 0, (int)strm.Length);

                resposta = System.Text.Encoding.UTF8.GetString(b);
            }
            else
                resposta = dados.xmlConsultarLoteErros.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta").Replace("<Situacao>3</Situacao>", "").Replace("<Correcao>", "<Correcao>Verificar erros: ").Replace("&", "");
        }

        /// <summary>
        /// Cancels one note: converts the request, passes it through XML text for the log, calls
        /// CancelarNota and serializes the converted answer into resposta. No file is written or
        /// changed, so later queries still return the stored note data after a cancellation.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_sigiss_lorvitix BeltaroCancelarNfse " + VERSAO);

            // Cria o serviço
            proxy_sigiss_lorvitix.tcDadosCancelaNota req = ConverteCancelarNfseEnvio(envio);

            //Converte para string
            Stream strm = new MemoryStream(512000);
            XmlSerializer xml = new XmlSerializer(typeof(proxy_sigiss_lorvitix.tcDadosCancelaNota));
            xml.Serialize(strm, req);
            strm.Seek(0, SeekOrigin.Begin);
            byte[] b = new byte[strm.Length];
            strm.Read(b, 0, (int)strm.Length);
            string input = System.Text.Encoding.UTF8.GetString(b);
            Log.WriteLine("ENVIO convertido\r\n" + input);
            strm = new MemoryStream(512000);
            b = System.Text.Encoding.UTF8.GetBytes(input);
            strm.Write(b, 0, b.Length);
            strm.Seek(0, SeekOrigin.Begin);
            // Unlike the send path nothing is removed from the text, so the deserialized copy is
            // rebuilt from the unchanged serialization.
            req = (proxy_sigiss_lorvitix.tcDadosCancelaNota)xml.Deserialize(strm);

            // Envia o XML do envio
            proxy_sigiss_lorvitix.WebServiceSigISS service = new proxy_sigiss_lorvitix.WebServiceSigISS();
            service.Url = url;
            // Same process-wide settings as in BeltaroEnviarLoteRps; setting them here also covers
            // a cancellation made before any send in the process.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
            proxy_sigiss_lorvitix.tcEstruturaDescricaoErros[] erros;
            proxy_sigiss_lorvitix.tcRetornoNota respSigISS = service.CancelarNota(req, out erros);

            // Converte o objeto de retorno para string
            strm = new MemoryStream(512000);
            xml = new XmlSerializer(typeof(proxy_sigiss_lorvitix.tcRetornoNota));
            xml.Serialize(strm, respSigISS);
            strm.Seek(0, SeekOrigin.Begin);
            b = new byte[strm.Length];
            strm.Read(b, 0, (int)strm.Length);
            input = System.Text.Encoding.UTF8.GetString(b);
            Log.WriteLine("RESPOSTA\r\n" + input);

            // Converte para retorno BELTARO
            CancelarNfseResposta retorno = this.ConverteCancelarNfseResposta(envio, respSigISS, erros);
            strm = new MemoryStream(512000);
            xml = new XmlSerializer(typeof(CancelarNfseResposta));
            xml.Serialize(strm, retorno);
            strm.Seek(0, SeekOrigin.Begin);
            b = new byte[strm.Length];
            strm.Read(b, 0, (int)strm.Length);
            resposta = System.Text.Encoding.UTF8.GetString(b);
            Log.WriteLine("RESPOSTA convertida\r\n" + input);

        }

        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            Log.WriteLine("plugin_sigiss_lorvitix BeltaroConsultarNfseRps " + VERSAO);
            return Rotinas.OperacaoNaoImplementada("ConsultarSituacaoLoteRps");
        }

        /// <summary>
        /// Convert a parametros de envio para a estrutura enviada pelo SIGISS v3
        /// </summary>
        /// <param name="orig">Dados originais</param>
        /// <returns>Estrutura para envio da plugin de acordo com iissé v3</returns>
        private proxy_sigiss_lorvitix.tcDescricaoRps ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            // Only ListaRps[0] is read; any further RPS in the lot are not converted, so one call
            // sends one note.
            proxy_sigiss_lorvitix.tcDescricaoRps proxy_tcDescricaoRps = new proxy_sigiss_lorvitix.tcDescricaoRps();

            tcInfDeclaracaoPrestacaoServico orig_infDeclPresServ = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            tcInfRps orig_infRps = orig_infDeclPresServ.Rps;
            tcDadosServico orig_Servico = orig_infDeclPresServ.Servico;

            proxy_tcDescricaoRps.ccm = orig_infDeclPresServ.Prestador.InscricaoMunicipal;              // CCM do prestador
            proxy_tcDescricaoRps.cnpj = orig_infDeclPresServ.Prestador.CpfCnpj.Item;                     // CNPJ do prestador
            // The password comes from the request's Credenciais and travels inside the request
            // body.
            proxy_tcDescricaoRps.senha = orig.Credenciais.Senha;                            // senha para emissão da NFS-e

            // aliquota_simples is filled only when OptanteSimplesNacional is 1, and uses the
            // decimal's current-culture ToString without the point-to-comma replacement applied to
            // the amounts below.
            if (orig_infDeclPresServ.OptanteSimplesNacional == 1)
            {
                proxy_tcDescricaoRps.aliquota_simples = orig_Servico.Valores.Aliquota.ToString();
            }

            // The lot number, not the RPS number, is sent as id_sis_legado.
            proxy_tcDescricaoRps.id_sis_legado = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;            // identificador da nota em seu sistema
            // Dots are stripped before parsing, e.g. "14.01" becomes 1401; a code with any other
            // non-digit character makes Int32.Parse throw.
            proxy_tcDescricaoRps.servico = Int32.Parse(orig_Servico.ItemListaServico.Replace(".", ""));                    // Código da lista de serviço

            // se Retido, a situação fica 'tt'(Tomador Recolheu) ou 'tp'(Prestador a Recolher)
            if (orig_Servico.IssRetido == 1)
            {
                proxy_tcDescricaoRps.situacao = "tt";
                // The retained amount uses the same culture-dependent ToString and comma swap as
                // the values below.
                proxy_tcDescricaoRps.retencao_iss = orig_Servico.Valores.ValorIss.ToString().Replace(".", ",");           // valor da retenção
            }
            else
                proxy_tcDescricaoRps.situacao = "tp";

            // se isento (valor de aliquota igual a 0), a situação fica 'nt'(Não Tributável)
            if (orig_Servico.Valores.ValorIss == 0)
                proxy_tcDescricaoRps.situacao = "nt";

            if (orig_Servico.Valores != null)
            {
                // Example: ValorServicos 1000, ValorDeducoes 100, DescontoIncondicionado 50 and
                // DescontoCondicionado 20 give 830, sent as both valor and base. The four fields
                // are used whatever their Specified flags say.
                Decimal valorCalculo = orig_Servico.Valores.ValorServicos - orig_Servico.Valores.ValorDeducoes - orig_Servico.Valores.DescontoIncondicionado - orig_Servico.Valores.DescontoCondicionado;
                // Decimal.ToString follows the current culture and then "." becomes ",", so 830.5
                // is sent as "830,5" when the culture writes a point and is left as is when it
                // already writes a comma; no thousands separator is produced.
                proxy_tcDescricaoRps.valor = valorCalculo.ToString().Replace(".", ",");                                     // valor da nota (serviços - deduções - descontos incondicionados - descontos condicionados)
                proxy_tcDescricaoRps.@base = valorCalculo.ToString().Replace(".", ",");                                   // base de cálculo
                proxy_tcDescricaoRps.irrf = orig_Servico.Valores.ValorIr.ToString().Replace(".", ",");
                proxy_tcDescricaoRps.pis = orig_Servico.Valores.ValorPis.ToString().Replace(".", ",");
                proxy_tcDescricaoRps.cofins = orig_Servico.Valores.ValorCofins.ToString().Replace(".", ",");
                proxy_tcDescricaoRps.csll = orig_Servico.Valores.ValorCsll.ToString().Replace(".", ",");
                proxy_tcDescricaoRps.inss = orig_Servico.Valores.ValorInss.ToString().Replace(".", ",");
            }

            // se a nota é de outro municipio, a situação fica a mesma de cima (tt ou tp), e deve premer dados do outro municipio
            if (orig_Servico.CodigoMunicipio != orig.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio)
            {
                proxy_tcDescricaoRps.outro_municipio = 1;
                proxy_tcDescricaoRps.cod_outro_municipio = orig_Servico.CodigoMunicipio;        // cod do IBGE
            }
            proxy_tcDescricaoRps.descricaoNF = orig_Servico.Discriminacao;                  // descricao do serviço, que vai aparecer na NFS-e

            // A CNPJ taker whose Endereco is null is treated as local and gets tipo 3. When
            // Tomador exists but IdentificacaoTomador is null, tomador_tipo is not assigned here
            // and keeps the proxy object's default.
            if (orig_infDeclPresServ.Tomador != null)        // tem TOMADOR
            {
                // The ?. yields null instead of throwing when IdentificacaoTomador is missing,
                // before the null test below.
                proxy_tcDescricaoRps.tomador_im = orig_infDeclPresServ.Tomador.IdentificacaoTomador?.InscricaoMunicipal;
                // identificação

                if (orig_infDeclPresServ.Tomador.IdentificacaoTomador != null)
                {
                    if (orig_infDeclPresServ.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.CNPJ)
                    {  // identificado
                        if (orig_infDeclPresServ.Tomador.Endereco != null && orig_infDeclPresServ.Tomador.Endereco.CodigoMunicipio != orig.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio)
                            proxy_tcDescricaoRps.tomador_tipo = 4;       // fora do municipio == identificado com endereço de outro municipio
                        else
                            proxy_tcDescricaoRps.tomador_tipo = 3;       // tomador do municipio == identificado com endereço do municipio
                        // Only a CNPJ taker has "0" cleared; for a CPF taker a "0" registration is
                        // sent as is.
                        if (proxy_tcDescricaoRps.tomador_im == "0") proxy_tcDescricaoRps.tomador_im = "";       // mesmo se ele nao tem cadastro municipal passa em branco
                    }
                    else                // CPF
                        proxy_tcDescricaoRps.tomador_tipo = 2;                             // Tomador não identificado

                    // CPF and CNPJ digits go into the same field; tomador_tipo is what tells them
                    // apart.
                    proxy_tcDescricaoRps.tomador_cnpj = orig_infDeclPresServ.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                    // CNPJ/CPF do Tomador

                    if (orig.ComplementoRps != null && orig.ComplementoRps.Length > 0)
                    {
                        // Only the first ComplementoRps entry is consulted, matching the single
                        // RPS that is converted.
                        proxy_tcDescricaoRps.tomador_ie = orig.ComplementoRps[0].InscricaoEstadualTomador;
                    }
                }

                proxy_tcDescricaoRps.tomador_razao = orig_infDeclPresServ.Tomador.RazaoSocial;            // nome do Tomador
                // The same name is sent as both tomador_razao and tomador_fantasia.
                proxy_tcDescricaoRps.tomador_fantasia = proxy_tcDescricaoRps.tomador_razao;
                // opcional(IW) : Nome fantasia do Tomador

                if (orig_infDeclPresServ.Tomador.Endereco != null)
                {
                    proxy_tcDescricaoRps.tomador_endereco = orig_infDeclPresServ.Tomador.Endereco.Endereco;    // endereço do tomador
                    proxy_tcDescricaoRps.tomador_numero = orig_infDeclPresServ.Tomador.Endereco.Numero;     // numero do endereço do tomador
                    proxy_tcDescricaoRps.tomador_complemento = orig_infDeclPresServ.Tomador.Endereco.Complemento;     // complemento do endereço do tomador
                    proxy_tcDescricaoRps.tomador_bairro = orig_infDeclPresServ.Tomador.Endereco.Bairro;       // bairro do tomador
                    proxy_tcDescricaoRps.tomador_CEP = orig_infDeclPresServ.Tomador.Endereco.Cep;         // cep do tomador
                    // CodigoMunicipio is sent as text through its ToString.
                    proxy_tcDescricaoRps.tomador_cod_cidade = orig_infDeclPresServ.Tomador.Endereco.CodigoMunicipio.ToString();    // cidade do Tomador cod IBGE
                }

                if (orig_infDeclPresServ.Tomador.Contato != null)
                {
                    proxy_tcDescricaoRps.tomador_email = orig_infDeclPresServ.Tomador.Contato.Email;    // email do tomador
                    proxy_tcDescricaoRps.tomador_fone = orig_infDeclPresServ.Tomador.Contato.Telefone;       // telefone do tomador        
                }
            }
            else
            { // nao tem Tomador
                proxy_tcDescricaoRps.tomador_tipo = 1;				// sem tomador
            }

            return proxy_tcDescricaoRps;
        }

        /// <summary>
        /// Converte envio do lote para o BELTARO
        /// </summary>
        /// <param name="NumeroLote">Numero do lote em envio</param>
        /// <param name="orig">Respose do service SIGISS</param>
        /// <param name="erros">Lista de erros do SIGISS</param>
        /// <param name="consultarLote">XML de consulta de lote</param>
        /// <returns>Retorno para ser gravado no XML de retorno</returns>
        private EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(string NumeroLote, proxy_sigiss_lorvitix.tcRetornoNota orig, proxy_sigiss_lorvitix.tcEstruturaDescricaoErros[] erros, out string consultarLote)
        {
            // Builds the send answer with three items in a fixed order: lot number, receipt time
            // from the local clock, and protocol, where the protocol is the lot number itself.
            // Because of this, BeltaroEnviarLoteRpsSincrono and later lot queries can use the lot
            // number as the protocol.
            EnviarLoteRpsResposta retorno = new EnviarLoteRpsResposta();
            consultarLote = "";
            retorno.Items = new object[3];
            retorno.ItemsElementName = new nfsetipos.ItemsChoiceType3[3];
            retorno.ItemsElementName[0] = nfsetipos.ItemsChoiceType3.NumeroLote;
            retorno.Items[0] = NumeroLote;
            retorno.ItemsElementName[1] = ItemsChoiceType3.DataRecebimento;
            retorno.Items[1] = DateTime.Now;
            retorno.ItemsElementName[2] = ItemsChoiceType3.Protocolo;
            retorno.Items[2] = NumeroLote;

            #region Montar retorno do ConsultarLoteRps de acordo com erros

            // The error XML is produced only for Resultado 0; any other value leaves consultarLote
            // empty. Example: an error with id 12 becomes <Codigo>E12</Codigo>. Correcao is left
            // empty for the query methods to prefix. The XML is built without line breaks, so it
            // fits the single tenth line GravaDados writes, as long as no message contains one.
            if (orig.Resultado == 0)
            {
                consultarLote = "<?xml version=\"1.0\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>";
                foreach (var erro in erros)
                {
                    consultarLote += "<MensagemRetorno><Codigo>E" + erro.id + "</Codigo><Mensagem>" + erro.DescricaoErro + "</Mensagem><Correcao></Correcao></MensagemRetorno>";
                }
                consultarLote += "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }

            #endregion

            return retorno;
        }

        /// <summary>
        /// Maps a cancellation request to the proxy structure. InscricaoMunicipal must parse as
        /// Int32, so a registration with letters or beyond Int32's range throws.
        /// </summary>
        public proxy_sigiss_lorvitix.tcDadosCancelaNota ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            proxy_sigiss_lorvitix.tcDadosCancelaNota proxy_tcDadosCancelaNota = new proxy_sigiss_lorvitix.tcDadosCancelaNota();

            // Cancelar Nfse
            proxy_tcDadosCancelaNota.ccm = Int32.Parse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal);                                              // CCM do prestador
            proxy_tcDadosCancelaNota.cnpj = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;                                                              // CNPJ do prestador
            proxy_tcDadosCancelaNota.senha = orig.Credenciais.Senha;                                                                        // senha para emissão da NFS-e
            string numeroNfse = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            // Same rule as in BeltaroConsultarNfse: beyond 11 characters the first four are
            // dropped. The rest must parse as an Int32.
            if (numeroNfse.Length > 11)
                numeroNfse = numeroNfse.Substring(4);
            proxy_tcDadosCancelaNota.nota = Int32.Parse(numeroNfse);                                                               // numero da nota
            // CodigoCancelamento is sent as its ToString text.
            proxy_tcDadosCancelaNota.motivo = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();      // motivo do cancelamento
            return proxy_tcDadosCancelaNota;
        }

        public CancelarNfseResposta ConverteCancelarNfseResposta(BeltaroCancelarNfseEnvio envio, proxy_sigiss_lorvitix.tcRetornoNota orig, proxy_sigiss_lorvitix.tcEstruturaDescricaoErros[] erros)
        {
            // A Resultado of 1 yields a confirmation; every other value yields the error list,
            // which needs erros to be non-null. On success the confirmation echoes the request's
            // identifiers, stamps the local time and carries the fixed version text "2.00".
            CancelarNfseResposta retorno = new CancelarNfseResposta();

            // Se for sucesso na operação
            if (orig.Resultado == 1)
            {
                RetCancelamento res = new RetCancelamento();
                res.NfseCancelamento = new tcCancelamentoNfse[1];
                res.NfseCancelamento[0] = new tcCancelamentoNfse();
                res.NfseCancelamento[0].versao = "2.00";
                tcConfirmacaoCancelamento resConfirCanc = new tcConfirmacaoCancelamento();
                resConfirCanc.Pedido = new tcPedidoCancelamento();
                resConfirCanc.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
                tcInfPedidoCancelamento infPedido = resConfirCanc.Pedido.InfPedidoCancelamento;

                infPedido.Id = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
                infPedido.CodigoCancelamento = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
                infPedido.CodigoCancelamentoSpecified = true;
                infPedido.IdentificacaoNfse = new tcIdentificacaoNfse();
                if (envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj != null)
                {
                    infPedido.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
                    // The element name is set to CNPJ whatever kind of document the request
                    // carried; only the digits are copied.
                    infPedido.IdentificacaoNfse.CpfCnpj.ItemElementName = ItemChoiceType.CNPJ;
                    infPedido.IdentificacaoNfse.CpfCnpj.Item = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                }
                infPedido.IdentificacaoNfse.InscricaoMunicipal = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                infPedido.IdentificacaoNfse.CodigoMunicipio = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
                infPedido.IdentificacaoNfse.Numero = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;

                resConfirCanc.DataHora = DateTime.Now;

                res.NfseCancelamento[0].Confirmacao = resConfirCanc;

                retorno.Item = res;
            }
            // Erro na operação
            else
            {
                // Each service error becomes one MensagemRetorno with code "E" plus its id, in the
                // service's order; the array is sized from erros, so every slot is filled.
                ListaMensagemRetorno retErros = new ListaMensagemRetorno();
                retErros.MensagemRetorno = new nfsetipos.tcMensagemRetorno[erros.Length];
                int i = 0;
                foreach (var erro in erros)
                {
                    retErros.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                    retErros.MensagemRetorno[i].Codigo = "E" + erro.id;
                    retErros.MensagemRetorno[i].Mensagem = erro.DescricaoErro;
                    i++;
                }
                retorno.Item = retErros;
            }

            return retorno;
        }

        /// <summary>
        /// Gravar os dados em arquivo
        /// </summary>
        /// <param name="chave">chave do arquivo</param>
        /// <param name="envio">dados de envio</param>
        /// <param name="respSigISS">resposta do SigISS</param>
        /// <param name="xmlNfse">dados do NFS-e para ConsultaNfse</param>
        /// <param name="consultaLoteRpsResposta">resposta da consultaLote, caso ocorra erro</param>
        private void GravaDados(string chave, BeltaroEnviarLoteRpsEnvio envio, proxy_sigiss_lorvitix.tcRetornoNota respSigISS, string xmlNfse, string consultaLoteRpsResposta)
        {
            // StreamWriter given only a path overwrites an existing file, so resending with the
            // same key replaces the stored data. Lines are: RPS number without leading zeros,
            // series, type, RPS date, note number, service value, verification code, write time,
            // note XML or empty, then the error XML when given. CarregaDados reads them back in
            // this exact order, so both methods must change together, and each value must stay on
            // one line.
            StreamWriter f = new StreamWriter(CaminhoLote(chave));
            // long.Parse drops leading zeros, e.g. "00017" is stored as 17, and throws on a
            // non-numeric RPS number.
            f.WriteLine(long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero));
            f.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
            f.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo);
            // Both dates are written with the invariant culture, whose "/" CarregaDados parses,
            // whatever the process culture's date separator.
            f.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            f.WriteLine(respSigISS.Nota);
            // ValorServicos is written with the current culture; CarregaDados keeps it as text and
            // never parses it.
            f.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.Valores.ValorServicos.ToString());
            f.WriteLine(respSigISS.autenticidade);
            f.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            if (xmlNfse != null) f.WriteLine(xmlNfse); else f.WriteLine("");
            if (consultaLoteRpsResposta != null) f.WriteLine(consultaLoteRpsResposta);
            // Close flushes the buffered lines to disk; only after it is the file complete for
            // CarregaDados.
            f.Close();
        }

        /// <summary>
        /// Converter dados do arquivo para array
        /// </summary>
        /// <param name="chave">chave do arquivo de dados</param>
        /// <returns>array contendo os dados do arquivo</returns>
        private Dados CarregaDados(string chave)
        {
            // A key with no file makes the StreamReader constructor throw FileNotFoundException,
            // or DirectoryNotFoundException when "lotes" is missing, so an unknown lot, RPS or
            // note ends in an exception rather than an empty Dados.
            Log.WriteLine("CarregaDados (chave): " + chave);
            Dados dados = new Dados();
            StreamReader f = new StreamReader(CaminhoLote(chave));
            dados.NumeroRps = f.ReadLine();
            dados.serie = f.ReadLine();
            dados.tipo = f.ReadLine();
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
            // ParseExact with the invariant culture accepts only exactly the format GravaDados
            // wrote; any other text throws FormatException, and a missing line passes null, which
            // throws ArgumentNullException.
            dados.EmissaoRps = DateTime.ParseExact(f.ReadLine(), "dd/MM/yyyy HH:mm:ss", provider);
            // NumeroNota stays text; the query methods compare it with "0" to tell issued notes
            // from failures.
            dados.NumeroNota = f.ReadLine();
            dados.valorNota = f.ReadLine();
            dados.autenticacao = f.ReadLine();
            dados.EmissaoNota = DateTime.ParseExact(f.ReadLine(), "dd/MM/yyyy HH:mm:ss", provider);
            // The last two lines are optional: a file that ends earlier leaves xmlNfse or
            // xmlConsultarLoteErros null, which is how files written without an error line are
            // read back.
            if (!f.EndOfStream)
                dados.xmlNfse = f.ReadLine();
            else
                dados.xmlNfse = null;
            if (!f.EndOfStream)
                dados.xmlConsultarLoteErros = f.ReadLine();
            else
                dados.xmlConsultarLoteErros = null;
            f.Close();
            return dados;
        }

        /// <summary>
        /// Monta o caminho do arquivo de dados dentro da pasta lotes
        /// </summary>
        /// <param name="chave">chave do arquivo de dados</param>
        /// <returns>caminho completo do arquivo</returns>
        private static string CaminhoLote(string chave)
        {
            // The folder and the key are made absolute before comparing, so a key with ".." or a
            // rooted path that lands outside "lotes" is refused. The separator added to the prefix
            // keeps a sibling folder such as "lotesX" from passing the check. "lotes" is relative
            // to the process's current directory, the same folder that BeltaroEnviarLoteRps
            // creates.
            string pasta = Path.GetFullPath("lotes");
            // Path.Combine returns chave alone when it is rooted, and GetFullPath resolves ".."
            // segments, so the check below compares the real target.
            string caminho = Path.GetFullPath(Path.Combine(pasta, chave));
            if (!caminho.StartsWith(pasta + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Chave de arquivo inválida: " + chave);
            return caminho;
        }
    }
}

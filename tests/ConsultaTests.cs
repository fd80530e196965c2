/*
 * Exercises the plug-in's query calls against the shared SigISS server: by lot protocol, by RPS
 * identification, by NFS-e number range, and the synchronous send. Each test first sends the
 * sample lot so the server and the lotes folder hold a note, then queries it and compares the
 * parsed reply with the server's last note. The helpers wrap every call the same way: build the
 * request around a fixed prestador, pass the server URL, and return the ref-filled response. One
 * test sends under a German culture and restores the thread culture afterwards, because the
 * fixture is shared by the whole collection.
 */
namespace plugin_tests
{
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;
    using nfsetipos;
    using Xunit;
    using static ServidorFixture;

    [Collection("SigISS")]
    public class ConsultaTests : ComServidor
    {
        public ConsultaTests(ServidorFixture servidor) : base(servidor)
        {
        }

        private static tcIdentificacaoPrestador Prestador()
        {
            return new tcIdentificacaoPrestador { CpfCnpj = new tcCpfCnpj { Item = Cnpj }, InscricaoMunicipal = "12345" };
        }

        /// <summary>
        /// Uses the lot number as the protocol, which matches the send reply checked in EnvioTests,
        /// where Protocolo equals NumeroLote.
        /// </summary>
        private string ConsultaLote(string protocolo)
        {
            string resposta = null;
            var envio = new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = Prestador(), Protocolo = protocolo } };
            plugin.BeltaroConsultarLoteRps(envio, servidor.SigISS.Url, null, ref resposta);
            return resposta;
        }

        /// <summary>
        /// Takes the IdentificacaoRps straight from the sent lot, so the query names exactly the
        /// RPS the server received.
        /// </summary>
        private string ConsultaRps(BeltaroEnviarLoteRpsEnvio enviado)
        {
            string resposta = null;
            var envio = new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio { Prestador = Prestador(), IdentificacaoRps = Rps(enviado).Rps.IdentificacaoRps } };
            plugin.BeltaroConsultarNfseRps(envio, servidor.SigISS.Url, null, ref resposta);
            return resposta;
        }

        /// <summary>
        /// Only NumeroNfseInicial is set in the range, and the reply is parsed here, so a malformed
        /// answer fails the test at this point.
        /// </summary>
        private XElement ConsultaNfse(string numero)
        {
            string resposta = null;
            var faixa = new ConsultarNfseFaixaEnvio { Prestador = Prestador(), Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = numero } };
            plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio { ConsultarNfseFaixaEnvio = faixa }, servidor.SigISS.Url, null, ref resposta);
            return XElement.Parse(resposta);
        }

        /// <summary>
        /// Single throws unless exactly one InfNfse is present, so every query test also asserts
        /// one note per reply.
        /// </summary>
        private static XElement InfNfse(XElement resposta)
        {
            return resposta.Descendants(ns + "InfNfse").Single();
        }

        [Fact]
        public void Envio_sincrono_com_lote_com_zeros_responde_a_nota_em_cultura_de_outro_separador()
        {
            CultureInfo cultura = CultureInfo.CurrentCulture;
            // de-DE uses a comma as the decimal separator, so any culture-dependent number
            // formatting or parsing in the plug-in would surface as a wrong or rejected value.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string resposta = null;
            try
            {
                plugin.BeltaroEnviarLoteRpsSincrono(servidor.Envio(), servidor.SigISS.Url, null, 1, 0, ref resposta);
            }
            finally
            {
                // Restored in finally so that a failing call does not leave the culture changed
                // for later tests on this thread.
                Thread.CurrentThread.CurrentCulture = cultura;
            }
            XElement xml = XElement.Parse(resposta);
            Assert.Equal(ns + "ConsultarLoteRpsResposta", xml.Name);
            // The synchronous call answers in the lot-query shape, with the same Situacao that
            // ConsultaLote reports after an accepted send.
            Assert.Equal("4", (string)xml.Element(ns + "Situacao"));
            Assert.Equal(servidor.SigISS.Notas.Last().Numero.ToString(), (string)InfNfse(xml).Element(ns + "Numero"));
            Assert.Equal(servidor.SigISS.Notas.Last().Autenticidade, (string)InfNfse(xml).Element(ns + "CodigoVerificacao"));
        }

        [Fact]
        public void Consultas_de_lote_e_de_rps_respondem_a_nota_enviada()
        {
            BeltaroEnviarLoteRpsEnvio envio = servidor.Envio();
            Envia(envio);
            string nota = servidor.SigISS.Notas.Last().Numero.ToString();

            XElement lote = XElement.Parse(ConsultaLote(envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote));
            Assert.Equal("4", (string)lote.Element(ns + "Situacao"));
            Assert.Equal(nota, (string)InfNfse(lote).Element(ns + "Numero"));
            XElement rps = XElement.Parse(ConsultaRps(envio));
            Assert.Equal(ns + "ConsultarNfseRpsResposta", rps.Name);
            Assert.Equal(nota, (string)InfNfse(rps).Element(ns + "Numero"));
            // The RPS number sits inside InfNfse after the note's own Numero, so the last Numero
            // descendant is the RPS one.
            Assert.Equal(Rps(envio).Rps.IdentificacaoRps.Numero, InfNfse(rps).Descendants(ns + "Numero").Last().Value);
        }

        [Fact]
        public void Consulta_por_numero_da_nfse_responde_xml_bem_formado_com_os_valores()
        {
            Envia(servidor.Envio());
            int nota = servidor.SigISS.Notas.Last().Numero;

            // The plain number and the long form must both find the same note. The long form is a
            // fixed four-digit prefix followed by the number zero-padded to eight digits, so 7
            // becomes the prefix plus 00000007.
            foreach (string numero in new[] { nota.ToString(), "2026" + nota.ToString("00000000") })
            {
                XElement inf = InfNfse(ConsultaNfse(numero));
                Assert.Equal(nota.ToString(), (string)inf.Element(ns + "Numero"));
                Assert.Equal(923.50m, (decimal)inf.Element(ns + "ValoresNfse").Element(ns + "ValorLiquidoNfse"));
            }
        }

        [Fact]
        public void Consultas_depois_de_envio_recusado_respondem_os_erros_gravados()
        {
            BeltaroEnviarLoteRpsEnvio envio = servidor.Envio();
            // An empty password makes the server refuse the lot, and the errors are stored; both
            // later queries must answer with those errors rather than a note.
            envio.Credenciais.Senha = "";
            Envia(envio);

            XElement lote = XElement.Parse(ConsultaLote(envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote));
            XElement rps = XElement.Parse(ConsultaRps(envio));
            Assert.Equal(ns + "ConsultarLoteRpsResposta", lote.Name);
            Assert.Equal(ns + "ConsultarNfseRpsResposta", rps.Name);
            foreach (XElement resposta in new[] { lote, rps })
            {
                XElement mensagem = resposta.Descendants(ns + "MensagemRetorno").Single();
                Assert.Equal("E3", (string)mensagem.Element(ns + "Codigo"));
                Assert.StartsWith("Verificar erros: ", (string)mensagem.Element(ns + "Correcao"));
            }
        }
    }
}

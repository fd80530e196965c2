/*
 * Tests plugin_sigiss_lorvitix's conversions for cancellation in both directions, from the host's
 * BeltaroCancelarNfseEnvio to the proxy's tcDadosCancelaNota, and from a tcRetornoNota plus its
 * error array back to a CancelarNfseResposta. Pedido builds the one request shape every test
 * reuses. Serializa turns each response into XML, so the assertions read element and attribute
 * values in the ABRASF namespace, not object fields.
 */
namespace plugin_tests
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using nfsetipos;
    using plugins;
    using proxy_sigiss_lorvitix;
    using Xunit;

    public class CancelamentoConversaoTests
    {
        private static readonly XNamespace ns = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// Id is "C" plus the number, so "202600000123" gives "C202600000123".
        /// CodigoCancelamentoSpecified is set so that XmlSerializer writes CodigoCancelamento.
        /// </summary>
        internal static BeltaroCancelarNfseEnvio Pedido(string numero, sbyte codigo)
        {
            var inf = new tcInfPedidoCancelamento { Id = "C" + numero, CodigoCancelamento = codigo, CodigoCancelamentoSpecified = true };
            inf.IdentificacaoNfse = new tcIdentificacaoNfse { Numero = numero, InscricaoMunicipal = "12345", CodigoMunicipio = 3305109 };
            inf.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj { Item = "11222333000181", ItemElementName = ItemChoiceType.CNPJ };
            return new BeltaroCancelarNfseEnvio
            {
                CancelarNfseEnvio = new CancelarNfseEnvio { Pedido = new tcPedidoCancelamento { InfPedidoCancelamento = inf } },
                Credenciais = new Credenciais { Senha = "senha123" },
            };
        }

        /// <summary>
        /// The stream is rewound because XElement.Load reads from the current position, which after
        /// Serialize is the end.
        /// </summary>
        private static XElement Serializa(CancelarNfseResposta resposta)
        {
            MemoryStream strm = new MemoryStream();
            new XmlSerializer(typeof(CancelarNfseResposta)).Serialize(strm, resposta);
            strm.Seek(0, SeekOrigin.Begin);
            return XElement.Load(strm);
        }

        /// <summary>
        /// "202600000123" has 12 characters, and dropping the first four leaves "00000123", which
        /// is 123. "00123456789" has 11, so it is kept whole as 123456789. InscricaoMunicipal
        /// "12345" is expected as ccm 12345, and code 2 as motivo "2".
        /// </summary>
        [Fact]
        public void Envio_numero_com_mais_de_11_caracteres_perde_os_quatro_primeiros_e_motivo_e_o_codigo()
        {
            var plugin = new plugin_sigiss_lorvitix();
            tcDadosCancelaNota longo = plugin.ConverteCancelarNfseEnvio(Pedido("202600000123", 2));
            Assert.Equal(123, longo.nota);
            Assert.Equal(12345, longo.ccm);
            Assert.Equal("11222333000181", longo.cnpj);
            Assert.Equal("senha123", longo.senha);
            Assert.Equal("2", longo.motivo);
            Assert.Equal(123456789, plugin.ConverteCancelarNfseEnvio(Pedido("00123456789", 1)).nota);
        }

        [Fact]
        public void Resposta_com_resultado_1_confirma_o_pedido()
        {
            // Resultado 1 with an empty error array should echo the request back inside
            // RetCancelamento.
            var retorno = new tcRetornoNota { Resultado = 1, Nota = 123 };
            XElement xml = Serializa(new plugin_sigiss_lorvitix().ConverteCancelarNfseResposta(Pedido("202600000123", 2), retorno, new tcEstruturaDescricaoErros[0]));
            XElement cancelamento = xml.Element(ns + "RetCancelamento").Element(ns + "NfseCancelamento");
            Assert.Equal("2.00", (string)cancelamento.Attribute("versao"));
            XElement inf = cancelamento.Element(ns + "Confirmacao").Element(ns + "Pedido").Element(ns + "InfPedidoCancelamento");
            Assert.Equal("C202600000123", (string)inf.Attribute("Id"));
            Assert.Equal("2", (string)inf.Element(ns + "CodigoCancelamento"));
            Assert.Equal("202600000123", (string)inf.Element(ns + "IdentificacaoNfse").Element(ns + "Numero"));
            Assert.Equal("11222333000181", (string)inf.Element(ns + "IdentificacaoNfse").Element(ns + "CpfCnpj").Element(ns + "Cnpj"));
            // DataHora is only checked for presence, since its value is not fixed by the inputs.
            Assert.NotNull(cancelamento.Element(ns + "Confirmacao").Element(ns + "DataHora"));
        }

        [Fact]
        public void Resposta_sem_sucesso_da_uma_mensagem_por_erro_na_ordem()
        {
            // Ids 7 then 3 are given out of numeric order, so the expected "E7", "E3" proves that
            // the input order is kept.
            var erros = new[]
            {
                new tcEstruturaDescricaoErros { id = 7, DescricaoErro = "Nota não encontrada" },
                new tcEstruturaDescricaoErros { id = 3, DescricaoErro = "Senha inválida" },
            };
            XElement xml = Serializa(new plugin_sigiss_lorvitix().ConverteCancelarNfseResposta(Pedido("5", 1), new tcRetornoNota { Resultado = 0 }, erros));
            // A failed result must give only ListaMensagemRetorno, because Item holds one of the
            // two elements.
            Assert.Null(xml.Element(ns + "RetCancelamento"));
            var mensagens = xml.Element(ns + "ListaMensagemRetorno").Elements(ns + "MensagemRetorno").ToList();
            Assert.Equal(new[] { "E7", "E3" }, mensagens.Select(m => (string)m.Element(ns + "Codigo")));
            Assert.Equal(new[] { "Nota não encontrada", "Senha inválida" }, mensagens.Select(m => (string)m.Element(ns + "Mensagem")));
        }
    }
}

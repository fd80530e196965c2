/*
 * Checks cancellation through the plug-in against the local SigISS server shared by the SigISS
 * collection. One test sends a lot first so a real note exists, then cancels it and expects a
 * confirmation plus the server-side flag. The other cancels an unknown number and expects the
 * server's errors passed through in place of a cancellation result.
 */
namespace plugin_tests
{
    using System.Linq;
    using System.Xml.Linq;
    using Xunit;
    using static ServidorFixture;

    [Collection("SigISS")]
    public class CancelamentoTests : ComServidor
    {
        public CancelamentoTests(ServidorFixture servidor) : base(servidor)
        {
        }

        /// <summary>
        /// Builds the request with CancelamentoConversaoTests.Pedido, lets the plug-in fill the
        /// response string by ref, then parses it; a null or non-XML response makes Parse throw and
        /// fails the test.
        /// </summary>
        private XElement Cancela(string numero)
        {
            string resposta = null;
            plugin.BeltaroCancelarNfse(CancelamentoConversaoTests.Pedido(numero, 2), servidor.SigISS.Url, null, ref resposta);
            return XElement.Parse(resposta);
        }

        [Fact]
        public void Cancelamento_aceito_confirma_e_marca_a_nota()
        {
            Envia(servidor.Envio());
            var nota = servidor.SigISS.Notas.Last();

            XElement confirmacao = Cancela(nota.Numero.ToString()).Descendants(ns + "Confirmacao").Single();
            Assert.Equal(nota.Numero.ToString(), confirmacao.Descendants(ns + "Numero").Single().Value);
            // The note object is the server's own record, so this checks that the cancellation
            // reached the server, not just that the reply looks right.
            Assert.True(nota.Cancelada);
        }

        [Fact]
        public void Cancelamento_recusado_responde_os_erros_do_SigISS()
        {
            XElement resposta = Cancela("99999");
            Assert.Null(resposta.Element(ns + "RetCancelamento"));
            XElement mensagem = resposta.Element(ns + "ListaMensagemRetorno").Element(ns + "MensagemRetorno");
            Assert.Equal("E1", (string)mensagem.Element(ns + "Codigo"));
            Assert.Contains("99999", (string)mensagem.Element(ns + "Mensagem"));
        }
    }
}

/*
 * Checks the plug-in's two calls that need no server, the reported version and the production and
 * homologation URLs; the class stays outside the SigISS collection and uses no fixture.
 */
namespace plugin_tests
{
    using nfsecomum;
    using plugins;
    using Xunit;

    public class VersaoTests
    {
        private readonly IPluginSolucao plugin = new plugin_sigiss_lorvitix();

        [Fact]
        public void Versao_entrega_a_versao_do_plugin()
        {
            string versao = null;
            plugin.Versao(ref versao);
            Assert.Equal("3", versao);
        }

        [Fact]
        public void RetornaURLs_entrega_o_wsdl_de_producao_e_homologacao_vazia()
        {
            string producao = null, homologacao = null;
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.EndsWith("/ws/sigiss_ws.php?wsdl", producao);
            // The homologation URL is expected to be an empty string, not null.
            Assert.Equal("", homologacao);
        }
    }
}

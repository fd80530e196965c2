/*
 * Sends lots through the plug-in and checks both the reply and the line-based records the plug-in
 * writes under lotes/ in the fixture's folder. An accepted send must produce lot, RPS and NFS-e
 * records that agree with the server's last note. A refused send must record its errors. Several
 * edited copies of the sample show how situation, customer type and amounts arrive at the server.
 */
namespace plugin_tests
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using nfsetipos;
    using Xunit;
    using static ServidorFixture;

    [Collection("SigISS")]
    public class EnvioTests : ComServidor
    {
        public EnvioTests(ServidorFixture servidor) : base(servidor)
        {
        }

        [Fact]
        public void Envio_aceito_responde_o_lote_e_grava_lote_rps_e_nfse()
        {
            BeltaroEnviarLoteRpsEnvio envio = servidor.Envio();
            string lote = envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            XElement resposta = XElement.Parse(Envia(envio));
            Assert.Equal(lote, (string)resposta.Element(ns + "NumeroLote"));
            Assert.Equal(lote, (string)resposta.Element(ns + "Protocolo"));
            Assert.NotNull(resposta.Element(ns + "DataRecebimento"));

            int nota = servidor.SigISS.Notas.Last().Numero;
            string rps = Rps(envio).Rps.IdentificacaoRps.Numero;
            // The lot file name drops the leading zeros, so lot 000101 gives 11222333000181.101.
            // Line index 4 holds the note number in both the lot record and the RPS record.
            Assert.Equal(nota.ToString(), File.ReadAllLines(Path.Combine("lotes", Cnpj + "." + long.Parse(lote)))[4]);
            Assert.Equal(nota.ToString(), File.ReadAllLines(Path.Combine("lotes", Cnpj + "." + rps + ".A.1"))[4]);
            // Line index 8 of the NFS-e record is a complete InfNfse element, so the stored note
            // can be read back without asking the server.
            XElement infNfse = XElement.Parse(File.ReadAllLines(Path.Combine("lotes", Cnpj + ".nfse" + nota))[8]);
            Assert.Equal(servidor.SigISS.Notas.Last().Autenticidade, (string)infNfse.Element(ns + "CodigoVerificacao"));
            Assert.Equal(923.50m, (decimal)infNfse.Element(ns + "ValoresNfse").Element(ns + "ValorLiquidoNfse"));
        }

        [Fact]
        public void Envio_recusado_grava_no_lote_uma_mensagem_por_erro()
        {
            BeltaroEnviarLoteRpsEnvio envio = servidor.Envio();
            envio.Credenciais.Senha = "";
            // With the empty password alone the server returns only E3, so the invalid item code
            // is what adds E4, giving two errors in that order.
            Rps(envio).Servico.ItemListaServico = "00.00";
            Envia(envio);

            string[] registro = File.ReadAllLines(Path.Combine("lotes", Cnpj + "." + long.Parse(envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote)));
            // Index 4 is zero when no note was issued, and index 9 holds the stored errors as a
            // ConsultarLoteRpsResposta, the same XML the queries return.
            Assert.Equal("0", registro[4]);
            XElement erros = XElement.Parse(registro[9]);
            Assert.Equal(ns + "ConsultarLoteRpsResposta", erros.Name);
            Assert.Equal(new[] { "E3", "E4" }, erros.Descendants(ns + "Codigo").Select(c => c.Value));
        }

        [Fact]
        public void Envio_converte_situacao_tomador_e_valor_para_o_SigISS()
        {
            // Sample: ISS retained, CNPJ customer of another municipality.
            BeltaroEnviarLoteRpsEnvio retido = servidor.Envio();
            Rps(retido).Servico.Valores.ValorDeducoes = 100;
            Rps(retido).Servico.Valores.ValorDeducoesSpecified = true;
            Rps(retido).Servico.Valores.DescontoIncondicionado = 50;
            BeltaroEnviarLoteRpsEnvio local = servidor.Envio();
            Rps(local).Servico.IssRetido = 2;
            Rps(local).Tomador.Endereco.CodigoMunicipio = 3305109;
            BeltaroEnviarLoteRpsEnvio isento = servidor.Envio();
            Rps(isento).Servico.Valores.ValorIss = 0;
            Rps(isento).Tomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj { Item = "12345678909", ItemElementName = ItemChoiceType.CPF };
            BeltaroEnviarLoteRpsEnvio semTomador = servidor.Envio();
            Rps(semTomador).Tomador = null;
            BeltaroEnviarLoteRpsEnvio semIdentificacao = servidor.Envio();
            Rps(semIdentificacao).Tomador.IdentificacaoTomador = null;

            var casos = new[] { retido, local, isento, semTomador, semIdentificacao };
            // Each case's fields are read right after its send, because Notas.Last() only refers
            // to the latest note.
            var recebidas = casos.Select(envio => { Envia(envio); return servidor.SigISS.Notas.Last().Campos; }).ToList();
            // Cases map in order. Retained ISS gives tt and type 4. IssRetido 2 with the customer
            // in municipality 3305109 gives tp and type 3. Zero ISS with a CPF gives nt and type
            // 2. No customer gives type 1, and a customer without identification gives type 0
            // while its name still goes through.
            Assert.Equal(new[] { "tt", "tp", "nt", "tt", "tt" }, recebidas.Select(c => c["situacao"]));
            Assert.Equal(new[] { "4", "3", "2", "1", "0" }, recebidas.Select(c => c["tomador_tipo"]));
            Assert.Equal(Rps(semIdentificacao).Tomador.RazaoSocial, recebidas[4]["tomador_razao"]);
            // The server fields arrive with a comma decimal separator and two decimal places.
            Assert.Equal("850,00", recebidas[0]["valor"]);
            Assert.Equal("850,00", recebidas[0]["base"]);
            Assert.Equal("50,00", recebidas[0]["retencao_iss"]);
        }
    }
}

// Stand-in for the host's library (namespace nfsetipos): the ABRASF 2.0x types and the host's
// Beltaro... envelopes, only the members that plugin_sigiss_lorvitix uses.
namespace nfsetipos
{
    using System;
    using System.Xml.Serialization;

    internal static class NFSe
    {
        public const string Ns = "http://www.abrasf.org.br/nfse.xsd";
    }

    // Envelopes do host

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public Credenciais Credenciais;
        public ComplementoLote ComplementoLote;
        [XmlElement("ComplementoRps")]
        public ComplementoRps[] ComplementoRps;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class Credenciais
    {
        public string Senha;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class ComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class ComplementoRps
    {
        public string InscricaoEstadualTomador;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
        public Credenciais Credenciais;
    }

    // Pedidos

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    [XmlType(Namespace = NFSe.Ns, IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        [XmlEnum("Cnpj")]
        CNPJ,
        [XmlEnum("Cpf")]
        CPF,
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public string ItemListaServico;
        public string Discriminacao;
        public int CodigoMunicipio;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore] public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore] public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore] public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore] public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore] public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore] public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore] public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore] public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore] public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore] public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore] public bool DescontoCondicionadoSpecified;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Cep;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
        [XmlIgnore] public bool CodigoCancelamentoSpecified;
        [XmlAttribute(DataType = "ID")]
        public string Id;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    // Respostas

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class EnviarLoteRpsResposta
    {
        [XmlElement("NumeroLote", typeof(string))]
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("Protocolo", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    [XmlType(Namespace = NFSe.Ns, IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        NumeroLote,
        DataRecebimento,
        Protocolo,
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class ConsultarLoteRpsResposta
    {
        public sbyte Situacao;
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class ConsultarLoteRpsRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class ConsultarNfseRpsResposta
    {
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class ConsultarNfseFaixaResposta
    {
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcCompNfse
    {
        public tcNfse Nfse;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    /// <summary>
    /// Sem XmlRoot: serializada sozinha, a raiz fica sem namespace e cada filho leva o seu.
    /// </summary>
    [XmlType(Namespace = NFSe.Ns)]
    public class tcInfNfse
    {
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        public tcValoresNfse ValoresNfse;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcValoresNfse
    {
        public decimal BaseCalculo;
        [XmlIgnore] public bool BaseCalculoSpecified;
        public decimal Aliquota;
        [XmlIgnore] public bool AliquotaSpecified;
        public decimal ValorIss;
        [XmlIgnore] public bool ValorIssSpecified;
        public decimal ValorLiquidoNfse;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class CancelarNfseResposta
    {
        [XmlElement("RetCancelamento", typeof(RetCancelamento))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class RetCancelamento
    {
        [XmlElement("NfseCancelamento")]
        public tcCancelamentoNfse[] NfseCancelamento;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
        [XmlAttribute]
        public string versao;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }

    [XmlType(Namespace = NFSe.Ns)]
    [XmlRoot(Namespace = NFSe.Ns, IsNullable = false)]
    public class ListaMensagemRetorno
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlType(Namespace = NFSe.Ns)]
    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }
}

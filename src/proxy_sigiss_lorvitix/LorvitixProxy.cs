#pragma warning disable 1591

namespace proxy_sigiss_lorvitix {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebService SigISSBinding", Namespace="urn:sigiss_ws")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(tcEstruturaDescricaoErros))]
    public partial class WebServiceSigISS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public WebServiceSigISS() {
            this.Url = "https://saojoaodemeriti.sigiss.com.br:443/saojoaodemeriti/ws/sigiss_ws.php";
        }
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#GerarNota", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public tcRetornoNota GerarNota(tcDescricaoRps DescricaoRps, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.Invoke("GerarNota", new object[] {
                        DescricaoRps});
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        public System.IAsyncResult BeginGerarNota(tcDescricaoRps DescricaoRps, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GerarNota", new object[] {
                        DescricaoRps}, callback, asyncState);
        }
        
        public tcRetornoNota EndGerarNota(System.IAsyncResult asyncResult, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.EndInvoke(asyncResult);
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#CancelarNota", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public tcRetornoNota CancelarNota(tcDadosCancelaNota DadosCancelaNota, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.Invoke("CancelarNota", new object[] {
                        DadosCancelaNota});
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        public System.IAsyncResult BeginCancelarNota(tcDadosCancelaNota DadosCancelaNota, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CancelarNota", new object[] {
                        DadosCancelaNota}, callback, asyncState);
        }
        
        public tcRetornoNota EndCancelarNota(System.IAsyncResult asyncResult, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.EndInvoke(asyncResult);
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#ConsultarNotaValida", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("RetornoNota")]
        public tcRetornoNota ConsultarNotaValida(tcDadosConsultaNota DadosConsultaNota, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.Invoke("ConsultarNotaValida", new object[] {
                        DadosConsultaNota});
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        public System.IAsyncResult BeginConsultarNotaValida(tcDadosConsultaNota DadosConsultaNota, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConsultarNotaValida", new object[] {
                        DadosConsultaNota}, callback, asyncState);
        }
        
        public tcRetornoNota EndConsultarNotaValida(System.IAsyncResult asyncResult, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.EndInvoke(asyncResult);
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcRetornoNota)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#ConsultarNotaPrestador", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("DadosNota")]
        public tcDadosNota ConsultarNotaPrestador(tcDadosPrestador DadosPrestador, int Nota, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.Invoke("ConsultarNotaPrestador", new object[] {
                        DadosPrestador,
                        Nota});
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcDadosNota)(results[0]));
        }
        
        public System.IAsyncResult BeginConsultarNotaPrestador(tcDadosPrestador DadosPrestador, int Nota, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConsultarNotaPrestador", new object[] {
                        DadosPrestador,
                        Nota}, callback, asyncState);
        }
        
        public tcDadosNota EndConsultarNotaPrestador(System.IAsyncResult asyncResult, out tcEstruturaDescricaoErros[] DescricaoErros) {
            object[] results = this.EndInvoke(asyncResult);
            DescricaoErros = ((tcEstruturaDescricaoErros[])(results[1]));
            return ((tcDadosNota)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sigiss_ws#gerateste", RequestNamespace="urn:sigiss_ws", ResponseNamespace="urn:sigiss_ws")]
        [return: System.Xml.Serialization.SoapElementAttribute("retorno")]
        public string gerateste(int dado) {
            object[] results = this.Invoke("gerateste", new object[] {
                        dado});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult Begingerateste(int dado, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("gerateste", new object[] {
                        dado}, callback, asyncState);
        }
        
        public string Endgerateste(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcDescricaoRps {
        
        public string ccm;
        
        public string cnpj;
        
        public string senha;
        
        public int crc;
        
        public string crc_estado;
        
        public string aliquota_simples;
        
        public string id_sis_legado;
        
        public int servico;
        
        public string situacao;
        
        public string valor;
        
        public string @base;
        
        public string descricaoNF;
        
        public int tomador_tipo;
        
        public string tomador_cnpj;
        
        public string tomador_email;
        
        public string tomador_ie;
        
        public string tomador_im;
        
        public string tomador_razao;
        
        public string tomador_fantasia;
        
        public string tomador_endereco;
        
        public string tomador_numero;
        
        public string tomador_complemento;
        
        public string tomador_bairro;
        
        public string tomador_CEP;
        
        public string tomador_cod_cidade;
        
        public string tomador_fone;
        
        public string tomador_ramal;
        
        public string tomador_fax;
        
        public int rps_num;
        
        public string rps_serie;
        
        public int rps_dia;
        
        public int rps_mes;
        
        public int rps_ano;
        
        public int outro_municipio;
        
        public int cod_outro_municipio;
        
        public string retencao_iss;
        
        public string pis;
        
        public string cofins;
        
        public string inss;
        
        public string irrf;
        
        public string csll;
        
        public int tipo_obra;
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool tipo_obraSpecified;
        
        public int dia_emissao;
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool dia_emissaoSpecified;
        
        public int mes_emissao;
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool mes_emissaoSpecified;
        
        public int ano_emissao;
        
        [System.Xml.Serialization.SoapIgnoreAttribute()]
        public bool ano_emissaoSpecified;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcDadosNota {
        
        public int nota;
        
        public string id_sis_legado;
        
        public string autenticidade;
        
        public string dt_conversao;
        
        public int num_rps;
        
        public string serie_rps;
        
        public string emissao_rps;
        
        public string prestador_razao;
        
        public string prestador_endereco;
        
        public string prestador_numero;
        
        public string prestador_complemento;
        
        public string prestador_bairro;
        
        public string prestador_cidade;
        
        public string prestador_estado;
        
        public string prestador_cep;
        
        public string prestador_email;
        
        public string valor;
        
        public string @base;
        
        public int servico;
        
        public string aliquota_atividade;
        
        public string iss;
        
        public string cnpj_tomador;
        
        public string razao_tomador;
        
        public string endereco_tomador;
        
        public string numero_tomador;
        
        public string complemento_tomador;
        
        public string bairro_tomador;
        
        public string cidade_tomador;
        
        public string estado_tomador;
        
        public string cep_tomador;
        
        public string email_tomador;
        
        public string descricao;
        
        public string ISSRetido;
        
        public string StatusNFe;
        
        public string situacao;
        
        public int OpcaoSimples;
        
        public string LinkImpressao;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcDadosPrestador {
        
        public int ccm;
        
        public string cnpj;
        
        public string senha;
        
        public int crc;
        
        public string crc_estado;
        
        public string aliquota_simples;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcDadosConsultaNota {
        
        public int nota;
        
        public string serie;
        
        public string valor;
        
        public int prestador_ccm;
        
        public string prestador_cnpj;
        
        public string autenticidade;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcDadosCancelaNota {
        
        public int ccm;
        
        public string cnpj;
        
        public string senha;
        
        public int nota;
        
        public string motivo;
        
        public string email;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcEstruturaDescricaoErros {
        
        public int id;
        
        public string DescricaoProcesso;
        
        public string DescricaoErro;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:sigiss_ws")]
    public partial class tcRetornoNota {
        
        public int Resultado;
        
        public int Nota;
        
        public string LinkImpressao;
        
        public string autenticidade;
    }
}

#pragma warning restore 1591

// Stand-in for the municipal SigISS web service (SOAP 1.1 RPC/encoded, namespace urn:sigiss_ws),
// which can't be had here. A small HTTP server on 127.0.0.1 that answers the two operations the
// plug-in calls, GerarNota and CancelarNota, in the form that proxy_sigiss_lorvitix describes.
// Notes are kept in memory while it runs. Start: mono sigiss_servidor.exe <porta>
namespace sigiss_servidor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml;

    public class ServidorSigISS
    {
        private const string SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string SOAPENC = "http://schemas.xmlsoap.org/soap/encoding/";
        private const string XSI = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Nota emitida: os campos do tcDescricaoRps recebido, o número e a autenticidade dados.
        /// </summary>
        public class Nota
        {
            public Dictionary<string, string> Campos;
            public int Numero;
            public string Autenticidade;
            public bool Cancelada;
        }

        public readonly List<Nota> Notas = new List<Nota>();
        public readonly string Url;
        private readonly HttpListener ouvinte = new HttpListener();

        public ServidorSigISS(int porta)
        {
            Url = "http://127.0.0.1:" + porta + "/";
            ouvinte.Prefixes.Add(Url);
        }

        public static void Main(string[] args)
        {
            ServidorSigISS servidor = new ServidorSigISS(Int32.Parse(args[0]));
            servidor.Iniciar();
            Console.WriteLine("SigISS (stand-in) em " + servidor.Url);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Iniciar()
        {
            ouvinte.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            ouvinte.Close();
        }

        private void Atender()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try { contexto = ouvinte.GetContext(); }
                catch (Exception) { return; }
                string acao = (contexto.Request.Headers["SOAPAction"] ?? "").Trim('"');
                string operacao = acao.Substring(acao.IndexOf('#') + 1);
                XmlDocument pedido = new XmlDocument();
                pedido.Load(contexto.Request.InputStream);
                Dictionary<string, string> campos = LeParametro(pedido);
                List<KeyValuePair<int, string>> erros = new List<KeyValuePair<int, string>>();
                Nota nota;
                lock (Notas)
                {
                    if (operacao == "GerarNota")
                        nota = GerarNota(campos, erros);
                    else if (operacao == "CancelarNota")
                        nota = CancelarNota(campos, erros);
                    else
                    {
                        Responde(contexto.Response, 500, Falha("Operação não disponível: " + acao));
                        continue;
                    }
                }
                Responde(contexto.Response, 200, Retorno(operacao, nota, erros));
            }
        }

        /// <summary>
        /// O parâmetro da operação vem como multi-ref: &lt;DescricaoRps href="#id1"/&gt; aponta
        /// para um irmão da operação, dentro do Body, com id="id1", que leva os campos.
        /// </summary>
        private static Dictionary<string, string> LeParametro(XmlDocument pedido)
        {
            XmlElement corpo = (XmlElement)pedido.GetElementsByTagName("Body", SOAP)[0];
            XmlElement parametro = (XmlElement)corpo.ChildNodes.OfType<XmlElement>().First().FirstChild;
            string href = parametro.GetAttribute("href");
            if (href.StartsWith("#"))
                parametro = corpo.ChildNodes.OfType<XmlElement>().First(e => e.GetAttribute("id") == href.Substring(1));
            return parametro.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => e.InnerText);
        }

        private static string Campo(Dictionary<string, string> campos, string nome)
        {
            string valor;
            return campos.TryGetValue(nome, out valor) ? valor.Trim() : "";
        }

        private Nota GerarNota(Dictionary<string, string> campos, List<KeyValuePair<int, string>> erros)
        {
            string ccm = Campo(campos, "ccm"), cnpj = Campo(campos, "cnpj"), valor = Campo(campos, "valor");
            if (ccm == "") erros.Add(new KeyValuePair<int, string>(1, "CCM do prestador não informado"));
            if (cnpj == "") erros.Add(new KeyValuePair<int, string>(2, "CNPJ do prestador não informado"));
            if (Campo(campos, "senha") == "") erros.Add(new KeyValuePair<int, string>(3, "Senha não informada"));
            int servico;
            if (!Int32.TryParse(Campo(campos, "servico"), out servico) || servico == 0)
                erros.Add(new KeyValuePair<int, string>(4, "Código do serviço não informado"));
            if (!Regex.IsMatch(valor, @"^\d+(,\d+)?$") || Decimal.Parse(valor.Replace(',', '.'), CultureInfo.InvariantCulture) <= 0)
                erros.Add(new KeyValuePair<int, string>(5, "Valor da nota inválido, use valor positivo com vírgula decimal: " + valor));
            if (erros.Count > 0)
                return null;

            Nota nota = new Nota();
            nota.Campos = campos;
            nota.Numero = Notas.Count(n => Campo(n.Campos, "ccm") == ccm && Campo(n.Campos, "cnpj") == cnpj) + 1;
            string dados = ccm + "|" + cnpj + "|" + nota.Numero + "|" + valor + "|" + Campo(campos, "tomador_cnpj") + "|" + Campo(campos, "rps_num");
            using (SHA1 sha = SHA1.Create())
                nota.Autenticidade = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(dados)), 0, 5).Replace("-", "");
            Notas.Add(nota);
            return nota;
        }

        private Nota CancelarNota(Dictionary<string, string> campos, List<KeyValuePair<int, string>> erros)
        {
            Nota nota = Notas.FirstOrDefault(n => Campo(n.Campos, "ccm") == Campo(campos, "ccm") && Campo(n.Campos, "cnpj") == Campo(campos, "cnpj") && n.Numero.ToString() == Campo(campos, "nota"));
            if (nota == null)
                erros.Add(new KeyValuePair<int, string>(1, "Nota " + Campo(campos, "nota") + " não encontrada para o prestador"));
            else if (nota.Cancelada)
                erros.Add(new KeyValuePair<int, string>(2, "Nota " + nota.Numero + " já cancelada"));
            else
                nota.Cancelada = true;
            return erros.Count > 0 ? null : nota;
        }

        /// <summary>
        /// Resposta RPC/encoded: RetornoNota (tcRetornoNota) e DescricaoErros (array SOAP de
        /// tcEstruturaDescricaoErros), cada valor com o seu xsi:type. Sem nota, Resultado 0.
        /// </summary>
        private string Retorno(string operacao, Nota nota, List<KeyValuePair<int, string>> erros)
        {
            return Envelope(w =>
            {
                w.WriteStartElement("tns", operacao + "Response", "urn:sigiss_ws");
                w.WriteStartElement("RetornoNota");
                w.WriteAttributeString("type", XSI, "tns:tcRetornoNota");
                Valor(w, "Resultado", "xsd:int", nota == null ? "0" : "1");
                Valor(w, "Nota", "xsd:int", nota == null ? "0" : nota.Numero.ToString());
                Valor(w, "LinkImpressao", "xsd:string", nota == null ? "" : Url + "imprimir?nota=" + nota.Numero + "&autenticidade=" + nota.Autenticidade);
                Valor(w, "autenticidade", "xsd:string", nota == null ? "" : nota.Autenticidade);
                w.WriteEndElement();
                w.WriteStartElement("DescricaoErros");
                w.WriteAttributeString("type", XSI, "soapenc:Array");
                w.WriteAttributeString("arrayType", SOAPENC, "tns:tcEstruturaDescricaoErros[" + erros.Count + "]");
                foreach (KeyValuePair<int, string> erro in erros)
                {
                    w.WriteStartElement("item");
                    w.WriteAttributeString("type", XSI, "tns:tcEstruturaDescricaoErros");
                    Valor(w, "id", "xsd:int", erro.Key.ToString());
                    Valor(w, "DescricaoProcesso", "xsd:string", operacao);
                    Valor(w, "DescricaoErro", "xsd:string", erro.Value);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        private static string Falha(string mensagem)
        {
            return Envelope(w =>
            {
                w.WriteStartElement("soap", "Fault", SOAP);
                w.WriteElementString("faultcode", "soap:Client");
                w.WriteElementString("faultstring", mensagem);
                w.WriteEndElement();
            });
        }

        private static void Valor(XmlWriter w, string nome, string tipo, string valor)
        {
            w.WriteStartElement(nome);
            w.WriteAttributeString("type", XSI, tipo);
            w.WriteString(valor);
            w.WriteEndElement();
        }

        private static string Envelope(Action<XmlWriter> corpo)
        {
            StringBuilder texto = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(texto, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("soap", "Envelope", SOAP);
                w.WriteAttributeString("xmlns", "soapenc", null, SOAPENC);
                w.WriteAttributeString("xmlns", "xsi", null, XSI);
                w.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
                w.WriteAttributeString("xmlns", "tns", null, "urn:sigiss_ws");
                w.WriteAttributeString("soap", "encodingStyle", SOAP, SOAPENC);
                w.WriteStartElement("soap", "Body", SOAP);
                corpo(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return texto.ToString();
        }

        private static void Responde(HttpListenerResponse resposta, int codigo, string xml)
        {
            byte[] b = new UTF8Encoding(false).GetBytes(xml);
            resposta.StatusCode = codigo;
            resposta.ContentType = "text/xml; charset=utf-8";
            resposta.ContentLength64 = b.Length;
            resposta.OutputStream.Write(b, 0, b.Length);
            resposta.Close();
        }
    }
}

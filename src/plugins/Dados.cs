/*
 * Groups eight string fields and two DateTime fields into one mutable object, with no logic of its
 * own, so callers set and read them directly.
 */
using System;

using System.Web.Services;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Xml.Schema;



namespace plugins
{    
    internal class Dados
    {
        public string NumeroRps;
        public string serie;
        public string tipo;
        public System.DateTime EmissaoRps;
        public string NumeroNota;
        /// <summary>
        /// The note value is held as a string, so parsing and formatting it are left to the code
        /// that sets or reads it.
        /// </summary>
        public string valorNota;
        public string autenticacao;
        public System.DateTime EmissaoNota;
        public string xmlNfse;
        public string xmlConsultarLoteErros;
    }
}

/*
 * Answers the stamping engine's single operation from memory. Each request's base64 password is
 * checked against the users in the .config, then the request is dispatched on the header's Action
 * under one shared lock. Pre-invoices wait in Prefacturas until they are stamped. Stamped CFDIs
 * are kept in Emitidos with their XML, PDF and cancellation state, which the later cancellation,
 * status and acceptance calls read and change. Nothing survives a restart of the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using LansaNix.Framework.CFDi.Business.Entity.Contract;
using LansaNix.Framework.CFDi.Business.Entity.Contract.Services;

namespace ServiciosElectronicos
{
    /// <summary>
    /// The stamping service: one operation, dispatched by the header's Action and Version.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ServicioElectronicos : IServicioElectronicos
    {
        private const string NsTfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        internal static readonly object Candado = new object();
        internal static readonly Dictionary<string, Comprobante> Prefacturas = new Dictionary<string, Comprobante>();
        private static readonly Dictionary<Guid, Emitido> Emitidos = new Dictionary<Guid, Emitido>();
        /// <summary>
        /// The SelloSAT of each TimbreFiscalDigital is signed with this RSA key, which is made anew
        /// in each process rather than taken from a SAT certificate. So the seal verifies against
        /// no SAT certificate, and NoCertificadoSAT is only the value read from the .config.
        /// </summary>
        private static readonly RSACryptoServiceProvider LlaveSat = new RSACryptoServiceProvider(2048);

        /// <summary>
        /// Stamping credits bought. Nothing here sells them: it stays 0 unless a caller of this
        /// class sets it.
        /// </summary>
        public static long FoliosDisponibles { get; set; }

        private sealed class Emitido
        {
            public Guid Uuid;
            public Comprobante Datos;
            public string Xml;
            public byte[] Pdf;
            public string Estado = "Vigente", EsCancelable, EstatusCancelacion = string.Empty, CodigoEstatus = "S - Comprobante obtenido satisfactoriamente.";
            public List<string> Correos = new List<string>();
        }

        public OperationResponse InvokeProcess(OperationRequest request)
        {
            OperationHeader h = request.DataOperation;
            if (h == null)
                return Responder(Error("CFDI-400", "La petición no tiene encabezado"));
            string password;
            try { password = Encoding.UTF8.GetString(Convert.FromBase64String(h.PasswordEncoded ?? string.Empty)); }
            catch (FormatException) { password = null; }
            if (!Program.UsuarioValido(h.UserName, password))
                return Responder(Error("CFDI-401", "Usuario o contraseña incorrectos"));
            lock (Candado)
            {
                switch (h.Action)
                {
                    case Operacion.RegistrarSerial:
                        return Responder(Error("LIC-001", "El número de serie no es válido: la licencia no puede activarse"));
                    case Operacion.ConsultarFolios:
                        return Responder(new ActivationResponse { NumeroFolios = FoliosDisponibles, Estatus = "Activo", SucursalID = ((ActivationRequest)request.RequestData).CodigoSucursal });
                    case Operacion.GenerarPrefactura:
                        return Responder(GenerarPrefactura(request.RequestData, h.Version));
                    case Operacion.GetFactura:
                        return Responder(Timbrar((CFDiTimbradoRequest)request.RequestData));
                    case Operacion.ObtenerImpresion:
                    case Operacion.ObtenerImpresionAcuse:
                    case Operacion.ReenviarFactura:
                        return Responder(Extra(h.Action, (CFDiExtraRequest)request.RequestData));
                    case Operacion.CancelarFactura:
                        var extra = request.RequestData as CFDiExtraRequest;
                        return Responder(extra != null ? Extra(h.Action, extra) : Cancelar((CFDiCancelacionRequest)request.RequestData));
                    case Operacion.ConsultarEstatusComprobante:
                        return Responder(Estatus((CFDiCancelacionNuevoEsquemaRequest)request.RequestData));
                    case Operacion.ConsultarReactivarTicket:
                    case Operacion.ConsultaRequestUUIDReactivarTicketGlobal:
                        return Responder(Reactivacion(((ConsultaReactivacionUUIDRequest)request.RequestData).UUID));
                    case Operacion.CancelarFacturaPeticionesPendientes:
                        return Responder(Pendientes(((CFDiCancelacionRequest)request.RequestData).RFC));
                    case Operacion.CancelarFacturaAceptarRechazar:
                        return Responder(AceptarRechazar((CFDiCancelacionNuevoEsquemaRequest)request.RequestData));
                }
            }
            return Responder(Error("CFDI-405", "Acción no soportada: " + h.Action));
        }

        private static OperationResponse Responder(OperationResult result)
        {
            return new OperationResponse { Result = result };
        }

        private static ErrorResponse Error(string id, string mensaje)
        {
            return new ErrorResponse { ErrorID = id, Mensaje = mensaje };
        }

        private static OperationResult GenerarPrefactura(Request request, int version)
        {
            Comprobante datos = Comprobante.Desde(request, version);
            if (datos == null)
                return Error("CFDI-402", "La versión " + version + " no corresponde a la petición " + (request == null ? "vacía" : request.GetType().Name));
            if (string.IsNullOrEmpty(datos.EmisorRfc) || string.IsNullOrEmpty(datos.ReceptorRfc))
                return Error("CFDI-403", "El comprobante no tiene RFC de emisor o de receptor");
            string folioPrefactura = Guid.NewGuid().ToString();
            Prefacturas[folioPrefactura] = datos;
            return new CFDiResponse
            {
                CadenaOriginal = datos.CadenaOriginal(),
                FolioPrefactura = folioPrefactura,
                TipoDeEmisor = TipoEmisor.PAC,
                Documento = Pdf.Documento(Lineas("PREFACTURA " + folioPrefactura, datos))
            };
        }

        private static OperationResult Timbrar(CFDiTimbradoRequest request)
        {
            Comprobante datos;
            if (request.ComprobanteId == null || !Prefacturas.TryGetValue(request.ComprobanteId, out datos))
                return Error("CFDI-404", "No existe la prefactura " + request.ComprobanteId);
            ErrorResponse error;
            CFDiTimbradoResponse timbrado = Emitir(datos, request.FolioFactura ?? datos.Folio, request.SelloDigital, request.CertificadoDigital, out error);
            if (timbrado == null)
                return error;
            Prefacturas.Remove(request.ComprobanteId);
            return timbrado;
        }

        /// <summary>
        /// Stamps a pre-invoice sealed by its issuer: checks the certificate and the seal, then
        /// keeps the stamped CFDI. Null, with the error, when they don't hold.
        /// </summary>
        internal static CFDiTimbradoResponse Emitir(Comprobante datos, string folio, string sello, string certificadoB64, out ErrorResponse error)
        {
            X509Certificate2 certificado;
            error = null;
            // Only the expiry date is checked here. Unlike a PAC, this stub does not check whether
            // SAT issued the certificate or whether it was revoked, so a self-signed certificate
            // whose key matches the seal is accepted.
            try { certificado = new X509Certificate2(Convert.FromBase64String(certificadoB64)); }
            catch (Exception) { error = Error("CFDI33105", "El certificado no es válido"); return null; }
            if (certificado.NotAfter < DateTime.Now)
            {
                error = Error("CFDI33104", "El certificado no está vigente");
                return null;
            }
            if (!SelloValido(certificado, datos.CadenaOriginal(), sello))
            {
                error = Error("CFDI33102", "El sello no corresponde a la cadena original y al certificado");
                return null;
            }

            var emitido = new Emitido { Uuid = Guid.NewGuid(), Datos = datos };
            // Here only the total and the receipt type decide whether cancellation waits for the
            // receiver. A total of 1000 or less, or any type other than I, cancels at once in
            // CancelarUno.
            emitido.EsCancelable = datos.Total <= 1000 || datos.TipoDeComprobante != "I" ? "Cancelable sin aceptación" : "Cancelable con aceptación";
            DateTime fechaTimbrado = DateTime.Now;
            XmlElement factura = Factura(datos, folio, sello, certificadoB64, emitido.Uuid, fechaTimbrado, certificado);
            emitido.Xml = factura.OuterXml;
            emitido.Pdf = Pdf.Documento(Lineas("FACTURA " + datos.Serie + folio, datos)
                .Concat(new[] { "Folio fiscal (UUID): " + emitido.Uuid.ToString().ToUpper(), "Fecha de timbrado: " + fechaTimbrado.ToString("s") }));
            Emitidos[emitido.Uuid] = emitido;
            return new CFDiTimbradoResponse { Factura = factura, FechaFactura = fechaTimbrado, UUID = emitido.Uuid.ToString().ToUpper(), VersionImpresa = emitido.Pdf };
        }

        private static bool SelloValido(X509Certificate2 certificado, string cadena, string sello)
        {
            try
            {
                var rsa = (RSACryptoServiceProvider)certificado.PublicKey.Key;
                byte[] datos = Encoding.UTF8.GetBytes(cadena);
                byte[] firma = Convert.FromBase64String(sello);
                return rsa.VerifyData(datos, CryptoConfig.MapNameToOID("SHA256"), firma) || rsa.VerifyData(datos, CryptoConfig.MapNameToOID("SHA1"), firma);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static IEnumerable<string> Lineas(string titulo, Comprobante d)
        {
            yield return titulo;
            yield return "Emisor: " + d.EmisorRfc + " " + d.EmisorNombre;
            yield return "Receptor: " + d.ReceptorRfc + " " + d.ReceptorNombre;
            foreach (var p in d.Conceptos)
                yield return Comprobante.Importe(p.Cantidad) + " x " + p.Descripcion + "  " + Comprobante.Importe(p.Importe);
            yield return "Subtotal: " + Comprobante.Importe(d.SubTotal) + "  Total: " + Comprobante.Importe(d.Total) + " " + d.Moneda;
        }

        /// <summary>
        /// The stamped cfdi:Comprobante: the pre-invoice's data, the issuer's seal and
        /// certificate, its complements and the TimbreFiscalDigital.
        /// </summary>
        private static XmlElement Factura(Comprobante d, string folio, string sello, string certificadoB64, Guid uuid, DateTime fechaTimbrado, X509Certificate2 certificado)
        {
            string ns = d.Version == "4.0" ? "http://www.sat.gob.mx/cfd/4" : "http://www.sat.gob.mx/cfd/3";
            var doc = new XmlDocument();
            XmlElement comprobante = Nodo(doc, doc, ns, "Comprobante", "Version", d.Version, "Serie", d.Serie, "Folio", folio,
                "Fecha", d.Fecha.ToString("yyyy-MM-ddTHH:mm:ss"), "Sello", sello, "FormaPago", d.FormaPago, "NoCertificado", NoCertificado(certificado),
                "Certificado", certificadoB64, "CondicionesDePago", d.CondicionesDePago, "SubTotal", Comprobante.Importe(d.SubTotal),
                "Descuento", d.Descuento > 0 ? Comprobante.Importe(d.Descuento) : null, "Moneda", d.Moneda, "Total", Comprobante.Importe(d.Total),
                "TipoDeComprobante", d.TipoDeComprobante, "MetodoPago", d.MetodoPago, "LugarExpedicion", d.LugarExpedicion);
            if (d.Relacionados != null && d.Relacionados.CfdiRelacionado != null)
            {
                XmlElement relacionados = Nodo(doc, comprobante, ns, "CfdiRelacionados", "TipoRelacion", d.Relacionados.TipoRelacion);
                foreach (var relacionado in d.Relacionados.CfdiRelacionado)
                    Nodo(doc, relacionados, ns, "CfdiRelacionado", "UUID", relacionado.UUID);
            }
            Nodo(doc, comprobante, ns, "Emisor", "Rfc", d.EmisorRfc, "Nombre", d.EmisorNombre, "RegimenFiscal", d.EmisorRegimen);
            Nodo(doc, comprobante, ns, "Receptor", "Rfc", d.ReceptorRfc, "Nombre", d.ReceptorNombre, "DomicilioFiscalReceptor", d.ReceptorCP,
                "RegimenFiscalReceptor", d.ReceptorRegimen, "UsoCFDI", d.UsoCFDI);
            XmlElement conceptos = Nodo(doc, comprobante, ns, "Conceptos");
            foreach (var p in d.Conceptos)
            {
                XmlElement concepto = Nodo(doc, conceptos, ns, "Concepto", "ClaveProdServ", p.ClaveProdServ, "NoIdentificacion", p.Clave, "Cantidad", Comprobante.Importe(p.Cantidad),
                    "ClaveUnidad", p.ClaveUnidad, "Unidad", p.Unidad, "Descripcion", p.Descripcion, "ValorUnitario", Comprobante.Importe(p.ValorUnitario),
                    "Importe", Comprobante.Importe(p.Importe), "Descuento", p.Descuento > 0 ? Comprobante.Importe(p.Descuento) : null, "ObjetoImp", p.ObjetoImp);
                if (p.Impuestos.Count > 0)
                {
                    XmlElement impuestos = Nodo(doc, concepto, ns, "Impuestos");
                    foreach (var grupo in p.Impuestos.GroupBy(i => i.Tipo == TipoImpuestos.Retenciones))
                    {
                        XmlElement lista = Nodo(doc, impuestos, ns, grupo.Key ? "Retenciones" : "Traslados");
                        foreach (ImpuestoConcepto i in grupo)
                            Nodo(doc, lista, ns, grupo.Key ? "Retencion" : "Traslado", "Base", Comprobante.Importe(i.Base), "Impuesto", i.ClaveImpuesto,
                                "TipoFactor", i.TipoFactor, "TasaOCuota", i.Tasa.ToString("0.000000", CultureInfo.InvariantCulture), "Importe", Comprobante.Importe(i.Importe));
                    }
                }
            }
            if (d.TotalTrasladados > 0)
                Nodo(doc, comprobante, ns, "Impuestos", "TotalImpuestosTrasladados", Comprobante.Importe(d.TotalTrasladados));
            XmlElement complemento = Nodo(doc, comprobante, ns, "Complemento");
            foreach (ComplementoCfdiBase c in d.Complementos)
                complemento.AppendChild(doc.ImportNode(Serializar(c), true));

            string noCertificadoSat = Program.Ajuste("NoCertificadoSAT");
            string cadenaTimbre = "||1.1|" + uuid.ToString().ToUpper() + "|" + fechaTimbrado.ToString("yyyy-MM-ddTHH:mm:ss") + "|" + sello + "|" + noCertificadoSat + "||";
            string selloSat = Convert.ToBase64String(LlaveSat.SignData(Encoding.UTF8.GetBytes(cadenaTimbre), CryptoConfig.MapNameToOID("SHA256")));
            XmlElement tfd = Nodo(doc, complemento, NsTfd, "TimbreFiscalDigital", "Version", "1.1", "UUID", uuid.ToString().ToUpper(),
                "FechaTimbrado", fechaTimbrado.ToString("yyyy-MM-ddTHH:mm:ss"), "RfcProvCertif", Program.Ajuste("RfcProvCertif"), "SelloCFD", sello,
                "NoCertificadoSAT", noCertificadoSat, "SelloSAT", selloSat);
            tfd.Prefix = "tfd";
            return comprobante;
        }

        private static XmlElement Nodo(XmlDocument doc, XmlNode padre, string ns, string nombre, params string[] atributos)
        {
            XmlElement e = doc.CreateElement(ns == NsTfd ? "tfd" : "cfdi", nombre, ns);
            for (int i = 0; i < atributos.Length; i += 2)
                if (!string.IsNullOrEmpty(atributos[i + 1]))
                    e.SetAttribute(atributos[i], atributos[i + 1]);
            padre.AppendChild(e);
            return e;
        }

        /// <summary>
        /// A complement as XML under the element and namespace of its SAT schema.
        /// </summary>
        private static XmlElement Serializar(ComplementoCfdiBase complemento)
        {
            string nombre = complemento.GetType().Name, ns = string.Empty;
            if (complemento is CartaPorteComplemento) { nombre = "CartaPorte"; ns = "http://www.sat.gob.mx/CartaPorte20"; }
            else if (complemento is NominaV2) { nombre = "Nomina"; ns = "http://www.sat.gob.mx/nomina12"; }
            else if (complemento is ComplementoINE) { nombre = "INE"; ns = "http://www.sat.gob.mx/ine"; }
            else if (complemento is RecepcionPagos) { nombre = "Pagos"; ns = "http://www.sat.gob.mx/Pagos"; }
            else if (complemento is ImpuestosLocales) { nombre = "ImpuestosLocales"; ns = "http://www.sat.gob.mx/implocal"; }
            var doc = new XmlDocument();
            using (XmlWriter w = doc.CreateNavigator().AppendChild())
                new XmlSerializer(complemento.GetType(), new XmlRootAttribute(nombre) { Namespace = ns }).Serialize(w, complemento);
            return doc.DocumentElement;
        }

        /// <summary>
        /// The certificate number: the serial number, whose bytes are ASCII digits in a SAT CSD.
        /// </summary>
        private static string NoCertificado(X509Certificate2 certificado)
        {
            string hex = certificado.SerialNumber;
            var numero = new StringBuilder();
            for (int i = 0; i + 1 < hex.Length; i += 2)
            {
                int b = Convert.ToInt32(hex.Substring(i, 2), 16);
                if (b < '0' || b > '9') return hex;
                numero.Append((char)b);
            }
            return numero.ToString();
        }

        private static OperationResult Extra(Operacion accion, CFDiExtraRequest request)
        {
            Emitido emitido;
            if (!Emitidos.TryGetValue(request.ComprobanteID, out emitido))
                return Error("CFDI-602", "No existe el comprobante " + request.ComprobanteID);
            switch (accion)
            {
                case Operacion.ObtenerImpresion:
                    return new CFDiExtraResponse { EstatusOperacion = true, Data = Convert.ToBase64String(emitido.Pdf) };
                case Operacion.ObtenerImpresionAcuse:
                    if (emitido.Estado != "Cancelado")
                        return new CFDiExtraResponse { EstatusOperacion = false, Data = "El comprobante no está cancelado" };
                    return new CFDiExtraResponse { EstatusOperacion = true, Data = Convert.ToBase64String(Pdf.Documento(new[] { "ACUSE DE CANCELACION", "UUID: " + emitido.Uuid.ToString().ToUpper(), "Estatus: " + emitido.EstatusCancelacion })) };
                case Operacion.ReenviarFactura:
                    if (string.IsNullOrEmpty(request.Data) || !request.Data.Contains("@"))
                        return new CFDiExtraResponse { EstatusOperacion = false, Data = "El correo no es válido" };
                    emitido.Correos.Add(request.Data);
                    return new CFDiExtraResponse { EstatusOperacion = true, Data = "Enviado a " + request.Data };
                default:
                    string mensaje = CancelarUno(emitido, request.RFCEmisor, null, null);
                    return new CFDiExtraResponse { EstatusOperacion = mensaje == null, Data = mensaje ?? Acuse(emitido) };
            }
        }

        private static OperationResult Cancelar(CFDiCancelacionRequest request)
        {
            var results = new List<CFDiCanceladoResult>();
            foreach (Guid uuid in request.UUIDs ?? new List<Guid>())
            {
                Emitido emitido;
                string mensaje = Emitidos.TryGetValue(uuid, out emitido)
                    ? CancelarUno(emitido, request.RFC, request.MotivoCancelCfdi, request.UuidMotivCanCfdi)
                    : "No existe el comprobante " + uuid;
                results.Add(new CFDiCanceladoResult { UUID = uuid.ToString().ToUpper(), MensajeError = mensaje, XmlRespuesta = mensaje == null ? Acuse(emitido) : null });
            }
            return new CFDiCancelacionResponse { Results = results };
        }

        /// <summary>
        /// Cancels at once what needs no acceptance; otherwise the request waits for the receiver.
        /// Returns the error, or null.
        /// </summary>
        private static string CancelarUno(Emitido emitido, string rfcEmisor, string motivo, string uuidSustituto)
        {
            if (!string.Equals(rfcEmisor, emitido.Datos.EmisorRfc, StringComparison.OrdinalIgnoreCase))
                return "El RFC " + rfcEmisor + " no es el emisor del comprobante";
            if (emitido.Estado == "Cancelado")
                return "El comprobante ya está cancelado";
            if (motivo == "01" && string.IsNullOrEmpty(uuidSustituto))
                return "El motivo 01 requiere el folio fiscal que sustituye al comprobante";
            emitido.CodigoEstatus = "S - Comprobante obtenido satisfactoriamente.";
            if (emitido.EsCancelable == "Cancelable sin aceptación")
            {
                emitido.Estado = "Cancelado";
                emitido.EstatusCancelacion = "Cancelado sin aceptación";
            }
            else
                emitido.EstatusCancelacion = "En proceso";
            return null;
        }

        private static string Acuse(Emitido emitido)
        {
            return "<Acuse Fecha=\"" + DateTime.Now.ToString("s") + "\" RfcEmisor=\"" + emitido.Datos.EmisorRfc + "\"><Folios><UUID>" + emitido.Uuid.ToString().ToUpper() +
                "</UUID><EstatusUUID>201</EstatusUUID><EstatusCancelacion>" + emitido.EstatusCancelacion + "</EstatusCancelacion></Folios></Acuse>";
        }

        private static OperationResult Estatus(CFDiCancelacionNuevoEsquemaRequest request)
        {
            var results = new List<CFDiCanceladoResult>();
            foreach (Guid uuid in request.UUIDs ?? new List<Guid>())
            {
                Emitido e;
                string xml = Emitidos.TryGetValue(uuid, out e)
                    ? "<servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>0</codigo><codigoEstatus>" + e.CodigoEstatus + "</codigoEstatus><esCancelable>" +
                      e.EsCancelable + "</esCancelable><estado>" + e.Estado + "</estado><estatusCancelacion>" + e.EstatusCancelacion + "</estatusCancelacion></servicioConsultaComprobante>"
                    : "<servicioConsultaComprobante><consultaOk>true</consultaOk><codigo>1</codigo><codigoEstatus>N - 602: Comprobante no encontrado.</codigoEstatus><estado>No Encontrado</estado></servicioConsultaComprobante>";
                results.Add(new CFDiCanceladoResult { UUID = uuid.ToString().ToUpper(), XmlRespuesta = xml });
            }
            return new CFDiCancelacionResponse { Results = results };
        }

        private static OperationResult Reactivacion(string uuidTexto)
        {
            Guid uuid;
            Emitido e;
            if (!Guid.TryParse(uuidTexto, out uuid) || !Emitidos.TryGetValue(uuid, out e))
                return new ConsultaReactivacionUUIDResponse { Results = new ConsultaReactivacionUUIDResult { CodigoError = 602, MensajeError = "No existe el comprobante " + uuidTexto } };
            if (e.Estado == "Cancelado")
                return new ConsultaReactivacionUUIDResponse { Results = new ConsultaReactivacionUUIDResult { CodigoError = 202, MensajeError = "El comprobante está cancelado" } };
            return new ConsultaReactivacionUUIDResponse
            {
                Results = new ConsultaReactivacionUUIDResult { CodigoError = 0, MensajeError = string.Empty, TotalFacturar = Comprobante.Importe(e.Datos.Total), FolioInterno = e.Datos.Folio }
            };
        }

        private static OperationResult Pendientes(string rfcReceptor)
        {
            var xml = new StringBuilder("<servicioPeticionesPendientes><codigo>1100</codigo><uuids>");
            foreach (Emitido e in Emitidos.Values.Where(e => e.EstatusCancelacion == "En proceso" && string.Equals(e.Datos.ReceptorRfc, rfcReceptor, StringComparison.OrdinalIgnoreCase)))
                xml.Append("<uuid>").Append(e.Uuid.ToString().ToUpper()).Append("</uuid>");
            xml.Append("</uuids></servicioPeticionesPendientes>");
            return new CFDiCancelacionResponse { Results = new List<CFDiCanceladoResult> { new CFDiCanceladoResult { XmlRespuesta = xml.ToString() } } };
        }

        private static OperationResult AceptarRechazar(CFDiCancelacionNuevoEsquemaRequest request)
        {
            var uuids = request.UUIDs ?? new List<Guid>();
            var respuestas = request.UUIDRespuestas ?? new List<string>();
            string codigo = "0", estatus = "Respuestas registradas";
            for (int i = 0; i < uuids.Count; i++)
            {
                Emitido e;
                if (i >= respuestas.Count || !Emitidos.TryGetValue(uuids[i], out e) || e.EstatusCancelacion != "En proceso"
                    || !string.Equals(e.Datos.ReceptorRfc, request.RFC, StringComparison.OrdinalIgnoreCase))
                {
                    codigo = "1001";
                    estatus = "No hay una solicitud de cancelación pendiente del receptor para " + uuids[i];
                    continue;
                }
                if (respuestas[i] == "Aceptado")
                {
                    e.Estado = "Cancelado";
                    e.EstatusCancelacion = "Cancelado con aceptación";
                }
                else
                {
                    e.EstatusCancelacion = "Solicitud rechazada";
                    e.CodigoEstatus = "El Receptor rechazó la cancelación de CFDi";
                }
            }
            string xml = "<servicioAceptacionRechazo><codigo>" + codigo + "</codigo><codigoEstatus>" + estatus + "</codigoEstatus></servicioAceptacionRechazo>";
            return new CFDiCancelacionResponse { Results = new List<CFDiCanceladoResult> { new CFDiCanceladoResult { XmlRespuesta = xml } } };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using FenveRex.Crypto;
using LansaNix.Framework.CFDi.Business.Entity.Contract;

namespace ServiciosElectronicos
{
    /// <summary>
    /// The operations of the web-invoicing service (contract IPSServicioCFDi) that LorroRo's
    /// FacturacionWeb calls, plus FW_FacturarTicket, the call of the web portal that invoices a
    /// ticket.
    /// </summary>
    [ServiceContract(Name = "IPSServicioCFDi", Namespace = "http://tempuri.org/")]
    public interface IFacturacionWeb
    {
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_GuardarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_GuardarTicketResponse")]
        string FW_GuardarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketResponse")]
        string FW_EliminarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketArreglo", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketArregloResponse")]
        string FW_EliminarTicketArreglo(string userName, string password, string rfc, string codigoSucursal, string[] folioTicket);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTickets", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_EliminarTicketsResponse")]
        string FW_EliminarTickets(string userName, string password, string rfc, string codigoSucursal);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicketResponse")]
        string FW_MarcarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, int estatus);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicketsArreglo", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_MarcarTicketsArregloResponse")]
        string FW_MarcarTicketsArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets, int estatus);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsPorEstatus", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsPorEstatusResponse")]
        string[] FW_ObtenerTicketsPorEstatus(string userName, string password, string rfc, string codigoSucursal, int estatus);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatus", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatusResponse")]
        string[] FW_ObtenerTicketsConEstatus(string userName, string password, string rfc, string codigoSucursal);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatusArreglo", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerTicketsConEstatusArregloResponse")]
        string[] FW_ObtenerTicketsConEstatusArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ValidarFacturacionFolios", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ValidarFacturacionFoliosResponse")]
        string FW_ValidarFacturacionFolios(string userName, string password, string rfc, string codigoSucursal, string[] folioTickets);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisor", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisorResponse")]
        string FW_GuardarEmisor(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisorV2", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_GuardarEmisorV2Response")]
        string FW_GuardarEmisorV2(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno, string concepto, string claveProd);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerSiguienteFolio", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerSiguienteFolioResponse")]
        string FW_ObtenerSiguienteFolio(string userName, string password, string rfc);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_AsignarZonaHoraria", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_AsignarZonaHorariaResponse")]
        string FW_AsignarZonaHoraria(string userName, string password, string rfc, string sucursal, string zonaHoraria);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerXML", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerXMLResponse")]
        string FW_ObtenerXML(string userName, string password, string rfc, string codigoSucursal, string folioTicket);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerMP", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerMPResponse")]
        string FW_ObtenerMP(string userName, string password, string rfc, string codigoSucursal, string folioTicket);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerCO", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_ObtenerCOResponse")]
        string FW_ObtenerCO(string userName, string password, string rfc, string codigoSucursal, string folioTicket);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_QuitarVistaPrevia", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_QuitarVistaPreviaResponse")]
        string FW_QuitarVistaPrevia(string userName, string password, string rfc, string comprobanteID);
        [OperationContract(Action = "http://tempuri.org/IPSServicioCFDi/FW_FacturarTicket", ReplyAction = "http://tempuri.org/IPSServicioCFDi/FW_FacturarTicketResponse")]
        string FW_FacturarTicket(string userName, string password, string rfc, string folioTicket, string claveGeneracion, string rfcCliente, string nombreCliente, string usoCFDI);
    }

    /// <summary>
    /// Keeps, per issuer and branch, the tickets uploaded with their status (1 to invoice, 2 in the
    /// global invoice, 3 invoiced), key and pre-invoice; per issuer its CSD, next folio and the
    /// branches' time zones. JSON replies are {"Respuesta": bool, "Mensaje": "text"}.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ServicioFacturacionWeb : IFacturacionWeb
    {
        private const string Rechazo = "Usuario o contraseña incorrectos";
        private static readonly Dictionary<string, Ticket> Tickets = new Dictionary<string, Ticket>();
        private static readonly Dictionary<string, string[]> Emisores = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, int> Folios = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> ZonasHorarias = new Dictionary<string, string>();

        private sealed class Ticket
        {
            public string Rfc, Sucursal, Folio, ComprobanteID, Clave, Xml, CadenaOriginal, MetodoPago;
            public int Estatus, Año;
            public decimal Devoluciones;
        }

        private static string Json(bool respuesta, string mensaje)
        {
            return "{\"Respuesta\": " + (respuesta ? "true" : "false") + ", \"Mensaje\": \"" + mensaje.Replace("\"", "'") + "\"}";
        }

        private static string Clave(string rfc, string sucursal, string folio)
        {
            return rfc + "|" + sucursal + "|" + folio;
        }

        private static IEnumerable<Ticket> DeLaSucursal(string rfc, string sucursal)
        {
            return Tickets.Values.Where(t => t.Rfc == rfc && (string.IsNullOrEmpty(sucursal) || t.Sucursal == sucursal));
        }

        /// <summary>
        /// Runs the operation for a valid user; any other gets the rejection in the reply's form.
        /// </summary>
        private static T Atender<T>(string usuario, string password, Func<T> operacion, T rechazo)
        {
            if (!Program.UsuarioValido(usuario, password))
                return rechazo;
            lock (ServicioElectronicos.Candado)
                return operacion();
        }

        public string FW_GuardarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, string comprobanteID, int estatus, int año, decimal devoluciones, string clave)
        {
            return Atender(userName, password, () =>
            {
                if (comprobanteID == null || !ServicioElectronicos.Prefacturas.ContainsKey(comprobanteID))
                    return Json(false, "No existe la prefactura " + comprobanteID);
                Ticket t;
                if (Tickets.TryGetValue(Clave(rfc, codigoSucursal, folioTicket), out t) && t.Estatus == 3)
                    return Json(false, "El ticket " + folioTicket + " ya está facturado");
                Tickets[Clave(rfc, codigoSucursal, folioTicket)] = new Ticket
                {
                    Rfc = rfc, Sucursal = codigoSucursal, Folio = folioTicket, ComprobanteID = comprobanteID, Estatus = estatus, Año = año, Devoluciones = devoluciones, Clave = clave
                };
                return Json(true, "Ticket " + folioTicket + " guardado");
            }, Json(false, Rechazo));
        }

        public string FW_EliminarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
        {
            return FW_EliminarTicketArreglo(userName, password, rfc, codigoSucursal, new[] { folioTicket });
        }

        public string FW_EliminarTicketArreglo(string userName, string password, string rfc, string codigoSucursal, string[] folioTicket)
        {
            return Atender(userName, password, () =>
            {
                string[] faltan = folioTicket.Where(f => !Tickets.Remove(Clave(rfc, codigoSucursal, f))).ToArray();
                return faltan.Length == 0 ? Json(true, "Tickets eliminados: " + folioTicket.Length) : Json(false, "No existen los tickets: " + string.Join(", ", faltan));
            }, Json(false, Rechazo));
        }

        public string FW_EliminarTickets(string userName, string password, string rfc, string codigoSucursal)
        {
            return Atender(userName, password, () =>
            {
                string[] folios = DeLaSucursal(rfc, codigoSucursal).Select(t => Clave(t.Rfc, t.Sucursal, t.Folio)).ToArray();
                foreach (string folio in folios) Tickets.Remove(folio);
                return Json(true, "Tickets eliminados: " + folios.Length);
            }, Json(false, Rechazo));
        }

        public string FW_MarcarTicket(string userName, string password, string rfc, string codigoSucursal, string folioTicket, int estatus)
        {
            return FW_MarcarTicketsArreglo(userName, password, rfc, codigoSucursal, new[] { folioTicket }, estatus);
        }

        public string FW_MarcarTicketsArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets, int estatus)
        {
            return Atender(userName, password, () =>
            {
                var faltan = new List<string>();
                foreach (string folio in arregloTickets)
                {
                    Ticket t;
                    if (Tickets.TryGetValue(Clave(rfc, codigoSucursal, folio), out t)) t.Estatus = estatus; else faltan.Add(folio);
                }
                return faltan.Count == 0 ? Json(true, "Tickets marcados: " + arregloTickets.Length) : Json(false, "No existen los tickets: " + string.Join(", ", faltan));
            }, Json(false, Rechazo));
        }

        public string[] FW_ObtenerTicketsPorEstatus(string userName, string password, string rfc, string codigoSucursal, int estatus)
        {
            return Atender(userName, password, () => DeLaSucursal(rfc, codigoSucursal).Where(t => t.Estatus == estatus).Select(t => t.Folio).ToArray(), new[] { Rechazo });
        }

        public string[] FW_ObtenerTicketsConEstatus(string userName, string password, string rfc, string codigoSucursal)
        {
            return Atender(userName, password, () => DeLaSucursal(rfc, codigoSucursal).Select(t => t.Folio + "@" + t.Estatus).ToArray(), new[] { Rechazo });
        }

        public string[] FW_ObtenerTicketsConEstatusArreglo(string userName, string password, string rfc, string codigoSucursal, string[] arregloTickets)
        {
            return Atender(userName, password, () => DeLaSucursal(rfc, codigoSucursal).Where(t => arregloTickets.Contains(t.Folio)).Select(t => t.Folio + "@" + t.Estatus).ToArray(), new[] { Rechazo });
        }

        public string FW_ValidarFacturacionFolios(string userName, string password, string rfc, string codigoSucursal, string[] folioTickets)
        {
            return Atender(userName, password, () => DeLaSucursal(rfc, codigoSucursal).Count(t => t.Estatus == 3 && folioTickets.Contains(t.Folio)).ToString(), Rechazo);
        }

        public string FW_GuardarEmisor(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno)
        {
            return FW_GuardarEmisorV2(userName, password, rfc, userPSE, passPSE, fileCER, fileKEY, passSAT, folioInterno, null, null);
        }

        public string FW_GuardarEmisorV2(string userName, string password, string rfc, string userPSE, string passPSE, string fileCER, string fileKEY, string passSAT, string folioInterno, string concepto, string claveProd)
        {
            return Atender(userName, password, () =>
            {
                string error;
                bool valido;
                try
                {
                    string clave = Encoding.UTF8.GetString(new Utils().Decrypt(passSAT, true));
                    valido = new Utils().ValidateCertificate(fileCER, fileKEY, clave, true, out error);
                }
                catch (Exception e)
                {
                    valido = false;
                    error = e.Message;
                }
                if (!valido)
                    return Json(false, "El CSD del emisor no es válido: " + error);
                Emisores[rfc] = new[] { fileCER, fileKEY, passSAT, userPSE, passPSE, concepto, claveProd };
                return Json(true, "Emisor " + rfc + " guardado");
            }, Json(false, Rechazo));
        }

        public string FW_ObtenerSiguienteFolio(string userName, string password, string rfc)
        {
            return Atender(userName, password, () => SiguienteFolio(rfc, false), Rechazo);
        }

        private static string SiguienteFolio(string rfc, bool usar)
        {
            int folio;
            Folios.TryGetValue(rfc, out folio);
            folio++;
            if (usar) Folios[rfc] = folio;
            return "W" + folio.ToString("00000");
        }

        public string FW_AsignarZonaHoraria(string userName, string password, string rfc, string sucursal, string zonaHoraria)
        {
            return Atender(userName, password, () =>
            {
                if (string.IsNullOrEmpty(zonaHoraria))
                    return Json(false, "La zona horaria no es válida");
                ZonasHorarias[rfc + "|" + sucursal] = zonaHoraria;
                return Json(true, "Zona horaria de la sucursal " + sucursal + ": " + zonaHoraria);
            }, Json(false, Rechazo));
        }

        private static string DelTicketFacturado(string rfc, string sucursal, string folio, Func<Ticket, string> dato)
        {
            Ticket t;
            if (!Tickets.TryGetValue(Clave(rfc, sucursal, folio), out t))
                return "No existe el ticket " + folio;
            return t.Estatus == 3 ? dato(t) : "El ticket " + folio + " no está facturado";
        }

        public string FW_ObtenerXML(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
        {
            return Atender(userName, password, () => DelTicketFacturado(rfc, codigoSucursal, folioTicket, t => t.Xml), Rechazo);
        }

        public string FW_ObtenerMP(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
        {
            return Atender(userName, password, () => DelTicketFacturado(rfc, codigoSucursal, folioTicket, t => t.MetodoPago), Rechazo);
        }

        public string FW_ObtenerCO(string userName, string password, string rfc, string codigoSucursal, string folioTicket)
        {
            return Atender(userName, password, () => DelTicketFacturado(rfc, codigoSucursal, folioTicket, t => t.CadenaOriginal), Rechazo);
        }

        public string FW_QuitarVistaPrevia(string userName, string password, string rfc, string comprobanteID)
        {
            return Atender(userName, password, () => ServicioElectronicos.Prefacturas.Remove(comprobanteID ?? string.Empty)
                ? Json(true, "Prefactura " + comprobanteID + " eliminada") : Json(false, "No existe la prefactura " + comprobanteID), Json(false, Rechazo));
        }

        /// <summary>
        /// The web portal invoices a ticket for a customer: with the ticket's key, the ticket's
        /// pre-invoice gets the customer as receiver, the issuer's CSD seals it, and it is stamped
        /// under the issuer's next folio.
        /// </summary>
        public string FW_FacturarTicket(string userName, string password, string rfc, string folioTicket, string claveGeneracion, string rfcCliente, string nombreCliente, string usoCFDI)
        {
            return Atender(userName, password, () =>
            {
                Ticket t = Tickets.Values.FirstOrDefault(x => x.Rfc == rfc && x.Folio == folioTicket);
                if (t == null || t.Clave != claveGeneracion)
                    return Json(false, "El ticket " + folioTicket + " no existe o su clave no es válida");
                if (t.Estatus != 1)
                    return Json(false, "El ticket " + folioTicket + " no está por facturar");
                string[] emisor;
                Comprobante datos;
                if (!Emisores.TryGetValue(rfc, out emisor))
                    return Json(false, "El emisor " + rfc + " no ha registrado su CSD");
                if (!ServicioElectronicos.Prefacturas.TryGetValue(t.ComprobanteID, out datos))
                    return Json(false, "No existe la prefactura del ticket " + folioTicket);

                datos.ReceptorRfc = rfcCliente;
                datos.ReceptorNombre = nombreCliente;
                datos.UsoCFDI = usoCFDI;
                var llave = new PKCS8();
                llave.SetParams(new Utils().ProcessPassword(emisor[2], true, true), Convert.FromBase64String(emisor[1]));
                string cadena = datos.CadenaOriginal();
                string sello = Convert.ToBase64String(llave.DERPkcs8().SignData(Encoding.UTF8.GetBytes(cadena), CryptoConfig.MapNameToOID("SHA256")));
                ErrorResponse error;
                var timbrado = ServicioElectronicos.Emitir(datos, SiguienteFolio(rfc, true), sello, emisor[0], out error);
                if (timbrado == null)
                    return Json(false, error.ErrorID + " " + error.Mensaje);
                ServicioElectronicos.Prefacturas.Remove(t.ComprobanteID);
                t.Xml = timbrado.Factura.OuterXml;
                t.CadenaOriginal = cadena;
                t.MetodoPago = datos.MetodoPago;
                t.Estatus = 3;
                return Json(true, timbrado.UUID);
            }, Json(false, Rechazo));
        }
    }
}

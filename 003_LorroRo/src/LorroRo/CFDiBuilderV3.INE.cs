/*
 * Builds an electronic invoice request that carries the INE complement. It first obtains the
 * invoice body from GeneraFactura_PACIFIC using the "01" code. It then fills a version 1.1
 * ComplementoINE from the process, committee, accounting, entity and scope arguments, and appends
 * it to the invoice's complement list.
 */
namespace LorroRo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using LorroRo.Models;
    using LansaNix.Framework.CFDi.Business.Entity.Contract;


    /// <summary>
    /// Objeto para generar la factura electrónica V 3.2 del cliente.
    /// </summary>
    public partial class CFDiBuilderV3 : CFDiBuilder, ICFDiBuilderV3
    {
        /// <summary>
        /// Genera el comprobante con el complemento INE.
        /// </summary>
        private CFDiRequestV3 GeneraINE_PACIFIC(string strFacturaFolio, string strEmails, bool bDescuentoDesglosado, bool bImprimirNotasVenta, string tipoProceso, string tipoComite, int idContabilidad, string claveEntidad, string ambito,bool integrarImptos,bool desglozarIEPS)
        {
            CFDiRequestV3 strCuerpoCFDv3 = new CFDiRequestV3();

            //Obtenemos el encabezado del comprobante
            strCuerpoCFDv3 = GeneraFactura_PACIFIC(strFacturaFolio, "01", strEmails, false, bDescuentoDesglosado, "", "", bImprimirNotasVenta, integrarImptos,desglozarIEPS);

            //Obtenemos parámetros generales
            ParametrosGenerales pg = this.Repository.GetEmpresaParametrosGenerales();

            Repository repositoryCfdi = new Repository(this._connectionStringDSN, this._connectionStringAsistencia);

            //Complemento                      
            ComplementoINE complementoINE = new ComplementoINE();
            complementoINE.Version = "1.1";
            complementoINE.TipoProceso = tipoProceso;
            complementoINE.TipoComite = tipoComite;
            // The Specified flags decide whether XmlSerializer writes the optional attribute. An
            // empty tipoComite leaves TipoComite out, and a null tipoComite throws here.
            complementoINE.TipoComiteSpecified = tipoComite.Equals(string.Empty) ? false : true;

            complementoINE.IdContabilidad = idContabilidad;
            // When idContabilidad is 0, the root attribute is omitted, but the nested entity
            // accounting below still receives IdContabilidad 0.
            complementoINE.IdContabilidadSpecified = idContabilidad.Equals(0) ? false : true;

            List<INEEntidad> entidaes = new List<INEEntidad>();

            //Contabilidades
            INEEntidadContabilidad entidadContabilidad = new INEEntidadContabilidad { IdContabilidad = idContabilidad };
            List<INEEntidadContabilidad> entidadesContabilidad = new List<INEEntidadContabilidad>();
            entidadesContabilidad.Add(entidadContabilidad);

            // Null becomes empty and surrounding spaces are trimmed, so the Equals checks below
            // cannot throw. For example, "  Local " becomes "Local".
            ambito = ambito == null ? string.Empty : ambito.Trim();


            // Exactly one entity is built, and it holds exactly one accounting entry.
            entidaes.Add(new INEEntidad
            {
                ClaveEntidad = claveEntidad,
                Ambito = !ambito.Equals(string.Empty) ? ambito : string.Empty,
                AmbitoSpecified = ambito.Equals(string.Empty) ? false : true,
                Contabilidad = entidadesContabilidad.ToArray()
            });
            complementoINE.Entidad = entidaes.ToArray();

            var complemento = new Complemento();
            // A Complemento is created only when the invoice has none, so any complements that
            // GeneraFactura_PACIFIC already added are kept and INE is appended after them.
            if (strCuerpoCFDv3.Complemento == null)
                strCuerpoCFDv3.Complemento = complemento;

            strCuerpoCFDv3.Complemento.Complementos.Add(complementoINE);
            return strCuerpoCFDv3;

        }




    }
}

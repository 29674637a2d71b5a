-- Sample data the examples and tests run on: one company with its general parameters and a test
-- CSD (the certificate and encrypted key of tests/CFDi.Tests/data, key password 12345678a stored
-- encrypted as the code stores it), its principal branch, regime, currency, taxes, customers and
-- sales. The stamping service user is the stand-in's (stubs/ServiciosElectronicos/App.config).

INSERT INTO tblParametrosGenerales (COD_SUCU, FE_FOLIONUM, FE_DESCUND, FE_RUTAXML, FE_USUARIO, FE_CONTRASENA, FE_CERTIFICADO, FE_LLAVE,
  FE_LLAVEPWD, FE_CANCELASAT, FE_ZONAHORA, FE_VENCERT, FE_VERSION) VALUES
  ('01', 0, 0, '/tmp/cfdi/xml', 'PRUEBA', 'UHJ1ZWJhMjAyNA==', 'MIIDWTCCAkGgAwIBAgIUMzAwMDEwMDAwMDA0MDAwMDI0MzQwDQYJKoZIhvcNAQELBQAwPDEjMCEGA1UEAwwaRU1QUkVTQSBERSBQUlVFQkEgU0EgREUgQ1YxFTATBgNVBC0MDEFBQTAxMDEwMUFBQTAeFw0yNjEyMTMyMjA1NThaFw0zNjEyMTAyMjA1NThaMDwxIzAhBgNVBAMMGkVNUFJFU0EgREUgUFJVRUJBIFNBIERFIENWMRUwEwYDVQQtDAxBQUEwMTAxMDFBQUEwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQC53W3DjeUWn1kbudTrok2To/iUncrxlIqp4B5DPq0jtIgLOovCJK5c1fpmH1xhLZ+fJHy12CrPko7fark/ccuJVWvcjOkMU/y9dFGgsrHbBcDhLty2pO9gLpRcupUNCH9nuzyfmsuC8uHPMor5B3Sz6r2CUJVCAUbs2jMyiYRxlv8OeB332+RH6+DMBt61o8+XCVH/zGRGATNHzHFqrb2Q6lNHz55gZqh0VimhBrqEudQ9voVuKnriRdlP6FeXMOu0rTKm0gXVYr8/ha6TxF46OfxP1n+nWA6lg3TAoHVMM/FF2luDuNzA0KDLYroglhis6KvVQT7gwuP+aKfQfpHDAgMBAAGjUzBRMB0GA1UdDgQWBBTXNdJlNZDEh+JmZJ/1ssOOwK1Z2jAfBgNVHSMEGDAWgBTXNdJlNZDEh+JmZJ/1ssOOwK1Z2jAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4IBAQB6etkZpbdPEvXwVledVVVX32mpZOAGhmJQcpsdWVi9oYUR9l1Ee78lX+kWnZOlCb12WNNaXzZ9X8kCHKHlWjEPBnRMV8Zolm3T2eQHArj4i4p0UR8u7JZVVMHGQ5mg+9JZOkgEziF5LEpoQHqDvCvFdjVlI9vXqLpBIIM9Cyl1fxX2ebp2tusrc0eP8THgzVkmYGmCvOxJIduyd4l58LrKmB361FctJv1cvG1DH+FbGxXah2bWK66PTQvaTYy0A+uiMAuI28LeDjH2QuAJv8wFwR3vu5UGjawiAT6PkrkRmYUx5OekJK9Aai4EZSEaLNf08QmJKCt0ycbQpWMw2Wex', 'MIIFDjBABgkqhkiG9w0BBQ0wMzAbBgkqhkiG9w0BBQwwDgQIgqQnP46mPowCAggAMBQGCCqGSIb3DQMHBAjG49Qp+yAOUQSCBMgQoSEBwMQP82yO65yOCc4tsXvnoygElLRDTSGkqB8AkeKHBtbqwK3gLGB4biWtANp6Z2Vfv1N3dFnjDkMmXl70BR1yLJ3Ixl9K0igO0sqdN/umaP8l3BPGMZU0614b4F32MjcNkTIHEZtpVxbBq7yJIOp0mPhLxO+5y6LurHtOckN5AolUGbUHkXfakz0TZFEegPLQVGzBz3W9FZkDt0CCpdjymdeQsOUx8E7p+1P9WbAC5UZ536ogQnRiUwLBtEoDssMKxxM0sX1smtRVCEv9IpOfoQX8w1jKKvsBwCdGOQ/+kITK8jvEJRZoTjKLeqexC59HTT9L89sxTQ1GbVN6/oXng7ODAHExakVeY0LXMMDmGe/ypne0eP2zBUCTMBHETiv1wgD5DDgPiBL0M2JG7EhgcgIROgoNj/NagTOxEAQglescd+uMAlsmsyu1GRu7hbeBRIC43BT6mkY0TkX+4YWtN6w6f+OmHs9Qer6Bi0dI8Hy1fsnfk2ixDxxbA+3GD75Hl/QKtx+Vqm8S1/qIiY5UnPeOttnGhmKWggDYvsJTUiyXGK6Xxm6VgJ9vYzFTFaJ0F/uBFqiVGXeZPxrwz54RckssFOUz2XBlwmqaYShazJEQ4fMmHQsrfpCN3RQMze5TRkGF1cTQmYW/hVmMrBgwfXOQvRTdpw5ckhB5Rt+FmUhzRUNaac45yDskQ8O7UvE7laF03WlHWV06cS25/MUIxIW1tMKQE4zGndRLBOi1HibKvMwqtclCUhREzcbkZqaWdq4nK3a5b4GsdmbB6AkVpHS1j69Sv4XB4h8ydF8W2FOK1jHsMZ5qMthnwAX3vJDbTquv3VkLcaIOT6aCrOgxaj0elvUjANdaa6Q1HR7Rf+lgYkTaOC4pWSYsrtKMRXXczelCMoN+A7sB6a+X0Or4e0X7pechLByxAtPBNV9zEYTf1iGsPoXgpjbKQ8OroeyZeljRc2Ti0wf/AKzjBQAncINNSqHqA6BQTpoqquUWb4bZQ6JYdSI+y+4pggQwcu63jk/gofXv9HJY9N/6qVmhvxD9MpWy6y61fvsz0+9z2biM8nvN27HDZdOw2XUocx7sbe5I+hsPin/5YbKeoYKU3hy6c/uMoLJNCQWdoD+NLGHuBhNfDiNDA5z7DObFXZUW7aPtz7K23gML6EIwhtxerxsYxj+DvODVuimZo60cx5Uex+22Hf8D6sQ6LDIyFtmmH44Hlso4VDoQBzOs4whR+5nnTDJxgaF0bauOUveLgK6M4JvHVWHWY0inRP4iYyxYuOVKoxBcJbCdcLPOEuK5De1lNGRVn+zBW7XICmwdEqf7xkuSBaacOFGcdEPTvZHziBm7FfutEopsBAcH9/WpbsvRr6TaPVvIAigwwEw2VUgL5i7/q/vlGK9HVq0iLPjz4amGtC7/IhdzQAp7yyNyWjyd/pdUsEYfYs0FS81bODZnJBmXq8y2Yfv1jbUmgl0jx9z+ossDCsuuIHF41mY2xw2wDq5esy7K2pMh0e/fYRSWzpGhcsS08BDo1QM1v6U8iDu22rAKPao/pK+6mBQSgZPu97P9YQvRJjWB0+spzckVNXIub4xBLHpj29fczG3ZPVq2kLUKZL4AmBciSr9mxSXIBEo=',
   'Ne5Jtaasq6hR3pPhwyGLPg==', 1, 'UTC(-06:00) - Guadalajara, Ciudad de México, Monterrey', '2036-12-10', 33);

INSERT INTO tblPais VALUES (1, 'MEXICO', 'MEX');
INSERT INTO tblEstado VALUES (19, 'NUEVO LEON');
INSERT INTO tblCiudad VALUES (1, 'MONTERREY', 'MONTERREY');
INSERT INTO tblExpedicion VALUES (1, 'MONTERREY, NUEVO LEON');
INSERT INTO tblEmpresa (COD_EMPRESA, NOM_EMP, RFC1_EMP, DIR1_EMP, EXT_EMP, INT_EMP, COL_EMP, CP_EMP, COD_CD, COD_EDO, COD_PAIS, EXPEDICION,
  RUTA_RECIBOS, REGISTRO_PATRONAL, CURP) VALUES
  (1, 'EMPRESA DE PRUEBA SA DE CV', 'AAA010101AAA', 'AV. CONSTITUCION', '100', '', 'CENTRO', '64000', 1, 19, 1, 1, '/tmp/cfdi/recibos', 'B5510768108', '');
INSERT INTO tblLugarExpedicion VALUES (1, 'AV. CONSTITUCION', '100', '', 'CENTRO', '64000', 1, 19, 1);
INSERT INTO tblSucursales VALUES ('01', 'MATRIZ', 1);
INSERT INTO tblRegimenEmpresa VALUES (1, 'GENERAL DE LEY PERSONAS MORALES', '601', 1);
INSERT INTO tblMonedas VALUES (1, 'PESOS', 'MXN', 1);
INSERT INTO tblTipoImpuesto VALUES (1, 'IVA'), (2, 'IEPS'), (3, 'LOCAL');
INSERT INTO tblImpuestos VALUES (0, 'SIN IMPUESTO', 0, 1, '002', 0, 0, 0), (2, 'IVA 16%', 16, 1, '002', 0, 0, 1), (3, 'IEPS 8%', 8, 2, '003', 0, 0, 1);
INSERT INTO tblServiciosElec VALUES ('PRUEBA', 'UHJ1ZWJhMjAyNA==', 0);

INSERT INTO tblCatClientes (COD_CLI, NOM_CLI, RFC_CLI, CALL_NUM, NUM_EXT, NUM_INT, COL_CLI, COP_CLI, COD_CID, COD_EST, COD_PAIS, RIF_CFDI, COD_STS, FEC_ING) VALUES
  ('PUBLIC', 'PUBLICO EN GENERAL', 'XAXX010101000', 'CONOCIDO', 'SN', '', 'CENTRO', '64000', 1, 19, 1, '616', 1, '2020-01-01'),
  ('C001', 'COMERCIAL DEL NORTE SA DE CV', 'CNO100101AB1', 'AV. JUAREZ', '200', '3', 'OBISPADO', '64060', 1, 19, 1, '601', 1, '2020-01-01'),
  ('C002', 'CLIENTE SIN RFC', '', 'HIDALGO', '10', '', 'CENTRO', '64000', 1, 19, 1, '616', 1, '2020-01-01'),
  ('C003', 'EMPRESA DE PRUEBA SA DE CV', 'AAA010101AAA', 'AV. CONSTITUCION', '100', '', 'CENTRO', '64000', 1, 19, 1, '601', 1, '2020-01-01');

INSERT INTO tblCatUnidades VALUES ('PZA', 'PIEZA', 'H87'), ('SRV', 'SERVICIO', 'E48');
INSERT INTO tblCatArticulos VALUES ('A001', 'TORNILLO HEXAGONAL 1/4', 'TORNILLO', '31161500', 'H87'), ('A002', 'SERVICIO DE INSTALACION', 'INSTALACION', '72101500', 'E48');
INSERT INTO tblUndCosPreArt VALUES ('A001', 'PZA', 1, '7501000000011'), ('A002', 'SRV', 1, '');
INSERT INTO tblFormasPago VALUES ('EF', 'EFECTIVO', '01', 'PUE', 1, ''), ('TC', 'TARJETA DE CREDITO', '04', 'PUE', 2, '');
INSERT INTO tblConceptos VALUES ('FACT', 'FACTURA', 0, 0, 'VCLI'), ('ACLI', 'ABONO DE CLIENTE', 1, 0, 'ACLI'), ('ANTI', 'ANTICIPO', 2, 0, 'ACLI'), ('CCLI', 'CARGO A CLIENTE', 0, 0, 'CCLI'),
  ('TRAS', 'TRASLADO DE MERCANCIA ENTRE SUCURSALES', 0, 0, 'TRAS');

-- Sales, each note invoiced alone: FA00001 (for v3) and FA00003 (for v2) for a customer with RFC, FA00002 for the
-- customer without one, FA00004 (over 1,000: its cancellation needs the receiver's acceptance) for the company itself,
-- so that the company also receives the cancellation request.
INSERT INTO tblGralVentas (REF_DOC, FEC_DOC, FEC_REG, HORA_REG, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC) VALUES
  ('NV0001', CURDATE(), CURDATE(), '10:00:00', 'C001', 100, 16, 116, 3),
  ('NV0002', CURDATE(), CURDATE(), '11:00:00', 'C002', 500, 80, 580, 3),
  ('NV0003', CURDATE(), CURDATE(), '11:30:00', 'C001', 200, 32, 232, 3),
  ('NV0004', CURDATE(), CURDATE(), '11:45:00', 'C003', 2000, 320, 2320, 3);
INSERT INTO tblRenVentas (REF_DOC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC) VALUES
  ('NV0001', 1, 'A001', 'PZA', 10, 10, 16, 16, 2, 100),
  ('NV0002', 1, 'A002', 'SRV', 1, 500, 16, 80, 2, 500),
  ('NV0003', 1, 'A001', 'PZA', 20, 10, 16, 32, 2, 200),
  ('NV0004', 1, 'A002', 'SRV', 4, 500, 16, 320, 2, 2000);
INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA) VALUES ('NV0001', 'EF', 116), ('NV0002', 'TC', 580), ('NV0003', 'EF', 232), ('NV0004', 'TC', 2320);
INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, COD_CLI, COD_CON, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC, FOL_GRL, NOTA, COD_USU, COD_SUCU, COD_EMPRESA,
  FEC_VENC, HORA_FAC, SAT_MPAGO, USO_CFDI, CONF_CFDI, SUSTIT_FACT) VALUES
  ('FA00001', CURDATE(), 'C001', 'FACT', 100, 16, 116, 1, '', '', 'SIST', '01', 1, CURDATE(), '12:00:00', 'PUE', 'G01', '', ''),
  ('FA00002', CURDATE(), 'C002', 'FACT', 500, 80, 580, 1, '', '', 'SIST', '01', 1, CURDATE(), '12:30:00', 'PUE', 'G03', '', ''),
  ('FA00003', CURDATE(), 'C001', 'FACT', 200, 32, 232, 1, '', '', 'SIST', '01', 1, CURDATE(), '13:00:00', 'PUE', 'G01', '', ''),
  ('FA00004', CURDATE(), 'C003', 'FACT', 2000, 320, 2320, 1, '', '', 'SIST', '01', 1, CURDATE(), '13:30:00', 'PUE', 'G03', '', '');
INSERT INTO tblFacturasRen (FOLIO_FAC, COD1_ART, CAN_ART, PCIO_VEN, COD_UND, IMP1_ART, IMP1_REG, COD1_IMP, NUM_MOV, IMP_SINDESC, PCIO_UNI, UND_CFDI, FOLIO_NV, CVEART_CFDI) VALUES
  ('FA00001', 'A001', 10, 10, 'PZA', 16, 16, 2, 1, 100, 10, 'H87', 'NV0001', '31161500'),
  ('FA00002', 'A002', 1, 500, 'SRV', 16, 80, 2, 1, 500, 500, 'E48', 'NV0002', '72101500'),
  ('FA00003', 'A001', 20, 10, 'PZA', 16, 32, 2, 1, 200, 10, 'H87', 'NV0003', '31161500'),
  ('FA00004', 'A002', 4, 500, 'SRV', 16, 320, 2, 1, 2000, 500, 'E48', 'NV0004', '72101500');
INSERT INTO tblNotasPorFactura VALUES ('NV0001', 'FA00001', 116), ('NV0002', 'FA00002', 580), ('NV0003', 'FA00003', 232), ('NV0004', 'FA00004', 2320);

-- A transfer of goods between branches (document type 9), issued to the company itself.
INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, COD_CLI, COD_CON, CON_GRL, FEC_DOC, HORA_DOC, IMP_DOC, IVA_DOC, POR_IMP, NOTA, CONF_CFDI) VALUES
  ('TR00001', 'TR00001', 'C003', 'TRAS', 'TRAS', CURDATE(), '14:00:00', 0, 0, 0, 'TRASLADO A SUCURSAL NORTE', '');

-- Payroll: employee E001, period 202601 (weekly, ordinary), with salary, ISR and IMSS deductions and an
-- employment subsidy; the receipt header waits in tblRecibosEnc.
INSERT INTO tblRHDomicilios VALUES (1, 'CALLE MORELOS', '45', '', 'CENTRO', '64000', 'MONTERREY', 'MONTERREY', 'NUEVO LEON', 'MEXICO');
INSERT INTO tblRHPersonas VALUES ('E001', 'JUAN PEREZ LOPEZ', 'PELJ800101AB1', 1);
INSERT INTO tblRHDepartamentos VALUES (1, 'VENTAS');
INSERT INTO tblRHPuestos VALUES (1, 'VENDEDOR', '1');
INSERT INTO tblBancos VALUES (2, 'BANAMEX');
INSERT INTO tblTipoContrato VALUES (1, 'TIEMPO INDETERMINADO');
INSERT INTO tblTipoJornada VALUES (1, 'DIURNA');
INSERT INTO tblPeriodicidadPago VALUES (2, 'SEMANAL');
INSERT INTO tblRHEmpleados VALUES ('E001', 'PELJ800101HNLRPN09', 2, '12345678901', '002180012345678901', 2, '2020-01-06', 312, 350, 365.8,
  1, 1, 2, 1, 1);
INSERT INTO tblPeriodos VALUES (202601, '2026-01-09', '2026-01-03', '2026-01-09', 7, 'O');
INSERT INTO tblRHTipoIncidencias VALUES (1, 1, 'SUELDO'), (10, 2, 'ISR'), (11, 1, 'SEGURIDAD SOCIAL'), (20, 2, 'SUBSIDIO PARA EL EMPLEO');
INSERT INTO tblIncidencias (ID, PERSONA, PERIODO, TIPO, IMPORTE, IMPORTE_EXENTO) VALUES
  (1, 'E001', 202601, 'P', 2450, 0), (10, 'E001', 202601, 'D', 180.5, 0), (11, 'E001', 202601, 'D', 61.25, 0), (20, 'E001', 202601, 'O', 0, 0);
INSERT INTO tblRecibosEnc (ID_PERSONA, ID_PERIODO) VALUES ('E001', 202601);

-- Payments: FA00005 invoices NV0005 on credit (PPD); AB00001 is the customer's first payment of 580 on it.
INSERT INTO tblGralVentas (REF_DOC, FEC_DOC, FEC_REG, HORA_REG, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC, CREDITO, IMPORTE_CRED, SAL_DOC) VALUES
  ('NV0005', CURDATE(), CURDATE(), '09:00:00', 'C001', 1000, 160, 1160, 3, 1, 1160, 580),
  ('NV0006', CURDATE(), CURDATE(), '09:30:00', 'C001', 1000, 160, 1160, 3, 0, 0, 0);
INSERT INTO tblRenVentas (REF_DOC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC) VALUES
  ('NV0005', 1, 'A002', 'SRV', 2, 500, 16, 160, 2, 1000), ('NV0006', 1, 'A002', 'SRV', 2, 500, 16, 160, 2, 1000);
INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, COD_CLI, COD_CON, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC, FOL_GRL, NOTA, COD_USU, COD_SUCU, COD_EMPRESA,
  FEC_VENC, HORA_FAC, SAT_MPAGO, USO_CFDI, CONF_CFDI, SUSTIT_FACT, CREDITO, IMPORTE_CRED) VALUES
  ('FA00005', CURDATE(), 'C001', 'FACT', 1000, 160, 1160, 1, '', '', 'SIST', '01', 1, CURDATE() + INTERVAL 30 DAY, '09:10:00', 'PPD', 'G03', '', '', 1, 1160),
  ('FA00006', CURDATE(), 'C001', 'FACT', 1000, 160, 1160, 1, '', '', 'SIST', '01', 1, CURDATE(), '09:40:00', 'PUE', 'G03', '', '', 0, 0);
INSERT INTO tblFacturasRen (FOLIO_FAC, COD1_ART, CAN_ART, PCIO_VEN, COD_UND, IMP1_ART, IMP1_REG, COD1_IMP, NUM_MOV, IMP_SINDESC, PCIO_UNI, UND_CFDI, FOLIO_NV, CVEART_CFDI) VALUES
  ('FA00005', 'A002', 2, 500, 'SRV', 16, 160, 2, 1, 1000, 500, 'E48', 'NV0005', '72101500'),
  ('FA00006', 'A002', 2, 500, 'SRV', 16, 160, 2, 1, 1000, 500, 'E48', 'NV0006', '72101500');
INSERT INTO tblNotasPorFactura VALUES ('NV0005', 'FA00005', 1160), ('NV0006', 'FA00006', 1160);
INSERT INTO tblEncCargosAbonos (FOL_DOC, FOL_GRL, COD_CLI, COD_CON, CON_GRL, CON_CEP, FEC_DOC, HORA_DOC, IMP_DOC, IVA_DOC, POR_IMP, SAL_DOC, NOTA, CONF_CFDI) VALUES
  ('AB00001', 'AB00001', 'C001', 'ACLI', 'ACLI', 'ACLI', CURDATE(), '15:00:00', 580, 80, 16, 0, 'PAGO 1 DE 2', ''),
-- Advances: AN00001 is an advance of 580 paid in cash, applied to NV0006 (invoiced in FA00006).
  ('AN00001', 'AN00001', 'C001', 'ANTI', 'ACLI', 'ANTI', CURDATE(), '08:00:00', 580, 80, 16, 0, 'ANTICIPO', '');
INSERT INTO tblRenCargosAbonos (FOL_DOC, FOL_GRL, FOL_REF, IMP_DOC, TOT_DOC, SAL_DOC, CON_GRL, CON_CEP, COD_CON, COD_STS) VALUES
  ('AB00001', 'AB00001', 'NV0005', 580, 1160, 580, 'ACLI', 'ACLI', 'ACLI', 1),
  ('AN00001', 'AN00001', 'NV0006', 580, 1160, 580, 'ACLI', 'ANTI', 'ANTI', 1);
INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA, COD_MON, REF_PAG) VALUES ('AB00001', 'TC', 580, 1, 'OP-0001'), ('AN00001', 'EF', 580, 1, ''), ('NV0006', 'EF', 580, 1, '');

-- A global invoice FG00001 to the general public for two tickets, NV0007 and NV0008.
INSERT INTO tblCatUnidades VALUES ('ACT', 'ACTIVIDAD', 'ACT');
INSERT INTO tblCatArticulos VALUES ('PS_CFDI33_GLOBAL_SAT', 'VENTA', 'VENTA', '01010101', 'ACT');
INSERT INTO tblGralVentas (REF_DOC, FEC_DOC, FEC_REG, HORA_REG, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC) VALUES
  ('NV0007', CURDATE(), CURDATE(), '16:00:00', 'PUBLIC', 100, 16, 116, 3), ('NV0008', CURDATE(), CURDATE(), '16:30:00', 'PUBLIC', 200, 32, 232, 3);
INSERT INTO tblRenVentas (REF_DOC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC) VALUES
  ('NV0007', 1, 'A001', 'PZA', 10, 10, 16, 16, 2, 100), ('NV0008', 1, 'A001', 'PZA', 20, 10, 16, 32, 2, 200);
INSERT INTO tblFacturasEnc (FOLIO_FAC, FEC_FAC, COD_CLI, COD_CON, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC, FOL_GRL, NOTA, COD_USU, COD_SUCU, COD_EMPRESA,
  FEC_VENC, HORA_FAC, SAT_MPAGO, USO_CFDI, CONF_CFDI, SUSTIT_FACT) VALUES
  ('FG00001', CURDATE(), 'PUBLIC', 'FACT', 300, 48, 348, 1, '', '', 'SIST', '01', 1, CURDATE(), '23:00:00', 'PUE', 'S01', '', '');
INSERT INTO tblFacturasRen (FOLIO_FAC, COD1_ART, CAN_ART, PCIO_VEN, COD_UND, IMP1_ART, IMP1_REG, COD1_IMP, NUM_MOV, IMP_SINDESC, PCIO_UNI, UND_CFDI, FOLIO_NV, CVEART_CFDI) VALUES
  ('FG00001', 'PS_CFDI33_GLOBAL_SAT', 1, 100, 'ACT', 16, 16, 2, 1, 100, 100, 'ACT', 'NV0007', '01010101'),
  ('FG00001', 'PS_CFDI33_GLOBAL_SAT', 1, 200, 'ACT', 16, 32, 2, 2, 200, 200, 'ACT', 'NV0008', '01010101');
INSERT INTO tblNotasPorFactura VALUES ('NV0007', 'FG00001', 116), ('NV0008', 'FG00001', 232);
INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA, COD_MON) VALUES ('NV0007', 'EF', 116, 1), ('NV0008', 'EF', 232, 1);

-- Transfer TR00002 (CFDi 4.0 with Carta Porte): 100 screws from the warehouse movement TR00002, truck CAM01,
-- operator PEMO800101AB2. TR00003 names a truck that is not registered.
INSERT INTO tblCamiones VALUES ('CAM01', 'TPAF01', '0123456789', 'C2', 'NLE1234', '2020');
INSERT INTO tblOperadores VALUES ('PEMO800101AB2', 'PT01', 'CALLE CINCO', '12', '', 'CENTRO', 'MONTERREY', 'MONTERREY', 'NLE', '64000', 'MEX');
INSERT INTO tblGralAlmacen VALUES ('TR00002', 'TR00002'), ('TR00003', 'TR00003');
INSERT INTO tblRenAlmacen VALUES ('TR00002', 'A001', 'PZA', 100), ('TR00003', 'A001', 'PZA', 5);
INSERT INTO tblTraslados VALUES
  ('TR00002', 'AL', 'CAM01', 230.5, 12.5, 'KGM',
   '<Ubicaciones><Origen IdOrigen="OR000001" RFCRemitente="AAA010101AAA" NombreRemitente="EMPRESA DE PRUEBA SA DE CV" FechaHoraSalida="2026-12-14T08:00:00"><Domicilio Calle="AV. CONSTITUCION" NumeroExterior="100" NumeroInterior="" Colonia="0001" DescColonia="CENTRO" Localidad="07" DescLocalidad="MONTERREY" Municipio="039" DescMunicipio="MONTERREY" Estado="NLE" DescEstado="NUEVO LEON" CodigoPostal="64000" /></Origen></Ubicaciones>',
   '<Ubicaciones><Destino IdDestino="DE000001" RFCDestinatario="AAA010101AAA" NombreDestinatario="EMPRESA DE PRUEBA SA DE CV" FechaHoraProgllegada="2026-12-14T12:00:00"><Domicilio Calle="BLVD. DIAZ ORDAZ" NumeroExterior="500" NumeroInterior="" Colonia="0102" DescColonia="SANTA MARIA" Localidad="04" DescLocalidad="SALTILLO" Municipio="030" DescMunicipio="SALTILLO" Estado="COA" DescEstado="COAHUILA" CodigoPostal="25000" /></Destino></Ubicaciones>',
   '<Mercancías><Mercancia BienesTransp="31161500" Descripcion="TORNILLO HEXAGONAL 1/4" Cantidad="100" ClaveUnidad="H87" Unidad="PZA" PesoEnKg="12.5" Pedimento="" /></Mercancías>',
   '<Seguros><Seguros AseguraRespCivil="SEGUROS DEL NORTE SA" PolizaRespCivil="RC-2026-0001" AseguraMedAmbiente="" PolizaMedAmbiente="" AseguraCarga="" PolizaCarga="" /></Seguros>',
   '<FiguraTransporte><TiposFigura TipoFigura="01" RFCFigura="PEMO800101AB2" NumLicencia="LIC-123456" NombreFigura="PEDRO MORALES" ResidenciaFiscalFigura="" /></FiguraTransporte>'),
  ('TR00003', 'AL', 'CAM99', 10, 0.6, 'KGM',
   '<Ubicaciones><Origen IdOrigen="OR000001" RFCRemitente="AAA010101AAA" NombreRemitente="EMPRESA DE PRUEBA SA DE CV" FechaHoraSalida="2026-12-14T08:00:00"><Domicilio Calle="AV. CONSTITUCION" NumeroExterior="100" NumeroInterior="" Colonia="0001" DescColonia="CENTRO" Localidad="07" DescLocalidad="MONTERREY" Municipio="039" DescMunicipio="MONTERREY" Estado="NLE" DescEstado="NUEVO LEON" CodigoPostal="64000" /></Origen></Ubicaciones>',
   '<Ubicaciones><Destino IdDestino="DE000001" RFCDestinatario="AAA010101AAA" NombreDestinatario="EMPRESA DE PRUEBA SA DE CV" FechaHoraProgllegada="2026-12-14T12:00:00"><Domicilio Calle="BLVD. DIAZ ORDAZ" NumeroExterior="500" NumeroInterior="" Colonia="0102" DescColonia="SANTA MARIA" Localidad="04" DescLocalidad="SALTILLO" Municipio="030" DescMunicipio="SALTILLO" Estado="COA" DescEstado="COAHUILA" CodigoPostal="25000" /></Destino></Ubicaciones>',
   '<Mercancías><Mercancia BienesTransp="31161500" Descripcion="TORNILLO HEXAGONAL 1/4" Cantidad="5" ClaveUnidad="H87" Unidad="PZA" PesoEnKg="0.6" Pedimento="" /></Mercancías>',
   '<Seguros><Seguros AseguraRespCivil="SEGUROS DEL NORTE SA" PolizaRespCivil="RC-2026-0001" AseguraMedAmbiente="" PolizaMedAmbiente="" AseguraCarga="" PolizaCarga="" /></Seguros>',
   '<FiguraTransporte><TiposFigura TipoFigura="01" RFCFigura="PEMO800101AB2" NumLicencia="LIC-123456" NombreFigura="PEDRO MORALES" ResidenciaFiscalFigura="" /></FiguraTransporte>');

-- Web invoicing: tickets NV0101 and NV0102, paid and open (STS_DOC 2), not yet uploaded (FACTWEB_STS 0). NV0103 waits in
-- the web-invoicing log to be saved (TIPO_OPE 1), as does the issuer's data (TIPO_OPE 5).
INSERT INTO tblGralVentas (REF_DOC, FEC_DOC, FEC_REG, HORA_REG, COD_CLI, SUB_DOC, IVA_DOC, TOT_DOC, STS_DOC, FACTWEB_STS) VALUES
  ('NV0101', CURDATE(), CURDATE(), '12:00:00', 'PUBLIC', 100, 16, 116, 2, 0), ('NV0102', CURDATE(), CURDATE(), '12:30:00', 'PUBLIC', 500, 80, 580, 2, 0),
  ('NV0103', CURDATE(), CURDATE(), '13:00:00', 'PUBLIC', 200, 32, 232, 2, 1);
INSERT INTO tblRenVentas (REF_DOC, NUM_MOV, COD1_ART, COD_UND, CAN_ART, PCIO_VEN, IMP1_ART, IMP1_REG, COD1_IMP, IMP_SINDESC) VALUES
  ('NV0101', 1, 'A001', 'PZA', 10, 10, 16, 16, 2, 100), ('NV0102', 1, 'A002', 'SRV', 1, 500, 16, 80, 2, 500), ('NV0103', 1, 'A001', 'PZA', 20, 10, 16, 32, 2, 200);
INSERT INTO tblAuxCaja (REF_DOC, COD_FRP, IMP_MBA, COD_MON) VALUES ('NV0101', 'EF', 116, 1), ('NV0102', 'TC', 580, 1), ('NV0103', 'EF', 232, 1);
INSERT INTO tblBitacoraFactWeb VALUES ('NV0103', 1, 'NV0103', CURDATE() + INTERVAL 13 HOUR, 'SIST', 1, '01', 0), ('', 5, '', CURDATE() + INTERVAL 14 HOUR, 'SIST', 1, '01', 0);

-- SAT catalog c_RegistroISTMO (Carta Porte 3.0): the development poles of the Interoceanic Corridor of the Isthmus of Tehuantepec.
INSERT INTO tblCatRegistroISTMO VALUES ('01', 'Coatzacoalcos I'), ('02', 'Coatzacoalcos II'), ('03', 'Texistepec'), ('04', 'San Juan Evangelista'),
  ('05', 'Salina Cruz'), ('06', 'San Blas Atempa');

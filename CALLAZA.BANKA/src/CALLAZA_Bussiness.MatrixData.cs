using System;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;

using CALLAZA.Base;
using SAPbouiCOM;
using DataTable = System.Data.DataTable;

namespace CALLAZA.BANKA
{
    /// <summary>
    /// A partir de DLL CALLAZA_Base
    /// Procesos de negocio+++
    /// </summary>
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        #region +++ Funciones propias del Addon +++

        /// <summary>
        /// Rellena el contenido de un datatable con el contenido de un matrix
        /// </summary>
		/// <param include="param callaza_a_sboForm" file="Bussiness_Explicit.cs" path="Doc/CALLAZA_F_DT_FrmMtx/Param" />
		/// <param include="param callaza_a_sboMatrix" file="Bussiness_Explicit.cs" path="Doc/CALLAZA_F_DT_FrmMtx/Param" />
		/// <param include="param callaza_a_dtData" file="Bussiness_Explicit.cs" path="Doc/CALLAZA_F_DT_FrmMtx/Param" />
        /// <param name="a_bNumerate">True para numerar la columna # duplicados, False para no hacerlo</param>
        public void CALLAZA_m_FillMatrixFromDataTable(Form callaza_a_sboForm, ref Matrix callaza_a_sboMatrix, ref DataTable callaza_a_dtData, bool a_bNumerate)
        {
        
            // Declared before the try so the finally block can release whichever COM objects were
            // obtained.
            Columns callaza_l_sboMatrixColumns = null;
            UserDataSources callaza_l_sboDataSources = null;
            UserDataSource callaza_l_sboDataSource = null;

            ArrayList callaza_l_alMcolumns = new ArrayList();
            ArrayList callaza_l_alDatasourcefields = new ArrayList();
            ArrayList callaza_l_alDatasources = new ArrayList();

            try
            {
                //Pasar el cultureInfo a EN-US
                CALLAZA_p_AddOn.CALLAZA_m_SetCultureInfoUS();

                //Borrar el matrix completo su contenido
                callaza_a_sboMatrix.Clear();

                //Si el datatable contiene algún tipo de dato
                if (callaza_a_dtData != null && callaza_a_dtData.Rows.Count > 0)
                {
                    //Redimensionar el tamaño del matrix
                    callaza_a_sboMatrix.AddRow(callaza_a_dtData.Rows.Count, -1);

                    //Input the items in the matrix
                    callaza_l_sboDataSources = callaza_a_sboForm.DataSources.UserDataSources;
                    callaza_l_sboMatrixColumns = callaza_a_sboMatrix.Columns;

                    //Verificar si se deve rellenar la matrix
                    string callaza_l_Alias = "";
                    // Maps only data-bound columns whose bind alias is also a DataTable column.
                    // The three lists are filled together, so one index points to the same column,
                    // alias and data source in each.
                    foreach (Column callaza_l_elem in callaza_l_sboMatrixColumns)
                    {
                        if (callaza_l_elem.DataBind.DataBound == true)
                        {
                            //Coger el nombre DESDE EL ATTRIBUTO DEL XML del datatable!!!
                            callaza_l_Alias = callaza_l_elem.DataBind.Alias;
                            if (callaza_a_dtData.Columns.Contains(callaza_l_Alias) == true)
                            {
                                // The user data source is looked up by the same alias the column
                                // is bound to.
                                callaza_l_sboDataSource = callaza_l_sboDataSources.Item(callaza_l_Alias);

                                //a_alMcolumns
                                callaza_l_alMcolumns.Add(callaza_l_elem);

                                //a_alDatasourcefields
                                callaza_l_alDatasourcefields.Add(callaza_l_Alias);

                                //a_alDatasources                     
                                callaza_l_alDatasources.Add(callaza_l_sboDataSource);
                            }
                        }
                    }

                    //Rellenar las filas en función del orden de las columnas del matrix
                    int callaza_l_iContaLin = 0;
                    int callaza_l_iAuxCol = 0;
                    // Matrix lines are 1-based, so DataTable row n is written to matrix line n.
                    foreach (DataRow callaza_l_rowaux in callaza_a_dtData.Rows)
                    {
                        callaza_l_iContaLin = callaza_l_iContaLin + 1;
                        // GetLineData loads the line into the bound data sources. SetLineData then
                        // writes them back. Setting ValueEx between the two is what changes the
                        // line.
                        callaza_a_sboMatrix.GetLineData(callaza_l_iContaLin);
                        foreach (Column callaza_l_mcol in callaza_l_alMcolumns)
                        {
                            // This index is valid in all three parallel lists.
                            callaza_l_iAuxCol = callaza_l_alMcolumns.IndexOf(callaza_l_mcol);
                            callaza_l_sboDataSource = (UserDataSource)callaza_l_alDatasources[callaza_l_iAuxCol];

                            //Número de línea
                            if ((a_bNumerate == true) && (callaza_l_mcol.Title == "#"))
                            {
                                // When numbering, the "#" column gets the line number and ignores
                                // the table value. The third row gets "3".
                                callaza_l_sboDataSource.ValueEx = callaza_l_iContaLin.ToString();
                            }
                            else
                            {
                                //Rellenar valor
                                if (callaza_l_rowaux[callaza_l_alDatasourcefields[callaza_l_iAuxCol].ToString()].ToString() != "")
                                {
                                    callaza_l_sboDataSource.ValueEx = callaza_l_rowaux[callaza_l_alDatasourcefields[callaza_l_iAuxCol].ToString()].ToString();
                                }
                                else
                                {
                                    // DBNull.Value.ToString() is an empty string, so a null or
                                    // empty cell clears the source instead of keeping the previous
                                    // line's value.
                                    callaza_l_sboDataSource.ValueEx = System.DBNull.Value.ToString();
                                }
                            }
                        }
                        // Commits the values to this line. Without it the line keeps what AddRow
                        // left.
                        callaza_a_sboMatrix.SetLineData(callaza_l_iContaLin);
                    }
                }

                //Pintar con el color gris para mantener el mismo estilo
                callaza_a_sboMatrix.SelectionMode = BoMatrixSelect.ms_Single;
            }
            catch (Exception ex)
            {
                //Relanzar la excepción
                throw ex;
            }
            finally
            {
                if (callaza_l_sboMatrixColumns != null)
                {
                    // Each mapped column was fetched from the collection and is released with it.
                    foreach (object callaza_l_oColumn in callaza_l_alMcolumns)
                        if (Marshal.IsComObject(callaza_l_oColumn))
                            Marshal.ReleaseComObject(callaza_l_oColumn);
                    if (Marshal.IsComObject(callaza_l_sboMatrixColumns))
                        Marshal.ReleaseComObject(callaza_l_sboMatrixColumns);
                    callaza_l_sboMatrixColumns = null;
                }

                if (callaza_l_sboDataSource != null)
                {
                    // Every data source fetched is in the list, this variable's among them.
                    foreach (object callaza_l_oSource in callaza_l_alDatasources)
                        if (Marshal.IsComObject(callaza_l_oSource))
                            Marshal.ReleaseComObject(callaza_l_oSource);
                    callaza_l_sboDataSource = null;
                }

                if (callaza_l_sboDataSources != null)
                {
                    if (Marshal.IsComObject(callaza_l_sboDataSources))
                        Marshal.ReleaseComObject(callaza_l_sboDataSources);
                    callaza_l_sboDataSources = null;
                }

                callaza_l_alMcolumns = null;
                callaza_l_alDatasourcefields = null;
                callaza_l_alDatasources = null;

                // Forces collection so released COM wrappers are finalised now.
                GC.Collect();
            }
        }

        /// <summary>
        /// Rellena el contenido de un datatable en función de lo mostrado en un matrix.
        ///  IMPORTANTE: debe estar rellenado el xsd del datatable previamente
        /// </summary>
		/// <param include="param callaza_a_sboForm" file="Bussiness_Explicit.cs" path="Doc/CALLAZA_F_DT_FrmMtx/Param" />
		/// <param include="param callaza_a_sboMatrix" file="Bussiness_Explicit.cs" path="Doc/CALLAZA_F_DT_FrmMtx/Param" />
		/// <param include="param callaza_a_dtData" file="Bussiness_Explicit.cs" path="Doc/CALLAZA_F_DT_FrmMtx/Param" />
        /// <param name="a_bNumerate">True para numerar la columna # duplicados, False para no hacerlo</param>
        public void CALLAZA_m_FillDataTableFromMatrix(Form callaza_a_sboForm, ref Matrix callaza_a_sboMatrix, ref DataTable callaza_a_dtData, bool a_bNumerate)
        {
        
            Columns callaza_l_sboMatrixColumns = null;
            UserDataSources callaza_l_sboDataSources = null;
            UserDataSource callaza_l_sboDataSource = null;

            ArrayList callaza_l_alMcolumns = new ArrayList();
            ArrayList callaza_l_alDatasourcefields = new ArrayList();
            ArrayList callaza_l_alDatasources = new ArrayList();

            try
            {
                //Pasar el cultureInfo a EN-US
                CALLAZA_p_AddOn.CALLAZA_m_SetCultureInfoUS();

                //Borrar todo el contenido del dataset
                callaza_a_dtData.Clear();

                // An empty matrix leaves the DataTable cleared with no rows.
                int callaza_l_iNumLin = callaza_a_sboMatrix.RowCount;
                if (callaza_l_iNumLin > 0)
                {
                    callaza_l_sboDataSources = callaza_a_sboForm.DataSources.UserDataSources;
                    callaza_l_sboMatrixColumns = callaza_a_sboMatrix.Columns;

                    //Verificar si se deve recuperar toda la información de la matrix
                    string callaza_l_Alias = "";
                    foreach (Column callaza_l_elem in callaza_l_sboMatrixColumns)
                    {
                        if (callaza_l_elem.DataBind.DataBound == true)
                        {
                            //Coger el nombre DESDE EL ATTRIBUTO DEL XML del datatable! en este caso en minúsculas
                            callaza_l_Alias = callaza_l_elem.DataBind.Alias;
                            if (callaza_a_dtData.Columns.Contains(callaza_l_Alias) == true)
                            {
                                callaza_l_sboDataSource = callaza_l_sboDataSources.Item(callaza_l_Alias);

                                //a_alMcolumns
                                callaza_l_alMcolumns.Add(callaza_l_elem);

                                //a_alDatasourcefields
                                callaza_l_alDatasourcefields.Add(callaza_l_Alias);

                                //a_alDatasources                     
                                callaza_l_alDatasources.Add(callaza_l_sboDataSource);
                            }
                        }
                    }

                    //Rellenar las filas en función del orden de las columnas del matrix
                    int callaza_l_iAuxCol = 0;
                    DataRow callaza_l_rownuevo = null;
                    // Matrix lines are read from 1 to RowCount inclusive.
                    for (int callaza_l_iContaLin = 1; callaza_l_iContaLin <= callaza_l_iNumLin; callaza_l_iContaLin++)
                    {
                        callaza_l_rownuevo = callaza_a_dtData.NewRow();
                        // Loads the line into the bound user data sources before their values are
                        // read.
                        callaza_a_sboMatrix.GetLineData(callaza_l_iContaLin);
                        foreach (Column callaza_l_mcol in callaza_l_alMcolumns)
                        {
                            callaza_l_iAuxCol = callaza_l_alMcolumns.IndexOf(callaza_l_mcol);
                            callaza_l_sboDataSource = (UserDataSource)callaza_l_alDatasources[callaza_l_iAuxCol];

                            //El número de línea no se recupera
                            if (!((a_bNumerate == true) && (callaza_l_mcol.Title == "#")))
                            {
                                //Coger valor
                                if (callaza_l_sboDataSource.ValueEx != "")
                                {
                                    // Empty text is stored as DBNull rather than "", so typed
                                    // columns such as numbers accept the row. Unmapped columns and
                                    // the numbered "#" column keep their default values.
                                    callaza_l_rownuevo[callaza_l_alDatasourcefields[callaza_l_iAuxCol].ToString()] = callaza_l_sboDataSource.ValueEx;
                                }
                                else
                                {
                                    callaza_l_rownuevo[callaza_l_alDatasourcefields[callaza_l_iAuxCol].ToString()] = System.DBNull.Value;
                                }
                            }
                            
                        }
                        // The row is added only after every mapped column is set.
                        callaza_a_dtData.Rows.Add(callaza_l_rownuevo);
                    }
                }
            }
            catch (Exception callaza_l_ex)
            {
                //Relanzar la excepción
                throw callaza_l_ex;
            }
            finally
            {
                if (callaza_l_sboMatrixColumns != null)
                {
                    // Each mapped column was fetched from the collection and is released with it.
                    foreach (object callaza_l_oColumn in callaza_l_alMcolumns)
                        if (Marshal.IsComObject(callaza_l_oColumn))
                            Marshal.ReleaseComObject(callaza_l_oColumn);
                    if (Marshal.IsComObject(callaza_l_sboMatrixColumns))
                        Marshal.ReleaseComObject(callaza_l_sboMatrixColumns);
                    callaza_l_sboMatrixColumns = null;
                }

                if (callaza_l_sboDataSource != null)
                {
                    // Every data source fetched is in the list, this variable's among them.
                    foreach (object callaza_l_oSource in callaza_l_alDatasources)
                        if (Marshal.IsComObject(callaza_l_oSource))
                            Marshal.ReleaseComObject(callaza_l_oSource);
                    callaza_l_sboDataSource = null;
                }

                if (callaza_l_sboDataSources != null)
                {
                    if (Marshal.IsComObject(callaza_l_sboDataSources))
                        Marshal.ReleaseComObject(callaza_l_sboDataSources);
                    callaza_l_sboDataSources = null;
                }

                callaza_l_alMcolumns = null;
                callaza_l_alDatasourcefields = null;
                callaza_l_alDatasources = null;

                GC.Collect();
            }
        }

        #endregion +++Funciones propias del Addon+++

        #region +++Funciones Banka+++

        /// <summary>
        /// Devuelve el código de la moneda ISO 
        /// </summary>
        public string CALLAZA_m_GetISOCurrCod(string a_sKey, out string a_sErrMsg)
        {
            string callaza_l_sRtn = "";
            a_sErrMsg = "";

            try
            {
                // Apostrophes in the key are doubled before it is put into the SQL text, so O'X
                // becomes O''X. A null key is treated as empty.
                string sSql = callaza_i_sSelectISOCurrCod.Replace("callaza_parameter1", (a_sKey ?? "").Replace("'", "''"));

                callaza_l_sRtn = CALLAZA_m_GetFirstValueFromRecord(sSql);

                // An empty result means no ISO code was found. The error text comes from the
                // add-on's language messages.
                if (callaza_l_sRtn == "")
                {
                    a_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_GetISOCurrCod_01");  
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. Callers must check a_sErrMsg rather than only the
                // returned value.
                a_sErrMsg = ex.Message;
            }

            return (callaza_l_sRtn);
        }

        #endregion +++Funciones Banka+++
    }
}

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
            Columns callaza_a_sboMatrixColumns = null;
            UserDataSources callaza_a_sboDataSources = null;
            UserDataSource callaza_a_sboDataSource = null;

            ArrayList g_alMcolumns = new ArrayList();
            ArrayList g_alDatasourcefields = new ArrayList();
            ArrayList g_alDatasources = new ArrayList();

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
                    callaza_a_sboDataSources = callaza_a_sboForm.DataSources.UserDataSources;
                    callaza_a_sboMatrixColumns = callaza_a_sboMatrix.Columns;

                    //Verificar si se deve rellenar la matrix
                    string callaza_l_Alias = "";
                    // Maps only data-bound columns whose bind alias is also a DataTable column.
                    // The three lists are filled together, so one index points to the same column,
                    // alias and data source in each.
                    foreach (Column callaza_l_elem in callaza_a_sboMatrixColumns)
                    {
                        if (callaza_l_elem.DataBind.DataBound == true)
                        {
                            //Coger el nombre DESDE EL ATTRIBUTO DEL XML del datatable!!!
                            callaza_l_Alias = callaza_l_elem.DataBind.Alias;
                            if (callaza_a_dtData.Columns.Contains(callaza_l_Alias) == true)
                            {
                                // The user data source is looked up by the same alias the column
                                // is bound to.
                                callaza_a_sboDataSource = callaza_a_sboDataSources.Item(callaza_l_Alias);

                                //a_alMcolumns
                                g_alMcolumns.Add(callaza_l_elem);

                                //a_alDatasourcefields
                                g_alDatasourcefields.Add(callaza_l_Alias);

                                //a_alDatasources                     
                                g_alDatasources.Add(callaza_a_sboDataSource);
                            }
                        }
                    }

                    //Rellenar las filas en función del orden de las columnas del matrix
                    int callaza_l_iContaLin = 0;
                    int callaza_i_AuxCol = 0;
                    // Matrix lines are 1-based, so DataTable row n is written to matrix line n.
                    foreach (DataRow callaza_l_rowaux in callaza_a_dtData.Rows)
                    {
                        callaza_l_iContaLin = callaza_l_iContaLin + 1;
                        // GetLineData loads the line into the bound data sources. SetLineData then
                        // writes them back. Setting ValueEx between the two is what changes the
                        // line.
                        callaza_a_sboMatrix.GetLineData(callaza_l_iContaLin);
                        foreach (Column callaza_i_mcol in g_alMcolumns)
                        {
                            // This index is valid in all three parallel lists.
                            callaza_i_AuxCol = g_alMcolumns.IndexOf(callaza_i_mcol);
                            callaza_a_sboDataSource = (UserDataSource)g_alDatasources[callaza_i_AuxCol];

                            //Número de línea
                            if ((a_bNumerate == true) && (callaza_i_mcol.Title == "#"))
                            {
                                // When numbering, the "#" column gets the line number and ignores
                                // the table value. The third row gets "3".
                                callaza_a_sboDataSource.ValueEx = callaza_l_iContaLin.ToString();
                            }
                            else
                            {
                                //Rellenar valor
                                if (callaza_l_rowaux[g_alDatasourcefields[callaza_i_AuxCol].ToString()].ToString() != "")
                                {
                                    callaza_a_sboDataSource.ValueEx = callaza_l_rowaux[g_alDatasourcefields[callaza_i_AuxCol].ToString()].ToString();
                                }
                                else
                                {
                                    // DBNull.Value.ToString() is an empty string, so a null or
                                    // empty cell clears the source instead of keeping the previous
                                    // line's value.
                                    callaza_a_sboDataSource.ValueEx = System.DBNull.Value.ToString();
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
                if (callaza_a_sboMatrixColumns != null)
                {
                    // Each mapped column was fetched from the collection and is released with it.
                    foreach (object callaza_l_oColumn in g_alMcolumns)
                        if (Marshal.IsComObject(callaza_l_oColumn))
                            Marshal.ReleaseComObject(callaza_l_oColumn);
                    if (Marshal.IsComObject(callaza_a_sboMatrixColumns))
                        Marshal.ReleaseComObject(callaza_a_sboMatrixColumns);
                    callaza_a_sboMatrixColumns = null;
                }

                if (callaza_a_sboDataSource != null)
                {
                    // Every data source fetched is in the list, this variable's among them.
                    foreach (object callaza_l_oSource in g_alDatasources)
                        if (Marshal.IsComObject(callaza_l_oSource))
                            Marshal.ReleaseComObject(callaza_l_oSource);
                    callaza_a_sboDataSource = null;
                }

                if (callaza_a_sboDataSources != null)
                {
                    if (Marshal.IsComObject(callaza_a_sboDataSources))
                        Marshal.ReleaseComObject(callaza_a_sboDataSources);
                    callaza_a_sboDataSources = null;
                }

                g_alMcolumns = null;
                g_alDatasourcefields = null;
                g_alDatasources = null;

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
        
            Columns callaza_a_sboMatrixColumns = null;
            UserDataSources callaza_a_sboDataSources = null;
            UserDataSource callaza_a_sboDataSource = null;

            ArrayList g_alMcolumns = new ArrayList();
            ArrayList g_alDatasourcefields = new ArrayList();
            ArrayList g_alDatasources = new ArrayList();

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
                    callaza_a_sboDataSources = callaza_a_sboForm.DataSources.UserDataSources;
                    callaza_a_sboMatrixColumns = callaza_a_sboMatrix.Columns;

                    //Verificar si se deve recuperar toda la información de la matrix
                    string callaza_l_Alias = "";
                    foreach (Column callaza_l_elem in callaza_a_sboMatrixColumns)
                    {
                        if (callaza_l_elem.DataBind.DataBound == true)
                        {
                            //Coger el nombre DESDE EL ATTRIBUTO DEL XML del datatable! en este caso en minúsculas
                            callaza_l_Alias = callaza_l_elem.DataBind.Alias;
                            if (callaza_a_dtData.Columns.Contains(callaza_l_Alias) == true)
                            {
                                callaza_a_sboDataSource = callaza_a_sboDataSources.Item(callaza_l_Alias);

                                //a_alMcolumns
                                g_alMcolumns.Add(callaza_l_elem);

                                //a_alDatasourcefields
                                g_alDatasourcefields.Add(callaza_l_Alias);

                                //a_alDatasources                     
                                g_alDatasources.Add(callaza_a_sboDataSource);
                            }
                        }
                    }

                    //Rellenar las filas en función del orden de las columnas del matrix
                    int callaza_i_AuxCol = 0;
                    DataRow callaza_l_rownuevo = null;
                    // Matrix lines are read from 1 to RowCount inclusive.
                    for (int callaza_l_iContaLin = 1; callaza_l_iContaLin <= callaza_l_iNumLin; callaza_l_iContaLin++)
                    {
                        callaza_l_rownuevo = callaza_a_dtData.NewRow();
                        // Loads the line into the bound user data sources before their values are
                        // read.
                        callaza_a_sboMatrix.GetLineData(callaza_l_iContaLin);
                        foreach (Column callaza_i_mcol in g_alMcolumns)
                        {
                            callaza_i_AuxCol = g_alMcolumns.IndexOf(callaza_i_mcol);
                            callaza_a_sboDataSource = (UserDataSource)g_alDatasources[callaza_i_AuxCol];

                            //El número de línea no se recupera
                            if (!((a_bNumerate == true) && (callaza_i_mcol.Title == "#")))
                            {
                                //Coger valor
                                if (callaza_a_sboDataSource.ValueEx != "")
                                {
                                    // Empty text is stored as DBNull rather than "", so typed
                                    // columns such as numbers accept the row. Unmapped columns and
                                    // the numbered "#" column keep their default values.
                                    callaza_l_rownuevo[g_alDatasourcefields[callaza_i_AuxCol].ToString()] = callaza_a_sboDataSource.ValueEx;
                                }
                                else
                                {
                                    callaza_l_rownuevo[g_alDatasourcefields[callaza_i_AuxCol].ToString()] = System.DBNull.Value;
                                }
                            }
                            
                        }
                        // The row is added only after every mapped column is set.
                        callaza_a_dtData.Rows.Add(callaza_l_rownuevo);
                    }
                }
            }
            catch (Exception callaza_a_ex)
            {
                //Relanzar la excepción
                throw callaza_a_ex;
            }
            finally
            {
                if (callaza_a_sboMatrixColumns != null)
                {
                    // Each mapped column was fetched from the collection and is released with it.
                    foreach (object callaza_l_oColumn in g_alMcolumns)
                        if (Marshal.IsComObject(callaza_l_oColumn))
                            Marshal.ReleaseComObject(callaza_l_oColumn);
                    if (Marshal.IsComObject(callaza_a_sboMatrixColumns))
                        Marshal.ReleaseComObject(callaza_a_sboMatrixColumns);
                    callaza_a_sboMatrixColumns = null;
                }

                if (callaza_a_sboDataSource != null)
                {
                    // Every data source fetched is in the list, this variable's among them.
                    foreach (object callaza_l_oSource in g_alDatasources)
                        if (Marshal.IsComObject(callaza_l_oSource))
                            Marshal.ReleaseComObject(callaza_l_oSource);
                    callaza_a_sboDataSource = null;
                }

                if (callaza_a_sboDataSources != null)
                {
                    if (Marshal.IsComObject(callaza_a_sboDataSources))
                        Marshal.ReleaseComObject(callaza_a_sboDataSources);
                    callaza_a_sboDataSources = null;
                }

                g_alMcolumns = null;
                g_alDatasourcefields = null;
                g_alDatasources = null;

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
            string callaza_i_sRtn = "";
            a_sErrMsg = "";

            try
            {
                // Apostrophes in the key are doubled before it is put into the SQL text, so O'X
                // becomes O''X. A null key is treated as empty.
                string sSql = callaza_i_sSelecISOCurrCod.Replace("callaza_parameter1", (a_sKey ?? "").Replace("'", "''"));

                callaza_i_sRtn = CALLAZA_m_GetFirstValueFromRecord(sSql);

                // An empty result means no ISO code was found. The error text comes from the
                // add-on's language messages.
                if (callaza_i_sRtn == "")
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

            return (callaza_i_sRtn);
        }

        #endregion +++Funciones Banka+++
    }
}

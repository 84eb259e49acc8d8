using System;

namespace CALLAZA.Base.DBGenerSql
{
    /// <summary>
    /// Progress of the company structure upgrade, raised once for each processed row
    /// </summary>
    public delegate void callaza_InsertingEventHandler(object callaza_a_oSender, CALLAZA_InsertingEventArgs callaza_a_eArgs);

    /// <summary>
    /// Progress step of CALLAZA_DBGenerSQL: the counter against its maximum and the row's texts
    /// </summary>
    public class CALLAZA_InsertingEventArgs : EventArgs
    {
        #region Konstruktor
        /// <summary>
        /// Konstruktor objektu
        /// </summary>
        public CALLAZA_InsertingEventArgs(long callaza_a_lMax, long callaza_a_lInc, string callaza_a_sNextMessage, string callaza_a_sCurrentInsertingMessage)
        {
            CALLAZA_p_Max = callaza_a_lMax;
            CALLAZA_p_Inc = callaza_a_lInc;
            CALLAZA_p_NextMessage = callaza_a_sNextMessage;
            CALLAZA_p_CurrentInsertingMessage = callaza_a_sCurrentInsertingMessage;
        }
        #endregion

        #region Property
        /// <summary>Number of steps of the whole run</summary>
        public long CALLAZA_p_Max { get; }
        /// <summary>Steps done, this one included</summary>
        public long CALLAZA_p_Inc { get; }
        /// <summary>Name or code of the processed row</summary>
        public string CALLAZA_p_NextMessage { get; }
        /// <summary>Aligned status text of the processed row</summary>
        public string CALLAZA_p_CurrentInsertingMessage { get; }
        #endregion
    }
}

using Keyboard= Microsoft.VisualBasic.Devices.Keyboard;

namespace CALLAZA.BANKA
{
    /// <summary>
    /// Clase que contiene funcionalidades a nivel de ordenador personal 
    /// </summary>
    public class CALLAZA_Computer
    {
        private Microsoft.VisualBasic.Devices.Computer _computer = null;

        public CALLAZA_Computer()
        {
        
            // One Computer instance is created per object and reused for each key check.
            _computer = new Microsoft.VisualBasic.Devices.Computer();
        }        
        /// <summary>
        /// Permite conocer el estado de la tecla CTRL
        /// </summary>
        /// <returns>True si tecla CTRL em stá asignada</returns>
        public bool CALLAZA_m_Keyboard()
        {
        
             Keyboard NewKeyboard = _computer.Keyboard;

            // Reads the CTRL state at the moment of the call, so it reflects the key only while it
            // is held.
            return NewKeyboard.CtrlKeyDown;
        }
    }
}
